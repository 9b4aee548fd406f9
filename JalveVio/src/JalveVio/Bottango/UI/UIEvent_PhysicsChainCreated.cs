using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Carries the physics chain just created.
  /// </summary>
  public class UIEvent_PhysicsChainCreated : BaseEvent
  {
    public PhysicsChain chain { get; }

    public UIEvent_PhysicsChainCreated(PhysicsChain chain)
    {
      this.chain = chain;
    }
  }
}
