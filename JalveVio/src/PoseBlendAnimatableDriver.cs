/*
 * Turns a two-axis target for a pose blend into weights for each target pose, and into concrete
 * targets for every animatable those poses touch. lastExpressedTarget holds the latest target and
 * starts at home (0.5, 0.5); ExpressTarget replaces it and refreshes the view with fresh weights.
 * For each sub-animatable, only the poses that include it are weighted, and its pose targets are
 * averaged by those weights. This recurses into that animatable's own driver for nested targets.
 * Move durations are the longest reported by any sub-animatable between the blended start and end
 * targets. GetWeightForPositions is the one weighting rule shared by the view and the blending.
 */
using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango;
using Newtonsoft.Json;
using UnityEngine;

public class PoseBlendAnimatableDriver : IAnimatableDriver
{
    private PoseBlend poseBlend;
    /// <summary>
    /// The latest target given to ExpressTarget, or the home target after ClearExpressedTarget;
    /// GetCurrentTarget returns it.
    /// </summary>
    private DimensionalMovementDriverTarget lastExpressedTarget;

    public PoseBlendAnimatableDriver(PoseBlend poseBlend)
    {
        this.poseBlend = poseBlend;
        ClearExpressedTarget();
    }

    public void ExpressTarget(IAnimatableDriverTarget driverTarget)
    {
        // A target that is not dimensional casts to null here.
        lastExpressedTarget = driverTarget as DimensionalMovementDriverTarget;

        // The view only refreshes when one is attached, so expressing a target without a view just
        // records it.
        if(poseBlend.partView != null){
            (poseBlend.partView as PoseBlendView).UpdateView(lastExpressedTarget, GetWeightsOfTargetPosesForDriverTarget(lastExpressedTarget));
        }
    }

    public void ClearExpressedTarget()
    {
        // GetHomeTarget builds a new instance each call, so this never shares an object with other
        // callers.
        lastExpressedTarget = GetHomeTarget() as DimensionalMovementDriverTarget;
    }

    public float? GetMaximumSpeedOfMoveInSeconds(IAnimatableDriverTarget startTarget, IAnimatableDriverTarget endTarget)
    {
        return GetSpeedOfMove(startTarget, endTarget, false);
    }

    public float? GetJogSpeedOfMoveInSeconds(IAnimatableDriverTarget startTarget, IAnimatableDriverTarget endTarget)
    {
        return GetSpeedOfMove(startTarget, endTarget, true);
    }

    /// <summary>
    /// Resolves both targets into blended per-animatable sub-targets and asks each animatable's
    /// driver for its duration. It returns the largest non-null result, or null if none report one.
    /// For example, durations 0.4 and 1.2 give 1.2, since the move takes as long as its slowest
    /// part. Every animatable in the start set must also appear in the end set, because the end
    /// lookup uses the indexer.
    /// </summary>
    private float? GetSpeedOfMove(IAnimatableDriverTarget startTarget, IAnimatableDriverTarget endTarget, bool isJog)
    {
        float? speed = null;

        List<IAnimatableDriverTarget> startSubTargets = GetAllSubAnimatableDriverTargetsForThisAnimatableDriverTarget(startTarget, true);
        List<IAnimatableDriverTarget> endSubTargets = GetAllSubAnimatableDriverTargetsForThisAnimatableDriverTarget(endTarget, true);

        Dictionary<IAnimatable, IAnimatableDriverTarget> startSubTargetsDict = new Dictionary<IAnimatable, IAnimatableDriverTarget>();
        Dictionary<IAnimatable, IAnimatableDriverTarget> endSubTargetsDict = new Dictionary<IAnimatable, IAnimatableDriverTarget>();

        // Only the first sub-target per animatable is kept; later ones for the same animatable are
        // dropped.
        foreach (IAnimatableDriverTarget item in startSubTargets)
        {
            if(!startSubTargetsDict.ContainsKey(item.GetAnimatableDriver().GetAnimatable())){
                startSubTargetsDict.Add(item.GetAnimatableDriver().GetAnimatable(), item);
            }
        }
        foreach (IAnimatableDriverTarget item in endSubTargets)
        {
            if(!endSubTargetsDict.ContainsKey(item.GetAnimatableDriver().GetAnimatable())){
                endSubTargetsDict.Add(item.GetAnimatableDriver().GetAnimatable(), item);
            }
        }

        foreach (IAnimatable animatable in startSubTargetsDict.Keys)
        {
            float? itemSpeed = null;
            if(isJog){
                itemSpeed = animatable.GetAnimatableDriver().GetJogSpeedOfMoveInSeconds(startSubTargetsDict[animatable], endSubTargetsDict[animatable]);
            }
            else{
                itemSpeed = animatable.GetAnimatableDriver().GetMaximumSpeedOfMoveInSeconds(startSubTargetsDict[animatable], endSubTargetsDict[animatable]);
            }
            // A null duration from one animatable is skipped rather than making the whole result
            // null.
            if(itemSpeed != null){
                if(speed == null || speed < itemSpeed){
                    speed = itemSpeed;
                }
            }
        }

        return speed;
    }

