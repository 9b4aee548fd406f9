using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Sent by AnimationTracksView after the track order changes. This event carries no data.
  /// </summary>
  public class UIEvent_AnimationTracksIndexesChanged : BaseEvent
  {
    public UIEvent_AnimationTracksIndexesChanged()
    {

    }
  }
}
