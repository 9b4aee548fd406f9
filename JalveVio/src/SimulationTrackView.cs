using DG.Tweening;
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Turns a simulated joint's captured offsets into a color strip. Each capture is placed in the
/// node's min–max range and blended from goodColor toward badColor. The colors are written across
/// texture rows of up to 4096 pixels, each row becomes its own sprite image, and the end caps take
/// the first and last colors.
/// </summary>
public class SimulationTrackView : MonoBehaviour
{
    private const int MAX_PIXELS_IN_IMAGE = 4096;

    public BotAnimationTrack associatedAnimationTrack;

    [SerializeField] Image imageTemplate = null;
    [SerializeField] Image leftNose = null;
    [SerializeField] Image rightNose = null;

    [SerializeField] Color goodColor = Color.black;
    [SerializeField] Color badColor = Color.black;

    public void Configure(PhysicsChainNodeView nodeView, float animationLengthInSeconds, BotAnimationTrack associatedAnimationTrack)
    {
        imageTemplate.gameObject.SetActive(true);
        this.associatedAnimationTrack = associatedAnimationTrack;

        List<Color> allColors = new List<Color>();

        int numFrameCaptures = nodeView.frameCaptures.Count;
        // The number of rows is the capture count divided by 4096, rounded up; 5000 captures give
        // 1 plus a remainder, so 2 rows of 2500 pixels.
        int numImages = Mathf.FloorToInt((float)numFrameCaptures / MAX_PIXELS_IN_IMAGE);
        if ((numFrameCaptures % MAX_PIXELS_IN_IMAGE) != 0)
        {
            numImages++;
        }
        int pixelsPerImage = numFrameCaptures / numImages;

        for (int j = 0; j < numFrameCaptures; j++)
        {
            float localOffset = nodeView.frameCaptures[j].localOffset;

            float min = 0;
            float max = 0;
            // Position axes use the node's position-offset range; every other axis uses the
            // rotation-offset range.
            if (nodeView.node.nodeJoint.axis == ArticulationJoint.AxisType.PosX || 
                nodeView.node.nodeJoint.axis == ArticulationJoint.AxisType.PosY ||
                nodeView.node.nodeJoint.axis == ArticulationJoint.AxisType.PosZ)
            {
                min = nodeView.GetMinPosOffset();
                max = nodeView.GetMaxPosOffset();
            }
            else
            {
                min = nodeView.GetMinRotOffset();
                max = nodeView.GetMaxRotOffset();
            }

            // InverseLerp clamps to 0–1; with min -10, max 10 and offset 5 it gives 0.75, three
            // quarters of the way toward badColor.
            float posInRange = Mathf.InverseLerp(min, max, localOffset);

            allColors.Add(Color.Lerp(goodColor, badColor, posInRange));
        }

        Texture2D texture;
        texture = new Texture2D(MAX_PIXELS_IN_IMAGE, numImages);
        int rowCounter = 0;
        int columnCounter = 0;
        for (int j = 0; j < allColors.Count; j++)
        {
            texture.SetPixel(columnCounter, rowCounter, allColors[j]);
            columnCounter++;
            // Wraps to the next row after pixelsPerImage pixels, so rows fill from the left and
            // columns past pixelsPerImage stay unused.
            if(columnCounter == pixelsPerImage)
            {
                columnCounter = 0;
                rowCounter++;
            }
        }
        texture.Apply();
        texture.filterMode = FilterMode.Bilinear;

        for (int j = 0; j < numImages; j++)
        {
            var imageGroup = Instantiate(imageTemplate.gameObject, imageTemplate.transform.parent).GetComponent<Image>();

            // Each sprite covers row j from column 0 to pixelsPerImage, pivoted at the
            // bottom-left.
            Sprite sprite = Sprite.Create(texture, new Rect(0, j, pixelsPerImage, 1), new Vector2(0, 0));
            imageGroup.sprite = sprite;
        }

        leftNose.color = allColors[0];
        rightNose.color = allColors[allColors.Count - 1];

        // The template is active only while cloning, so the copies start active and the template
        // stays hidden.
        imageTemplate.gameObject.SetActive(false);
    }
}
