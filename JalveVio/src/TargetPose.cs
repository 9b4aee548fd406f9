/*
 * A scene part that stores a pose, one target per animatable. Saved targets live in poseTargets
 * and are written to JSON; edits go into newTargets, which is never serialized and is recreated on
 * init and restore. Editing runs StartSettingPose, then ProcessTargets for each change, then
 * EndSettingPose, which copies the edits over the saved pose or drops them. Lookups with the
 * unsaved flag prefer newTargets, and ExpressPose jogs the animatables to the saved pose.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class TargetPose : Part
{
    [JsonProperty]
    protected PoseData poseTargets;
    [JsonIgnore]
    private PoseData newTargets;

    /// <summary>
    /// An ordered list of animatable/target pairs, with one entry per animatable kept by
    /// SetTargetForAnimatable. ToDict relies on this, since Dictionary.Add throws on a repeated
    /// key.
    /// </summary>
    protected class PoseData
    {
        [JsonProperty]
        private List<PoseDataPoint> poseDataPoints = new List<PoseDataPoint>();
        public class PoseDataPoint
        {
            [JsonProperty]
            public IAnimatable animatable;
            [JsonProperty]
            public IAnimatableDriverTarget driverTarget;

            public PoseDataPoint(IAnimatable animatable, IAnimatableDriverTarget driverTarget)
            {
                this.animatable = animatable;
                this.driverTarget = driverTarget;
            }

            public PoseDataPoint()
            {

            }
        }

        /// <summary>
        /// Builds a full dictionary on every call; returns null when the animatable has no entry.
        /// </summary>
        public IAnimatableDriverTarget GetTargetForAnimatable(IAnimatable animatable)
        {

            Dictionary<IAnimatable, IAnimatableDriverTarget> targets = ToDict();
            if (targets.ContainsKey(animatable))
            {
                return targets[animatable];
            }
            
            return null;
        }

        /// <summary>
        /// Replaces the target of an existing entry in place; otherwise appends a new entry.
        /// </summary>
        public void SetTargetForAnimatable(IAnimatable animatable, IAnimatableDriverTarget target)
        {
            foreach (PoseDataPoint dataPoint in poseDataPoints)
            {
                if (dataPoint.animatable == animatable)
                {
                    dataPoint.driverTarget = target;
                    return;
                }
            }
            poseDataPoints.Add(new PoseDataPoint(animatable, target));
        }

        /// <summary>
        /// Removes the first matching entry; an animatable with no entry is ignored.
        /// </summary>
        public void RemoveAnimatable(IAnimatable animatable)
        {
            PoseDataPoint pointToRemove = null;
            foreach (PoseDataPoint dataPoint in poseDataPoints)
            {
                if (dataPoint.animatable == animatable)
                {
                    pointToRemove = dataPoint;
                    break;
                }
            }

            if (pointToRemove != null)
            {
                poseDataPoints.Remove(pointToRemove);
            }
        }

        public int Count()
        {
            return poseDataPoints.Count;
        }

        public Dictionary<IAnimatable, IAnimatableDriverTarget> ToDict()
        {
            Dictionary<IAnimatable, IAnimatableDriverTarget> dict = new Dictionary<IAnimatable, IAnimatableDriverTarget>();
            foreach (PoseDataPoint dataPoint in poseDataPoints)
            {
                dict.Add(dataPoint.animatable, dataPoint.driverTarget);
            }
            return dict;
        }

        /// <summary>
        /// Gives each target its animatable's current driver, which JSON does not restore for
        /// targets such as AudioDriverTarget.
        /// </summary>
        public void RebuildAfterDesierialization()
        {
            foreach (PoseDataPoint dataPoint in poseDataPoints)
            {
                dataPoint.driverTarget.RebuildAfterDesierialization(dataPoint.animatable.GetAnimatableDriver());
            }
        }

        /// <summary>
        /// Goes through SetTargetForAnimatable, so an animatable already present is overwritten
        /// rather than duplicated.
        /// </summary>
        public void AddTargets(Dictionary<IAnimatable, IAnimatableDriverTarget> targets)
        {
            foreach(IAnimatable animatable in targets.Keys)
            {
                SetTargetForAnimatable(animatable, targets[animatable]);
            }
        }

        public PoseData Clone()
        {
            PoseData clone = new PoseData();
            List<PoseDataPoint> newPoseDataPoints = new List<PoseDataPoint>();
            // Each point is copied, so changing a point's target in the clone leaves the original.
            foreach (PoseDataPoint dataPoint in poseDataPoints)
            {
                newPoseDataPoints.Add(new PoseDataPoint(dataPoint.animatable, dataPoint.driverTarget));
            }
            clone.poseDataPoints = newPoseDataPoints;
            return clone;
        }
    }

    /// <summary>
    /// With queryAgainstUnsaved, an unsaved target wins over the saved one. Otherwise, or when no
    /// unsaved target exists, the saved target or null is returned.
    /// </summary>
    public IAnimatableDriverTarget GetTargetForAnimatable(IAnimatable animatable, bool queryAgainstUnsaved)
    {
        if(queryAgainstUnsaved)
        {
            if(newTargets != null)
            {
                if(newTargets.GetTargetForAnimatable(animatable) != null)
                return newTargets.GetTargetForAnimatable(animatable);
            }
        }

        if(poseTargets.GetTargetForAnimatable(animatable) != null)
        {
            return poseTargets.GetTargetForAnimatable(animatable);
        }

        return null;
    }

    /// <summary>
    /// With unsaved data included, the pose has targets when either set is non-empty.
    /// </summary>
    public bool PoseHasTargets(bool includeUnsaved)
    {
        if (includeUnsaved && newTargets != null)
        {
            return newTargets.Count() > 0 || poseTargets.Count() > 0;
        }

        return poseTargets.Count() > 0;
    }

    /// <summary>
    /// Unsaved entries go in first, so for an animatable in both sets the unsaved target is kept.
    /// With includeUnsaved, newTargets must not be null.
    /// </summary>
    public Dictionary<IAnimatable, IAnimatableDriverTarget> GetCurrentPose(bool includeUnsaved)
    {
        Dictionary<IAnimatable, IAnimatableDriverTarget> currentPose = new Dictionary<IAnimatable, IAnimatableDriverTarget>();

        if (includeUnsaved)
        {
            Dictionary<IAnimatable, IAnimatableDriverTarget> unsavedPoseTargets = newTargets.ToDict();
            foreach(IAnimatable animatable in unsavedPoseTargets.Keys)
            {
                currentPose.Add(animatable, unsavedPoseTargets[animatable]);
            }
        }

        Dictionary<IAnimatable, IAnimatableDriverTarget> savedPoseTargets = poseTargets.ToDict();
        foreach (IAnimatable animatable in savedPoseTargets.Keys)
        {
            if(!currentPose.ContainsKey(animatable))
            {
                currentPose.Add(animatable, savedPoseTargets[animatable]);
            }
        }

        return currentPose;
    }

    public override void AttachView(GameObject instantiatedView, PartSpawnArguments arguments)
    {
        partView = instantiatedView.AddComponent<TargetPoseView>();
        if (Name == string.Empty)
        {
            Name = "Target Pose";
        }
        base.AttachView(instantiatedView, arguments);
    }

    public override void InitAsNew(Vector3 startingHomeLocalPos, Quaternion startingHomeLocalRot)
    {
        base.InitAsNew(startingHomeLocalPos, startingHomeLocalRot);
        Color = new Color(0.9137255f, 0.8117647f, 0.1254902f);
        Size = Vector3.one;
        poseTargets = new PoseData();
        newTargets = new PoseData();
    }

    public override void InitAsRestored()
    {
        base.InitAsRestored();
        // A restored pose keeps its deserialized saved set and only gets an empty unsaved set.
        newTargets = new PoseData();
    }

    public override void OnProjectLoaded()
    {
        poseTargets.RebuildAfterDesierialization();
    }

    public override bool CanBeParent()
    {
        return false;
    }

    public override Part CreateDuplicate()
    {
        return new TargetPose();
    }

    /// <summary>
    /// Only the saved pose is cloned onto the copy; its unsaved set is not set here.
    /// </summary>
    public override void DeepCopyFieldsOntoPart(Part clone, bool rename)
    {
        (clone as TargetPose).poseTargets = poseTargets.Clone();
        base.DeepCopyFieldsOntoPart(clone, rename);
    }

    /// <summary>
    /// Starts an edit with an empty unsaved set, or with the saved entries when preserveExisting is
    /// true, so ProcessTargets layers changes on top.
    /// </summary>
    public void StartSettingPose(bool preserveExisting)
    {
        newTargets = new PoseData();
        if(preserveExisting)
        {
            newTargets.AddTargets(poseTargets.ToDict());
        }
    }

    /// <summary>
    /// Saving replaces the saved pose with a fresh set holding exactly the unsaved entries, so
    /// saved entries absent from the edit are lost. With or without saving, the unsaved set is
    /// emptied afterwards.
    /// </summary>
    public void EndSettingPose(bool save)
    {
        if(save)
        {
            poseTargets = new PoseData();
            poseTargets.AddTargets(newTargets.ToDict());        
        }

        newTargets = new PoseData();
    }

    public void ProcessTargets(Dictionary<IAnimatable, IAnimatableDriverTarget> targets)
    {
        // Merges incoming targets into the unsaved set, overwriting any animatable already there;
        // newTargets must exist.
        newTargets.AddTargets(targets);
    }

    public void RestoreAnimatables(Dictionary<IAnimatable, IAnimatableDriverTarget> animatables)
    {
        // Writes straight into the saved pose, outside the edit cycle.
        poseTargets.AddTargets(animatables);
    }

    /// <summary>
    /// Only saved targets are sent. Home jog parameters for the pose's animatables are fetched
    /// first, then the pose targets are appended, with merging into an unfinished movement turned
    /// off.
    /// </summary>
    public void ExpressPose()
    {
       
        List<IAnimatableDriverTarget> targets = new List<IAnimatableDriverTarget>();

        Dictionary<IAnimatable, IAnimatableDriverTarget> poses = poseTargets.ToDict();
        List<IAnimatable> animatables = poses.Keys.ToList();

        foreach (IAnimatable animatable in poses.Keys)
        {
            targets.Add(poses[animatable]);
        }

        Jogger.JogParams jogParams = PartDepot.Instance.GetJogToHomeParams(animatables);
        jogParams.targets.AddRange(targets);
        jogParams.mergeWithExistingMovementIfIncomplete = false;

        Jogger.SendJog(jogParams);
    }

    /// <summary>
    /// With onlyInNew, entries are removed from the unsaved set, or nothing happens if it is null;
    /// otherwise only the saved set is changed.
    /// </summary>
    public void DeleteAnimatable(List<IAnimatable> animatables, bool onlyInNew)
    {
        foreach(IAnimatable animatable in animatables)
        {
            if (onlyInNew)
            {
                if(newTargets != null)
                {
                    newTargets.RemoveAnimatable(animatable);
                }            
            }
            else
            {
                poseTargets.RemoveAnimatable(animatable);
            }
        }
    }
}
