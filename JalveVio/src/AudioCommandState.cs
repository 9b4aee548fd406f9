/*
 * Base for audio undo records. It holds the target effector and supplies defaults: empty Apply and
 * Revert, the Audio domain, save state affected, and IsEquivilent false, so by default a record is
 * never treated as a no-op.
 */
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using UnityEngine;
using UnityEngine.UI;

public class AudioCommandState : ICommandState
{
    public BotAudioEffector audioEffector;

    public virtual void Apply() { }

    public virtual bool EffectsSaveState()
    {
        return true;
    }

    public virtual CommandStateDomain GetDomain()
    {
        return CommandStateDomain.Audio;
    }

    public virtual string GetName()
    {
        return "Audio Changed";
    }

    public virtual bool IsEquivilent()
    {
        return false;
    }

    public virtual void Revert() { }
}
