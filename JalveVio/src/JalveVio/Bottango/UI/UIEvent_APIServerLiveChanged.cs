using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Carries whether the API server is now running.
  /// </summary>
  public class UIEvent_APIServerLiveChanged : BaseEvent
  {
    public bool apiServerLive { get; }

    public UIEvent_APIServerLiveChanged(bool apiServerLive)
    {
      this.apiServerLive = apiServerLive;
    }
  }
}
