/*
 * Keeps an ordered list of target poses, each placed at a point in a blend space, and acts as an
 * animatable whose two-axis driver target picks a spot in that space. New poses are placed at x
 * 0.5 with a y worked out from the points already present. In one-dimension mode, moving a point
 * only changes its y. The PoseBlendAnimatableDriver created in InitAsNew or InitAsRestored reads
 * weightPoints to turn a spot into pose weights and sub-animatable targets. A duplicate keeps the
 * dimension mode but starts with no weight points.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango;
using UnityEngine;
using Newtonsoft.Json;
using System.Linq;


//This is a part! But instead of some special speshul spesh project type, it is an offical Bottango Articulation type!
public class PoseBlend : JalveVio.Bottango.Articulation.Part, IAnimatable
{
    /// <summary>
    /// Decides how ChangeWeightPointPosition applies a new position: OneDimension keeps the point's
    /// x and takes only y, while TwoDimension takes both coordinates.
    /// </summary>
    public enum BlendDimensions
    {
        OneDimension,
        TwoDimension
    }

    /// <summary>
    /// Pairs one target pose with its place in the blend space; the driver weights poses by how
    /// near the current target is to these positions.
    /// </summary>
    public class PoseBlendWeightPoint : ISelectable
    {
        public TargetPose targetPose;
        public Vector2 position;

        public PoseBlendWeightPoint(TargetPose targetPose, Vector2 position)
        {
            this.targetPose = targetPose;
            this.position = position;
        }
        /// <summary>
        /// The one-dimensional form pins x to 0.5 and uses the float as y, matching where
        /// AddTargetPose puts new points.
        /// </summary>
        public PoseBlendWeightPoint(TargetPose targetPose, float position)
        {
            this.targetPose = targetPose;
            this.position = new Vector2(0.5f, position);
        }
        /// <summary>
        /// Leaves targetPose null and position at (0,0).
        /// </summary>
        public PoseBlendWeightPoint() {}
    }

    /// <summary>
    /// Order matters: AddTargetPose reads the first two entries, RestoreTargetPoses reinserts at
    /// saved indexes, and the driver builds its weight arrays in this order.
    /// </summary>
    public List<PoseBlendWeightPoint> weightPoints;

    /// <summary>
    /// The driver is not serialized, so InitAsRestored rebuilds it after loading.
    /// </summary>
    [JsonIgnore]
    private PoseBlendAnimatableDriver animatableDriver;

    public BlendDimensions blendDimensions;


    public override void AttachView(GameObject instantiatedView, PartSpawnArguments arguments)
    {
        // The view component is added before the base call, so the base sees partView already set.
        partView = instantiatedView.AddComponent<PoseBlendView>();
        if(Name == string.Empty){
            Name = "Pose Blend";
        }
        base.AttachView(instantiatedView, arguments);
    }

    public override void InitAsNew(Vector3 startingHomeLocalPos, Quaternion startingHomeLocalRot)
    {
        base.InitAsNew(startingHomeLocalPos, startingHomeLocalRot);
        Color = new Color(0.9137255f, 0.8117647f, 0.1254902f);

        Size = Vector3.one;

        // A new blend starts empty in one-dimension mode; AddTargetPose then places the first
        // point at y 0.
        weightPoints = new List<PoseBlendWeightPoint>();
        blendDimensions = BlendDimensions.OneDimension;

        animatableDriver = new PoseBlendAnimatableDriver(this);
    }

    public override void InitAsRestored()
    {
        base.InitAsRestored();
        // Only the driver is rebuilt here; weightPoints and blendDimensions come from the restored
        // data.
        if(animatableDriver == null){
            this.animatableDriver = new PoseBlendAnimatableDriver(this);
        }
    }

    public override bool CanBeParent()
    {
        return false;
    }
    
    public override Part CreateDuplicate()
    {
        return new PoseBlend();
    }
    
    public override void DeepCopyFieldsOntoPart(Part clone, bool rename)
    {
        base.DeepCopyFieldsOntoPart(clone, rename);

        (clone as PoseBlend).blendDimensions = blendDimensions;
        (clone as PoseBlend).weightPoints = new List<PoseBlendWeightPoint>();
    }

    /// <summary>
    /// Linear search comparing poses with ==; returns the first match, or null when the pose has no
    /// point.
    /// </summary>
    public PoseBlendWeightPoint GetBlendWeightPointForPose(TargetPose pose)
    {
        foreach (var item in weightPoints)
        {
            if(item.targetPose ==  pose){
                return item;
            }
        }

        return null;
    }

    //Might return null if we already have this one added!
    public PoseBlendWeightPoint AddTargetPose(TargetPose pose)
    {
        if(GetBlendWeightPointForPose(pose) != null){
            return null;
        }

        // First point goes to y 0 and the second to y 1. Any later point goes midway between the
        // first two, so with points at 0 and 1 every new point lands at 0.5 until those two move.
        Vector2 startPosition = new Vector2(0.5f, 0);

        if(weightPoints.Count == 1){
            startPosition.y = 1;
        }
        else if(weightPoints.Count > 1){
            startPosition.y = (weightPoints[0].position.y + weightPoints[1].position.y)/2f;
        }

        PoseBlendWeightPoint weightPoint = new PoseBlendWeightPoint(pose, startPosition);
        weightPoints.Add(weightPoint);
        
        return weightPoint;
    }

    /// <summary>
    /// Puts back points that are missing, each at its saved index, in the dictionary's enumeration
    /// order. Each index must be at most the list's count when it is inserted, or Insert throws.
    /// </summary>
    public void RestoreTargetPoses(Dictionary<PoseBlendWeightPoint, int> weightPointsToRestore)
    {
        foreach (PoseBlendWeightPoint item in weightPointsToRestore.Keys)
        {
            if(!weightPoints.Contains(item)){
                weightPoints.Insert(weightPointsToRestore[item], item);
            }
        }
    }

    /// <summary>
    /// Does nothing if the pose has no weight point.
    /// </summary>
    public void ChangeWeightPointPosition(TargetPose pose, Vector2 newPosition)
    {
        PoseBlendWeightPoint matchingWeightPoint = GetBlendWeightPointForPose(pose);        

        if(matchingWeightPoint != null){
            if(blendDimensions == BlendDimensions.TwoDimension){
                matchingWeightPoint.position = newPosition;
            }
            else{
                matchingWeightPoint.position = new Vector2(matchingWeightPoint.position.x, newPosition.y);
            }
        }

    }

    public IAnimatableDriver GetAnimatableDriver()
    {
        return animatableDriver;
    }

    /// <summary>
    /// Gathers each animatable keyed in any pose's current pose (GetCurrentPose(true)), once each,
    /// in first-seen order; the driver walks this list to find what the blend moves.
    /// </summary>
    public List<IAnimatable> GetAllAnimatables()
    {   
        List<IAnimatable> animatables = new List<IAnimatable>();

        foreach (PoseBlendWeightPoint weightPoint in weightPoints)
        {
            foreach (IAnimatable animatable in weightPoint.targetPose.GetCurrentPose(true).Keys)
            {
                if(!animatables.Contains(animatable)){
                    animatables.Add(animatable);
                }
            }
        }
        
        return animatables;
    }

    /// <summary>
    /// The track is dimensional, with separate X and Y movement child tracks that each link back to
    /// it, matching the two axes of the driver target.
    /// </summary>
    public BotAnimationTrack CreateNewTrack(BotAnimationClip parentClip)
    {
        DimensionalAnimationTrack newTrack = new DimensionalAnimationTrack(this, parentClip, false);

        newTrack.internalTrackX = new MovementAnimationTrack(this, parentClip, false);
        newTrack.internalTrackX.parentDimensionalTrack = newTrack;

        newTrack.internalTrackY = new MovementAnimationTrack(this, parentClip, false);
        newTrack.internalTrackY.parentDimensionalTrack = newTrack;
        
        return newTrack;
    }

    /// <summary>
    /// A pose with no weight point passes null to Remove, which leaves the list as it is.
    /// </summary>
    public void DeletePoses(List<TargetPose> targetPoses)
    {
        foreach (TargetPose pose in targetPoses)
        {
            weightPoints.Remove(GetBlendWeightPointForPose(pose));
        }
    }

    /// <summary>
    /// Sends a jog for this blend alone: it starts from the home jog parameters, adds the given
    /// target, and turns off merging with an unfinished movement so this jog is not folded into
    /// one.
    /// </summary>
    public void InitializePose(DimensionalMovementDriverTarget driverTarget, bool curved, bool instant)
    {
        PartDepot partDepot = PartDepot.Instance;
        List<IAnimatable> animatables = new List<IAnimatable>();
        animatables.Add(this);
        
        Jogger.JogParams jogToHomeParams = partDepot.GetJogToHomeParams(animatables);
        jogToHomeParams.targets.Add(driverTarget);
        jogToHomeParams.mergeWithExistingMovementIfIncomplete = false;
        jogToHomeParams.curved = curved;
        jogToHomeParams.instant = instant;
        Jogger.SendJog(jogToHomeParams);
    }
}
