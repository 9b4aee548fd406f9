using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Carries the audio effector just removed.
  /// </summary>
  public class UIEvent_AudioEffectorRemoved : BaseEvent
  {
    public BotAudioEffector audioEffector { get; }

    public UIEvent_AudioEffectorRemoved(BotAudioEffector audioEffector)
    {
      this.audioEffector = audioEffector;
    }
  }
}