    public IAnimatable GetAnimatable()
    {
        return poseBlend;
    }

    public IAnimatableDriverTarget GetCurrentTarget()
    {
        return lastExpressedTarget;
    }

    public IAnimatableDriverTarget GetHomeTarget()
    {
        return new DimensionalMovementDriverTarget(this, 0.5f, 0.5f);
    }

    /// <summary>
    /// Only dimensional curves are handled; any other curve type yields an empty list. The
    /// reference curve is rebuilt for this driver from the same X and Y bezier curves. When
    /// includeSiblingsAndSubanimatables is set, CurveSampler adds curves sampled from it for the
    /// sub-animatables.
    /// </summary>
    public List<IMovementCurve> GetAllMovementCurvesForReferenceMovementCurve(IMovementCurve movementCurve, bool includeSiblingsAndSubanimatables = true)
    {
        List<IMovementCurve> curves = new List<IMovementCurve>();
        if(movementCurve is DimensionalCurvedDriverMovementCurve){
            DimensionalCurvedDriverMovementCurve dimensionalCurvedDriverMovementCurve = movementCurve as DimensionalCurvedDriverMovementCurve;

            DimensionalCurvedDriverMovementCurve referenceCurve = new DimensionalCurvedDriverMovementCurve(this, dimensionalCurvedDriverMovementCurve.bezierCurveX, dimensionalCurvedDriverMovementCurve.bezierCurveY, null, null);
            curves.Add(referenceCurve);

            if(includeSiblingsAndSubanimatables){
                CurveSampler curveSampler = new CurveSampler(this, referenceCurve);
                List<IMovementCurve> childCurves = curveSampler.GetSampledCurvesForMovementCurve();
                curves.AddRange(childCurves);
            }
        }

        return curves;
    }

    /// <summary>
    /// Adds each animatable the poses touch, followed by that animatable's own sub-animatables from
    /// its driver. There is no de-duplication across branches, so an animatable reached by two
    /// paths is listed twice.
    /// </summary>
    public List<IAnimatable> GetAllSubAnimatables(bool includeSiblings)
    {
        List<IAnimatable> subAnimatables = new List<IAnimatable>();
        foreach (IAnimatable animatable in poseBlend.GetAllAnimatables())
        {
            subAnimatables.Add(animatable);
            subAnimatables.AddRange(animatable.GetAnimatableDriver().GetAllSubAnimatables(includeSiblings));
        }

        return subAnimatables;
    }
    
