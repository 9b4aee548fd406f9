using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Sent by AnimationTracksView when its create-track button is clicked. This event carries no
  /// data.
  /// </summary>
  public class UIEvent_CreateAnimationTrackClicked : BaseEvent
  {
    public UIEvent_CreateAnimationTrackClicked()
    {

    }
  }
}
