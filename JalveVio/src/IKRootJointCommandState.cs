/*
 * Undo record for an IK chain's root joint. Apply assigns newJoint and Revert assigns oldJoint,
 * both passed in by the caller. Because the base IsEquivilent returns false, the record is kept
 * even when the two joints are the same.
 */
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class IKRootJointCommandState : IKCommandState
{
    public ArticulationJoint oldJoint;
    public ArticulationJoint newJoint;

    public override string GetName()
    {
        return "IK Root Joint";
    }

    public override void Apply()
    {
        iKChain.rootJoint = newJoint;
        return;
    }

    public override void Revert()
    {
        iKChain.rootJoint = oldJoint;
        return;
    }

    public IKRootJointCommandState(IKChain iKChain, ArticulationJoint oldJoint, ArticulationJoint newJoint) : base()
    {
        this.iKChain = iKChain;
        this.oldJoint = oldJoint;
        this.newJoint = newJoint;
    }
}
