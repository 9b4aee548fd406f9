using UnityEngine;

/// <summary>
/// The text a tooltip shows for the object it sits on.
/// </summary>
public class TooltipSerializedData : MonoBehaviour
{
    public string descriptionText;
}