    /// <summary>
    /// Returns an empty map when there are no weight points. A single point gets weight 1 wherever
    /// the target is. Otherwise the weights come from GetWeightForPositions and are not normalized
    /// to sum to 1.
    /// </summary>
    public Dictionary<TargetPose, float> GetWeightsOfTargetPosesForDriverTarget(DimensionalMovementDriverTarget driverTarget)
    {
        Dictionary<TargetPose, float> weightsOfTargetPoses = new Dictionary<TargetPose, float>();

        if(poseBlend.weightPoints.Count > 0){
            if(poseBlend.weightPoints.Count == 1){
                weightsOfTargetPoses.Add(poseBlend.weightPoints[0].targetPose, 1);
            }
            else{
                Vector2[] weightPositions = new Vector2[poseBlend.weightPoints.Count];

                for (int i = 0; i < poseBlend.weightPoints.Count; i++)
                {
                    weightPositions[i] = poseBlend.weightPoints[i].position;
                }

                // A null axis on the target is read as 0.
                float[] weights = GetWeightForPositions(weightPositions, new Vector2(driverTarget.targetMovementX.GetValueOrDefault(), driverTarget.targetMovementY.GetValueOrDefault()));

                for (int i = 0; i < poseBlend.weightPoints.Count; i++)
                {
                    weightsOfTargetPoses.Add(poseBlend.weightPoints[i].targetPose, weights[i]);
                }
            }
        }

        return weightsOfTargetPoses;
    }
    
