using UnityEngine;

/// <summary>
/// Marks a UI object that has a tooltip; its text comes from the TooltipSerializedData beside it.
/// </summary>
public class TooltipableItem : MonoBehaviour
{
}
