/*
 * Links one ArticulationJoint to the PhysicsChain that contains it, with a configuration that
 * PhysicsChain.SetConfigType fills only in Advanced mode.
 */
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class PhysicsChainNode : IPhysicsChainNode
{
    public PhysicsChain parentChain;
    public ArticulationJoint nodeJoint;
    public PhysicsChainConfiguration configuration = null;

    /// <summary>
    /// Leaves every field null.
    /// </summary>
    public PhysicsChainNode() { }

    public PhysicsChainNode(PhysicsChain parentChain, ArticulationJoint joint)
    {
        this.parentChain = parentChain;
        this.nodeJoint = joint;
    }

    public PhysicsChain GetChain()
    {
        return parentChain;
    }

    public PhysicsChainConfiguration GetChainConfiguration()
    {
        return configuration;
    }

    public Part GetPart()
    {
        return nodeJoint;
    }
}