    /// <summary>
    /// Builds the concrete targets that this blend target implies for every sub-animatable. It
    /// returns null as soon as it meets a target type it cannot blend.
    /// </summary>
    public List<IAnimatableDriverTarget> GetAllSubAnimatableDriverTargetsForThisAnimatableDriverTarget(IAnimatableDriverTarget thisAnimatableDriverTarget, bool includeSiblings)
    {
        List<IAnimatableDriverTarget> allSubAnimatableDriverTargets = new List<IAnimatableDriverTarget>();
        DimensionalMovementDriverTarget driverTarget = thisAnimatableDriverTarget as DimensionalMovementDriverTarget;

        foreach (IAnimatable subAnimatable in poseBlend.GetAllAnimatables())
        {
            // Only poses that include this animatable (GetCurrentPose(false)) take part, so a pose
            // that never sets an animatable does not pull it toward anything.
            List<PoseBlend.PoseBlendWeightPoint> effectiveWeightPoints = new List<PoseBlend.PoseBlendWeightPoint>();
            for (int i = 0; i < poseBlend.weightPoints.Count; i++)
            {
                if(poseBlend.weightPoints[i].targetPose.GetCurrentPose(false).ContainsKey(subAnimatable)){
                    effectiveWeightPoints.Add(poseBlend.weightPoints[i]);
                }
            }

            if(effectiveWeightPoints.Count > 0){
                float[] weights = null;
                if(effectiveWeightPoints.Count == 1){
                    // With one contributing pose, its target passes through at full weight.
                    weights = new float[1] {1};
                }
                else{
                    Vector2[] weightPositions = new Vector2[effectiveWeightPoints.Count];

                    for (int i = 0; i < effectiveWeightPoints.Count; i++)
                    {
                        weightPositions[i] = effectiveWeightPoints[i].position;
                    }

                    weights = GetWeightForPositions(weightPositions, new Vector2(driverTarget.targetMovementX.GetValueOrDefault(), driverTarget.targetMovementY.GetValueOrDefault()));
                }

                // Groups targets by the animatable they drive, each with the weight of the pose it
                // came from. Nested targets from the sub-animatable's own driver carry the same
                // weight, so nested animatables blend in step with their parent.
                Dictionary<IAnimatable, Dictionary<IAnimatableDriverTarget, float>> subTargetDictionary = new Dictionary<IAnimatable, Dictionary<IAnimatableDriverTarget, float>>();
                
                for (int i = 0; i < effectiveWeightPoints.Count; i++)
                {
                    IAnimatableDriverTarget targetPoseForSubAnimatable = effectiveWeightPoints[i].targetPose.GetTargetForAnimatable(subAnimatable, false);
                    if(targetPoseForSubAnimatable != null){
                        
                        if(!subTargetDictionary.ContainsKey(targetPoseForSubAnimatable.GetAnimatableDriver().GetAnimatable())){
                            subTargetDictionary.Add(targetPoseForSubAnimatable.GetAnimatableDriver().GetAnimatable(), new Dictionary<IAnimatableDriverTarget, float>());
                        }
                        subTargetDictionary[targetPoseForSubAnimatable.GetAnimatableDriver().GetAnimatable()].Add(targetPoseForSubAnimatable, weights[i]);

                        foreach (IAnimatableDriverTarget subTarget in subAnimatable.GetAnimatableDriver().GetAllSubAnimatableDriverTargetsForThisAnimatableDriverTarget(targetPoseForSubAnimatable, includeSiblings))
                        {
                            if(!subTargetDictionary.ContainsKey(subTarget.GetAnimatableDriver().GetAnimatable())){
                                subTargetDictionary.Add(subTarget.GetAnimatableDriver().GetAnimatable(), new Dictionary<IAnimatableDriverTarget, float>());
                            }
                            subTargetDictionary[subTarget.GetAnimatableDriver().GetAnimatable()].Add(subTarget, weights[i]);
                        }
                    }
                }

                if (subTargetDictionary.Count > 0){
                    foreach (IAnimatable animatable in subTargetDictionary.Keys.ToList())
                    {
                        Dictionary<IAnimatableDriverTarget, float> targetWeights = subTargetDictionary[animatable];

                        // The first key's type picks the blend branch, and every later key for
                        // this animatable is cast to that same type.
                        if(targetWeights.Keys.ToList()[0] is MovementDriverTarget)
                        {
                            float totalWeight = 0;
                            float weightedMovementSum = 0;

                            foreach (IAnimatableDriverTarget targetPose in targetWeights.Keys)
                            {
                                totalWeight += targetWeights[targetPose];
                                weightedMovementSum += (targetPose as MovementDriverTarget).targetMovement * targetWeights[targetPose];
                            }

                            // Weighted mean. For example, weights 0.75 and 0.25 with movements 0.2
                            // and 0.6 give (0.15 + 0.15) / 1.0 = 0.3. With a total weight of 0,
                            // float division yields NaN or infinity.
                            float movement = weightedMovementSum/totalWeight;
                            
                            allSubAnimatableDriverTargets.Add(new MovementDriverTarget(animatable.GetAnimatableDriver(), movement));
                        }
                        else if(targetWeights.Keys.ToList()[0] is DimensionalMovementDriverTarget)
                        {
                            // Each axis is blended on its own. An axis that is null in every
                            // target stays null in the result.
                            float totalWeight = 0;
                            float? weightedMovementSumX = null;
                            float? weightedMovementSumY = null;
                            float? weightedMovementSumZ = null;

                            foreach (IAnimatableDriverTarget targetPose in targetWeights.Keys)
                            {
                                totalWeight += targetWeights[targetPose];
                                
                                DimensionalMovementDriverTarget dimensionalMovementDriverTarget = targetPose as DimensionalMovementDriverTarget;

                                if(dimensionalMovementDriverTarget.targetMovementX != null){
                                    if(weightedMovementSumX == null)
                                        weightedMovementSumX = 0;
                                    // The axis sum only includes targets that set this axis, but
                                    // it is later divided by the total weight of all targets. So X
                                    // at 0.8 in one target of weight 0.5, with another of weight
                                    // 0.5 lacking X, gives 0.4.
                                    weightedMovementSumX = weightedMovementSumX + (dimensionalMovementDriverTarget.targetMovementX * targetWeights[targetPose]);
                                }
                                if(dimensionalMovementDriverTarget.targetMovementY != null){
                                    if(weightedMovementSumY == null)
                                        weightedMovementSumY = 0;
                                    weightedMovementSumY = weightedMovementSumY + (dimensionalMovementDriverTarget.targetMovementY * targetWeights[targetPose]);
                                }
                                if(dimensionalMovementDriverTarget.targetMovementZ != null){
                                    if(weightedMovementSumZ == null)
                                        weightedMovementSumZ = 0;
                                    weightedMovementSumZ = weightedMovementSumZ + (dimensionalMovementDriverTarget.targetMovementZ * targetWeights[targetPose]);
                                }
                            }

                            float? weightedMovementX = null;
                            float? weightedMovementY = null;
                            float? weightedMovementZ = null;

                            if(weightedMovementSumX != null){
                                weightedMovementX = weightedMovementSumX / totalWeight;
                            }
                            if(weightedMovementSumY != null){
                                weightedMovementY = weightedMovementSumY / totalWeight;
                            }
                            if(weightedMovementSumZ != null){
                                weightedMovementZ = weightedMovementSumZ / totalWeight;
                            }

                            allSubAnimatableDriverTargets.Add(new DimensionalMovementDriverTarget(animatable.GetAnimatableDriver(), weightedMovementX, weightedMovementY, weightedMovementZ));
                        }
                        else{
                            Debug.LogError(" Not able to blend this kind of animatable yet...");
                            // Returning null here discards every target already collected for
                            // other animatables.
                            return null;
                        }
                    }
                }
            }
        }

        return allSubAnimatableDriverTargets;
    }

