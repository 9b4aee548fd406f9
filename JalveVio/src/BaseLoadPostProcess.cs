using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using JalveVio.Bottango.Articulation;

public static class LoadPostProcesserFactory
{
    public static BaseLoadPostProcess GetLoadPostProcess(string version)
    {
        switch (version)
        {
            case "pre0":
            case "0":
            case "1":
            case "2":
                return new LoadPostProcess_2();
            case "3":
                return new LoadPostProcess_3();
            case "4":
            case "5":
                return new LoadPostProcess_4();
            case "6": //DO NOT EDIT. Update post processers!!
                return null;

            default:
                Debug.LogWarning("could not post process version. Did you forget to update factory?");
                return null;
        }
    }
}

/// <summary>
/// makes the lightweigh assumption that we only have one new json version since the last processer.
/// Post version processers are structured more simply, as we are manipulating the C# objects after v1,
/// v2 saveLoad structure. This means changes stay a bit easier in checkin after issue experienced in v1/V2
/// </summary>
public abstract class BaseLoadPostProcess
{
    public virtual ProjectHolder UpconvertRecursive(ProjectHolder holder)
    {
        ConvertToNext(holder);
        BaseLoadPostProcess processer = GetNextPostProcesser();
        while (processer != null)
        {
            processer.ConvertToNext(holder);
            processer = processer.GetNextPostProcesser();
        }

        return holder;
    }

    public abstract void ConvertToNext(ProjectHolder holder);

    public abstract BaseLoadPostProcess GetNextPostProcesser();

    protected abstract string MyVersion { get; }

}


public class LoadPostProcess_2 : BaseLoadPostProcess
{
    public const string VERSION = "2";
    protected override string MyVersion { get { return VERSION; } }
    public override void ConvertToNext(ProjectHolder holder)
    {
        //updates from animation upconvert
        foreach (var clip in holder.animationClips)
        {
            foreach (var track in clip.animationTracks)
            {
                if (track.animatable != null && track.animatable is Motor)
                {
                    var motor = (track.animatable as Motor);

                    if (motor.jointLinks.Count > 0)
                        track.animatable = motor.jointLinks[0].articulationJoint;
                }
            }
        }
    }

    public override BaseLoadPostProcess GetNextPostProcesser()
    {
        return new LoadPostProcess_3();
    }
}

public class LoadPostProcess_3 : BaseLoadPostProcess
{
    public const string VERSION = "3";
    protected override string MyVersion { get { return VERSION; } }
    public override void ConvertToNext(ProjectHolder holder)
    {
        foreach (var part in holder.parts)
        {
            if (part.part is TargetPose)
            {
                RemoveSiblingsInTargetPose(part.part as TargetPose);
            }

            foreach (var childPart in part.GetAllChildParts())
            {
                if (childPart is TargetPose)
                {
                    RemoveSiblingsInTargetPose(childPart as TargetPose);
                }
            }
        }
    }

    public override BaseLoadPostProcess GetNextPostProcesser()
    {
        return new LoadPostProcess_4();
    }

    /// <summary>
    /// we no longer allow sibling joints in poses. This was a bug remnant.
    /// This method removes those sibling joints.
    /// </summary>
    /// <param name="pose"></param>
    private void RemoveSiblingsInTargetPose(TargetPose pose)
    {
        var animatableDictionary = pose.GetCurrentPose(false);
        List<ArticulationJoint> usedJoints = new List<ArticulationJoint>();
        List<IAnimatable> jointsToRemove = new List<IAnimatable>();

        foreach (var animatable in animatableDictionary.Keys)
        {
            if (animatable is ArticulationJoint)
            {
                bool wasSibling = false;
                foreach (var joint in usedJoints)
                {
                    if (joint.GetSiblings().Contains(animatable as ArticulationJoint))
                    {
                        jointsToRemove.Add(animatable);
                        wasSibling = true;
                        break;
                    }
                }

                if (!wasSibling)
                {
                    usedJoints.Add(animatable as ArticulationJoint);
                }
            }
        }

        pose.DeleteAnimatable(jointsToRemove, false);
    }
}

public class LoadPostProcess_4 : BaseLoadPostProcess
{
    public const string VERSION = "4";
    protected override string MyVersion { get { return VERSION; } }
    public override void ConvertToNext(ProjectHolder holder)
    {
        List<BotAnimationTrack> audioTracksToRemove = new List<BotAnimationTrack>();
        foreach (var clip in holder.animationClips)
        {
            foreach(var track in clip.animationTracks)
            {
                if(track is AudioAnimationTrack && !holder.audioEffectors.Contains(track.animatable as BotAudioEffector))
                {
                    audioTracksToRemove.Add(track);
                }
            }
        }

        foreach(var track in audioTracksToRemove)
        {
            var clip = track.parentClip;
            List<BotAnimationTrack> tracksToRemove = new List<BotAnimationTrack>();
            tracksToRemove.Add(track);
            clip.RemoveTracks(tracksToRemove);
        }
    }

    public override BaseLoadPostProcess GetNextPostProcesser()
    {
        return null;
    }
}
