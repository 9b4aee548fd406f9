using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Carries a part whose sibling index changed, and the new index.
  /// </summary>
  public class UIEvent_PartIndexChanged : BaseEvent
  {
    public Part part { get; }
    public int newIndex { get; }

    public UIEvent_PartIndexChanged(Part part, int newIndex)
    {
      this.part = part;
      this.newIndex = newIndex;
    }
  }
}
