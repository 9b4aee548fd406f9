/*
 * Links the chain's root Structure to its PhysicsChain. Its configuration holds the settings all
 * nodes share in Simple mode and is null in Advanced mode.
 */
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class PhysicsChainRoot : IPhysicsChainNode
{
    public PhysicsChain parentChain;
    public Structure rootStructure;
    public PhysicsChainConfiguration configuration = null;


    public PhysicsChainRoot() { }

    public PhysicsChainRoot(PhysicsChain parentChain, Structure rootStructure)
    {
        this.parentChain = parentChain;
        this.rootStructure = rootStructure;
    }

    public Part GetPart()
    {
        return rootStructure;
    }

    public PhysicsChain GetChain()
    {
        return parentChain;
    }

    public PhysicsChainConfiguration GetChainConfiguration()
    {
        return configuration;
    }
}
