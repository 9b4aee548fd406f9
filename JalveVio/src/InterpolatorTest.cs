/*
 * Shows interpolation weights for five anchor points relative to a movable target. Each frame it
 * rebuilds the anchor and label arrays from the inspector fields, prints the target's position,
 * and writes one weight per anchor. For each anchor, GetWeights projects the target onto the
 * direction toward every other anchor and keeps the smallest clamped result.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class InterpolatorTest : MonoBehaviour
{
    public TextMeshProUGUI textUp, textDown, textLeft, textRight, textCenter, normalizedPos;
    public RectTransform posUp, posDown, posLeft, posRight, posCenter, target;

    public Vector2 rectSize = new Vector2(1000, 1000);
    RectTransform[] posInOrder = new RectTransform[5];
    TextMeshProUGUI[] textInOrder = new TextMeshProUGUI[5];
    int count = 5;

    // Use this for initialization
    void Start()
    {

    }



    // Update is called once per frame
    void Update()
    {
        // The arrays are rebuilt every frame, so reassigned inspector references are picked up.
        // Index order is up, down, left, right, center for both arrays.
        posInOrder = new RectTransform[] { posUp, posDown, posLeft, posRight, posCenter };
        textInOrder = new TextMeshProUGUI[] { textUp, textDown, textLeft, textRight, textCenter };

        // This shows the target's raw anchored position to two decimals.
        normalizedPos.text = target.anchoredPosition.x.ToString("f2") + " , " + target.anchoredPosition.y.ToString("f2");

        List<float> weights = GetWeights(target.anchoredPosition);
        for (int i = 0; i < count; i++)
        {
            textInOrder[i].text = weights[i].ToString("f2");
        }
    }

    private List<float> GetWeights(Vector2 target)
    {
        List<float> outputWeights = new List<float>();

        for (int i = 0; i < count; i++)
        {
            // Starting at float.MaxValue lets the first Min take the first projection. With five
            // anchors, each weight is the minimum of four values.
            float weight = float.MaxValue;
            Vector2 basePoint = posInOrder[i].anchoredPosition;
            Vector2 targetToPoint = target - basePoint;
            for (int j = 0; j < count; j++)
            {
                if (j == i)
                {
                    continue;
                }
                Vector2 towardPoint = posInOrder[j].anchoredPosition - basePoint;
                // This is one minus the fraction of the way the target lies toward the other
                // anchor. For example, with this anchor at (0,0), the other at (100,0) and the
                // target at (25,0): 2500/10000 = 0.25, giving 0.75. Two anchors at the same
                // position would divide by zero.
                float projectedWeight = 1f - Vector3.Dot(targetToPoint, towardPoint) / towardPoint.sqrMagnitude;
                // Clamping keeps each weight in 0..1. A target past the other anchor gives 0, and
                // a target behind this anchor gives 1.
                projectedWeight = Mathf.Clamp01(projectedWeight);

                weight = Mathf.Min(weight, projectedWeight);
            }

            outputWeights.Add(weight);
        }

        return outputWeights;
    }
}
