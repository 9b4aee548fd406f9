/*
 * Event carrying a Part and a newParent Part, both set at construction and read-only afterwards.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;
using UnityEngine;

namespace JalveVio.Bottango.UI
{
  public class UIEvent_PartReparented : BaseEvent
  {
    public Part part { get; }
    public Part newParent { get; }
    public UIEvent_PartReparented(Part part, Part newParent)
    {
      this.part = part;
      this.newParent = newParent;
    }
  }
}
