using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Sent when an IK chain's match-target-rotation setting changes. This event carries no data.
  /// </summary>
  public class UIEvent_IKMatchRotationChanged : BaseEvent
  {
    public UIEvent_IKMatchRotationChanged()
    {

    }
  }
}
