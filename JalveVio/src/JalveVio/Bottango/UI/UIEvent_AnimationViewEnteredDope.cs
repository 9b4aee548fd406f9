using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Sent by AnimationToolsPanel when the dope sheet view is shown. This event carries no data.
  /// </summary>
  public class UIEvent_AnimationViewEnteredDope : BaseEvent
  {
    public UIEvent_AnimationViewEnteredDope()
    {

    }
  }
}
