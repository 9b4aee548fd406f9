/*
 * Undo record for an IK chain's matchTargetRotation flag. Apply writes newMatch and Revert writes
 * oldMatch, both supplied by the caller. It keeps the base IsEquivilent, so even an unchanged flag
 * is recorded.
 */
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class IKMatchRotationCommandState : IKCommandState
{
    public bool oldMatch;
    public bool newMatch;

    public override string GetName()
    {
        return "IK Match Rotation";
    }

    public override void Apply()
    {
        iKChain.matchTargetRotation = newMatch;
        return;
    }

    public override void Revert()
    {
        iKChain.matchTargetRotation = oldMatch;
        return;
    }

    public IKMatchRotationCommandState(IKChain iKChain, bool oldMatch, bool newMatch) : base()
    {
        this.iKChain = iKChain;
        this.oldMatch = oldMatch;
        this.newMatch = newMatch;
    }
}
