using System.Collections.Generic;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Carries a physics chain and the nodes just added to it.
  /// </summary>
  public class UIEvent_PhysicsNodesAdded : BaseEvent
  {
    public PhysicsChain chain { get; }
    public List<PhysicsChainNode> nodes { get; }

    public UIEvent_PhysicsNodesAdded(PhysicsChain chain, List<PhysicsChainNode> nodes)
    {
      this.chain = chain;
      this.nodes = nodes;
    }
  }
}
