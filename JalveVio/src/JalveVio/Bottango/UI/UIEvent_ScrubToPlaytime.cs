using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Carries the playtime in seconds the playhead moved to.
  /// </summary>
  public class UIEvent_ScrubToPlaytime : BaseEvent
  {
    public float playtime { get; }

    public UIEvent_ScrubToPlaytime(float playtime)
    {
      this.playtime = playtime;
    }
  }
}
