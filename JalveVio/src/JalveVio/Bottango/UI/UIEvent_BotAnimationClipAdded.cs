using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Carries the animation clip just added.
  /// </summary>
  public class UIEvent_BotAnimationClipAdded : BaseEvent
  {
    public BotAnimationClip clip { get; }

    public UIEvent_BotAnimationClipAdded(BotAnimationClip clip)
    {
      this.clip = clip;
    }
  }
}
