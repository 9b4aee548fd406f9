using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Carries an IK chain whose animation lock changed, and the new state.
  /// </summary>
  public class UIEvent_IKLockChanged : BaseEvent
  {
    public IKChain iKChain { get; }
    public bool locked { get; }

    public UIEvent_IKLockChanged(IKChain iKChain, bool locked)
    {
      this.iKChain = iKChain;
      this.locked = locked;
    }
  }
}