    public List<IHardwareEffector> GetHardwareEffectors(bool includeSubAnimatableHardwareEffectors)
    {
        List<IHardwareEffector> effectors = new List<IHardwareEffector>();
        // This driver has no effectors of its own. GetAllSubAnimatables already walks the nesting,
        // so each sub-animatable is asked with false to avoid collecting its effectors twice.
        if(includeSubAnimatableHardwareEffectors){
            foreach (IAnimatable subAnimatable in GetAllSubAnimatables(false))
            {
                effectors.AddRange(subAnimatable.GetAnimatableDriver().GetHardwareEffectors(false));
            }
        }

        return effectors;
    }

    /// <summary>
    /// For each distinct position p and each other position q, the target is projected onto p→q as
    /// t = dot(target − p, q − p) / |q − p|². The score is 1 − t clamped to [0, 1], and p's weight
    /// is the smallest score over all q. For example, with points at y 0 and y 1 and the target at
    /// y 0.25, the first point gets 1 − 0.25 = 0.75 and the second gets 1 − 0.75 = 0.25. The
    /// Vector2 values are widened to Vector3 with z 0, which leaves the dot product unchanged.
    /// </summary>
    private float[] GetWeightForPositions(Vector2[] positions, Vector2 target)
    {
        // Duplicates are collapsed first because identical p and q would make |q − p|² zero in the
        // projection.
        List<Vector2> uniquePositions = positions.Distinct().ToList();

        float[] weights = new float[uniquePositions.Count];                
        for (int i = 0; i < uniquePositions.Count; i++)
        {
            float minDotToOtherPositions = float.MaxValue;
            
            Vector2 position = uniquePositions[i];
            for (int j = 0; j < uniquePositions.Count; j++)
            {
                if(i != j){
                    Vector2 otherPosition = uniquePositions[j];

                    Vector2 thisPositionToTarget = target - position;
                    Vector2 thisPositionToOtherPosition = otherPosition - position;

                    // Clamping keeps a point at full weight when the target lies behind it, and at
                    // zero once the target passes the other point.
                    float posDot = Mathf.Clamp01(1 - (Vector3.Dot(thisPositionToTarget, thisPositionToOtherPosition)/thisPositionToOtherPosition.sqrMagnitude));

                    minDotToOtherPositions = Mathf.Min(minDotToOtherPositions, posDot);
                }
            }

            weights[i] = minDotToOtherPositions;
        }

        float[] weightForAllPositions = new float[positions.Length];
        //see if any of the positions are the same as oneanother, because otherwise they will get different weights for the same position.
        for (int i = 0; i < positions.Length; i++)
        {
            List<int> positionIndexes = new List<int>();

            for (int j = 0; j < positions.Length; j++)
            {
                if(positions[i] == positions[j]){
                    positionIndexes.Add(j);
                }
            }

            int indexInUniquePositions = uniquePositions.IndexOf(positions[i]);
            // Points sharing a position split that position's weight evenly, so two poses on a
            // spot weighted 0.6 get 0.3 each.
            float newWeight = weights[indexInUniquePositions]/positionIndexes.Count;
            foreach (int indexOfPosition in positionIndexes)
            {
                weightForAllPositions[indexOfPosition] = newWeight;
            }
        }

        return weightForAllPositions;
    }

    public List<IAnimatable> GetAllSiblingAnimatables()
    {
        // A pose blend has no siblings.
        return new List<IAnimatable>();
    }
}
