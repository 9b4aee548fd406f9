using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Sent by AnimationPlayer when a jog locks the scrubber: how long it lasts and the frames it
  /// moves between.
  /// </summary>
  public class UIEvent_ScrubLock : BaseEvent
  {
    public float jogDuration { get; }
    public int previousFrame { get; }
    public int selectedFrame { get; }

    public UIEvent_ScrubLock(float jogDuration, int previousFrame, int selectedFrame)
    {
      this.jogDuration = jogDuration;
      this.previousFrame = previousFrame;
      this.selectedFrame = selectedFrame;
    }
  }
}
