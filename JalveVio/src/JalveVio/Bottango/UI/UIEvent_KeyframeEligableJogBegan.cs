using System.Collections.Generic;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Carries the driver targets of a jog that may be keyframed.
  /// </summary>
  public class UIEvent_KeyframeEligableJogBegan : BaseEvent
  {
    public List<IAnimatableDriverTarget> targets { get; }

    public UIEvent_KeyframeEligableJogBegan(List<IAnimatableDriverTarget> targets)
    {
      this.targets = targets;
    }
  }
}
