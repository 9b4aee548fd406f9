/*
 * Base for IK chain undo records. It holds the chain and supplies defaults: the Configure domain,
 * empty Apply and Revert, never equivalent, and always affecting save state.
 */
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using UnityEngine.UI;

public class IKCommandState : ICommandState
{
    protected IKChain iKChain;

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
        return "Base IK Command";
    }

    /// <summary>
    /// This member is not virtual, so subclasses cannot change the answer.
    /// </summary>
    public bool EffectsSaveState()
    {
        return true;
    }
}
