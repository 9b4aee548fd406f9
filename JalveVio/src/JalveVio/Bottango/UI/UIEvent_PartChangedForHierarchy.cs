/*
 * Event carrying one Part, set at construction and read-only afterwards.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;
using UnityEngine;

namespace JalveVio.Bottango.UI
{
  public class UIEvent_PartChangedForHierarchy : BaseEvent
  {
    public Part part { get; }
    public UIEvent_PartChangedForHierarchy(Part part)
    {
      this.part = part;
    }
  }
}
