/*
 * Each frame, copies the target Image's color onto this text whenever the two differ, keeping the
 * text tinted like the image.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[RequireComponent(typeof(TextMeshProUGUI))]
public class UITextToImageColorMatcher : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI thisText;
    [SerializeField] private Image targetImage;

    private void Update()
    {
        if(thisText.color != targetImage.color)
        {
            thisText.color = targetImage.color;
        }
    }
}
