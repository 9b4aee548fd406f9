using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Carries the audio effector whose play-on-hardware setting changed.
  /// </summary>
  public class UIEvent_AudioPlayOnHardwareChanged : BaseEvent
  {
    public BotAudioEffector audioEffector { get; }

    public UIEvent_AudioPlayOnHardwareChanged(BotAudioEffector audioEffector)
    {
      this.audioEffector = audioEffector;
    }
  }
}
