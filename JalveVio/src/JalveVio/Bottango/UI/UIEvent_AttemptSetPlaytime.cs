using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;
using UnityEngine;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Asks AnimationPlayer to move the playhead, either to a frame or to a playtime in seconds,
  /// bounded to the selected clip (frame 0 to its duration). A frame request for the frame already
  /// selected is ignored; a playtime request always jogs.
  /// </summary>
  public class UIEvent_AttemptSetPlaytime : BaseEvent
  {
    public int frame { get; }
    public float playtime { get; }
    public bool usePlaytime { get; }
    public bool isScrubDrag { get; }
    public bool playAudioPreview { get; set; } = true;
    public bool playOnComplete { get; set; }
    public bool isAPICalled { get; set; }

    /// <summary>
    /// The playtime is worked out from the selected clip's FPS.
    /// </summary>
    public UIEvent_AttemptSetPlaytime(int frame)
    {
      this.frame = Mathf.Clamp(frame, 0, AnimationManager.Instance.selectedAnimationClip.durationInFrames);
      playtime = (float)this.frame / AnimationManager.Instance.selectedAnimationClip.FPS;
      usePlaytime = false;
    }

    /// <summary>
    /// Without usePlaytime the frame, the playtime rounded to the selected clip's frames, decides
    /// whether the request is ignored.
    /// </summary>
    public UIEvent_AttemptSetPlaytime(float playtime, bool usePlaytime, bool isScrubDrag = false)
    {
      this.playtime = Mathf.Clamp(playtime, 0f, AnimationManager.Instance.selectedAnimationClip.DurationInSeconds);
      this.usePlaytime = usePlaytime;
      this.isScrubDrag = isScrubDrag;
      if (!usePlaytime)
      {
        frame = Mathf.RoundToInt(this.playtime * AnimationManager.Instance.selectedAnimationClip.FPS);
      }
    }
  }
}
