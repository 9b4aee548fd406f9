using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Sent by AnimationToolsPanel when the curve graph view is shown. This event carries no data.
  /// </summary>
  public class UIEvent_AnimationViewEnteredGraph : BaseEvent
  {
    public UIEvent_AnimationViewEnteredGraph()
    {

    }
  }
}
