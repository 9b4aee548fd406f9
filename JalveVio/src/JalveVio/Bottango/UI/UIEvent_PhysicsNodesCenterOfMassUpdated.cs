using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Carries the physics chain node whose center of mass changed.
  /// </summary>
  public class UIEvent_PhysicsNodesCenterOfMassUpdated : BaseEvent
  {
    public PhysicsChainNode node { get; }

    public UIEvent_PhysicsNodesCenterOfMassUpdated(PhysicsChainNode node)
    {
      this.node = node;
    }
  }
}
