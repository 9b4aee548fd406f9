/*
 * Undo record for the structure used as an IK chain's tip. Apply sets TipPoint to newStructure and
 * Revert sets it to oldStructure. Both structures come from the caller; the chain's current tip is
 * never read here.
 */
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class IKTipStructureCommandState : IKCommandState
{
    public Structure oldStructure;
    public Structure newStructure;

    public override string GetName()
    {
        return "IK tip Structure";
    }

    public override void Apply()
    {
        iKChain.TipPoint = newStructure;
        return;
    }

    public override void Revert()
    {
        iKChain.TipPoint = oldStructure;
        return;
    }

    public IKTipStructureCommandState(IKChain iKChain, Structure oldStructure, Structure newStructure) : base()
    {
        this.iKChain = iKChain;
        this.oldStructure = oldStructure;
        this.newStructure = newStructure;
    }
}
