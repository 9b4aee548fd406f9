/*
 * TooltipableItem subclass adding nothing but a required TooltipSerializedData component.
 */
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using JalveVio.Core.UI;

[RequireComponent(typeof(TooltipSerializedData))]
public class SoloTooltipableItem : TooltipableItem {
}
