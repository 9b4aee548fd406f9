using TMPro;
using UnityEngine;

/// <summary>
/// The view of one animation marker on the dope sheet; DopeMarkersView positions it.
/// </summary>
public class AnimationMarkerView : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI titleText;

    public AnimationMarker marker { get; private set; }

    public void Configure(AnimationMarker marker)
    {
        this.marker = marker;
        if (titleText != null)
        {
            titleText.text = marker.title;
        }
    }
}
