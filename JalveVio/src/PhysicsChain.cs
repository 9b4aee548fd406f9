/*
 * Groups a root Structure and a set of ArticulationJoint nodes into one physics chain, keeping
 * each part's back-reference to its chain entry in step with the lists. Tree queries walk
 * PartHolder children to find the nearest chain nodes below a node and the model parts each joint
 * carries. Physics settings are either one shared configuration on the root (Simple) or one per
 * node (Advanced), switched by SetConfigType.
 */
using System.Collections.Generic;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class PhysicsChain
{
    public PhysicsChainRoot root;
    public List<PhysicsChainNode> nodes = new List<PhysicsChainNode>();

    public enum ConfigType
    {
        Simple,
        Advanced
    }
    public ConfigType configType;

    /// <summary>
    /// Leaves root null; root must be set before GetNodeForPart or the configuration methods run.
    /// </summary>
    public PhysicsChain() { }

    public PhysicsChain(Structure rootStructure, List<ArticulationJoint> nodeJoints)
    {
        root = new PhysicsChainRoot(this, rootStructure);
        rootStructure.associatedChainRoot = root;
        foreach (ArticulationJoint node in nodeJoints)
        {
            PhysicsChainNode chainNode = new PhysicsChainNode(this, node);
            node.associatedNode = chainNode;
            nodes.Add(chainNode);
        }

        // Set to the other type first because SetConfigType returns early when the type is
        // unchanged. This way the Simple branch runs and the root gets its configuration.
        configType = ConfigType.Advanced;
        SetConfigType(ConfigType.Simple);
    }

    public void AddNodes(List<ArticulationJoint> newJoints)
    {
        foreach(ArticulationJoint newJoint in newJoints)
        {
            // Joints already in the chain are skipped, so no joint gets two nodes.
            if (GetNodeForPart(newJoint) == null)
            {
                PhysicsChainNode chainNode = new PhysicsChainNode(this, newJoint);
                newJoint.associatedNode = chainNode;
                nodes.Add(chainNode);
            }
        }
    }

    public void RemoveNodes(List<PhysicsChainNode> nodesToRemove)
    {
        foreach (PhysicsChainNode node in nodesToRemove)
        {
            // Clears the joint's back-reference as well, so it no longer points at a removed node.
            node.nodeJoint.associatedNode = null;
            nodes.Remove(node);
        }
    }

    /// <summary>
    /// Checks the root first, then the nodes in order; returns null when the part is not in the
    /// chain.
    /// </summary>
    public IPhysicsChainNode GetNodeForPart(Part part)
    {

        if (root.rootStructure == part)
        {
            return root;
        }

        foreach (PhysicsChainNode node in nodes)
        {
            if (node.nodeJoint == part)
            {
                return node;
            }
        }

        return null;
    }

    /// <summary>
    /// Collects, on each child branch of the node's part, the first chain nodes reached.
    /// </summary>
    public List<PhysicsChainNode> GetChildNodesOfNode(IPhysicsChainNode node)
    {
        List<PhysicsChainNode> foundNodes = new List<PhysicsChainNode>();

        PartHolder holder = new PartHolder(node.GetPart());
        foreach (PartHolder child in holder.children)
        {
            foundNodes.AddRange(GetTerminatingNodes(child));
        }
        return foundNodes;
    }

    /// <summary>
    /// Parts outside the chain are passed through, and descent stops at the first part that is in
    /// the chain. For a branch A (not in chain) → B (node) → C (node), only B is returned. If that
    /// first part is the root, nothing is added for the branch.
    /// </summary>
    private List<PhysicsChainNode> GetTerminatingNodes(PartHolder holder)
    {
        List<PhysicsChainNode> foundNodes = new List<PhysicsChainNode>();

        IPhysicsChainNode node = GetNodeForPart(holder.part);
        if (node != null)
        {
            if (node is PhysicsChainNode)
            {
                PhysicsChainNode chainNode = node as PhysicsChainNode;
                foundNodes.Add(chainNode);
            }
        }
        else
        {
            foreach (PartHolder child in holder.children)
            {
                foundNodes.AddRange(GetTerminatingNodes(child));
            }
        }
        return foundNodes;
    }

    /// <summary>
    /// topPart is always included. Child ArticulationJoints and everything under them are left out,
    /// so each joint's model stops where the next joint begins.
    /// </summary>
    public List<Part> GetModelParts(Part topPart)
    {
        List<Part> modelParts = new List<Part>();

        modelParts.Add(topPart);

        PartHolder holder = new PartHolder(topPart);
        foreach (PartHolder child in holder.children)
        {
            if (!(child.part is ArticulationJoint))
            {
                modelParts.AddRange(GetModelParts(child.part));
            }
        }
        return modelParts;
    }

    /// <summary>
    /// In Simple mode every node shares the root's configuration.
    /// </summary>
    public PhysicsChainConfiguration GetConfigurationForNode(PhysicsChainNode node)
    {
        if(configType == ConfigType.Simple)
        {
            return root.configuration;
        }
        return node.configuration;
    }

    /// <summary>
    /// Each switch replaces configurations with fresh ones at simple value 2, so earlier settings
    /// are lost, and the side not in use is set to null.
    /// </summary>
    public void SetConfigType(ConfigType configType)
    {
        if (this.configType == configType)
            return;

        this.configType = configType;

        if(configType == ConfigType.Simple)
        {
            foreach(PhysicsChainNode node in nodes)
            {
                node.configuration = null;
            }

            PhysicsChainConfiguration config = new PhysicsChainConfiguration();
            config.SetConfigForSimpleValue(2);
            root.configuration = config;
        }
        else
        {
            root.configuration = null;

            foreach (PhysicsChainNode node in nodes)
            {
                PhysicsChainConfiguration config = new PhysicsChainConfiguration();
                config.SetConfigForSimpleValue(2);
                node.configuration = config;
            }
        }
    }

    /// <summary>
    /// The root structure comes first, followed by the Structure parts under each node's joint, in
    /// node order.
    /// </summary>
    public List<Structure> GetAllAssociatedStructure()
    {
        List<Structure> associatedParts = new List<Structure>();
        associatedParts.Add(root.rootStructure);

        foreach (PhysicsChainNode node in nodes)
        {
            List<Part> modelParts = GetModelParts(node.nodeJoint);
            foreach(Part part in modelParts)
            {
                if(part is Structure)
                {
                    associatedParts.Add(part as Structure);
                }
            }
        }

        return associatedParts;
    }
   
}
