using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Carries the audio effector just added.
  /// </summary>
  public class UIEvent_AudioEffectorAdded : BaseEvent
  {
    public BotAudioEffector audioEffector { get; }

    public UIEvent_AudioEffectorAdded(BotAudioEffector audioEffector)
    {
      this.audioEffector = audioEffector;
    }
  }
}
