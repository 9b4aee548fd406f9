/*
 * A removal notice for animation tracks: it keeps the list the sender passes in, and receivers
 * read it through a getter-only property.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Carries the animation tracks just removed.
  /// </summary>
  public class UIEvent_AnimationTracksRemoved : BaseEvent
  {
    public List<BotAnimationTrack> animationTracks { get; }

    public UIEvent_AnimationTracksRemoved(List<BotAnimationTrack> animationTracks)
    {
      // The sender's list is stored without copying, so later changes to it show through; a null
      // or empty list is kept as given.
      this.animationTracks = animationTracks;
    }
  }
}
