using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Carries a part just created, its parent and its sibling index.
  /// </summary>
  public class UIEvent_PartCreated : BaseEvent
  {
    public Part part { get; }
    public Part parent { get; }
    public int siblingIndex { get; }

    public UIEvent_PartCreated(Part part, Part parent, int siblingIndex)
    {
      this.part = part;
      this.parent = parent;
      this.siblingIndex = siblingIndex;
    }
  }
}
