/*
 * Undo record for pointing tracks at different animatable objects. Apply gives each track its
 * entry in newTargets, and Revert gives it its entry in oldTargets. Each map must therefore hold
 * every track it should touch.
 */
using System.Collections.Generic;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using UnityEngine;
using UnityEngine.UI;

public class AnimationTracksRetargetedCommandState : AnimationCommandState
{
    public Dictionary<BotAnimationTrack, IAnimatable> newTargets;
    public Dictionary<BotAnimationTrack, IAnimatable> oldTargets;

    /// <summary>
    /// Note the parameter order: old targets come first, then new.
    /// </summary>
    public AnimationTracksRetargetedCommandState(Dictionary<BotAnimationTrack, IAnimatable> oldTargets, Dictionary<BotAnimationTrack, IAnimatable> newTargets) : base()
    {
        this.newTargets = newTargets;
        this.oldTargets = oldTargets;
    }

    public override void Apply()
    {
        foreach (BotAnimationTrack track in newTargets.Keys)
        {
            track.animatable = newTargets[track];
        }
    }


    public override string GetName()
    {
        return "Animation Track Retargeted";
    }

    public override void Revert()
    {
        foreach (BotAnimationTrack track in oldTargets.Keys)
        {
            track.animatable = oldTargets[track];
        }
    }
    /// <summary>
    /// Walks the new targets: a track absent from oldTargets ends the check at once with true, and
    /// a changed target ends it with false; if every track matches, the result is true. Example:
    /// new {A:x, B:y} and old {A:x, B:z} returns false at B.
    /// </summary>
    public override bool IsEquivilent()
    {
        foreach (BotAnimationTrack track in newTargets.Keys)
        {
            if (!oldTargets.ContainsKey(track))
            {
                return true;
            }
            if (oldTargets[track] != newTargets[track])
            {
                return false;
            }
        }
        return true;
    }
}
