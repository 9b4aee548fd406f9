/*
 * Base for articulation joint undo records. It holds the joint and supplies defaults: the
 * Configure domain, empty Apply and Revert, never equivalent, and a non-virtual EffectsSaveState
 * that always returns true.
 */
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using UnityEngine.UI;

public class JointCommandState : ICommandState
{
    public ArticulationJoint articulationJoint;

    public virtual void Apply() { }

    public virtual CommandStateDomain GetDomain()
    {
        return CommandStateDomain.Configure;
    }

    public virtual bool IsEquivilent()
    {
        return false;
    }

    public virtual void Revert() { }

    public virtual string GetName()
    {
        return "Base Joint Command";
    }

    public bool EffectsSaveState()
    {
        return true;
    }
}
