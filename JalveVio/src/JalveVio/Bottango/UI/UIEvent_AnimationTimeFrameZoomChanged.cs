using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Sent by TimeStampView when the visible time range or zoom changes. This event carries no data.
  /// </summary>
  public class UIEvent_AnimationTimeFrameZoomChanged : BaseEvent
  {
    public UIEvent_AnimationTimeFrameZoomChanged()
    {

    }
  }
}
