/*
 * Wraps the destroyed parts in an event; the constructor keeps the caller's list itself, so later
 * edits to that list show through.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Carries the parts just destroyed.
  /// </summary>
  public class UIEvent_PartsDestroyed : BaseEvent
  {
    public List<Part> parts { get; }

    public UIEvent_PartsDestroyed(List<Part> parts)
    {
      this.parts = parts;
    }
  }
}
