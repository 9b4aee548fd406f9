using BotTangoSerial;
using System;
using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using Newtonsoft.Json;

public class IKChain : Part
{
    // the root of the ik chain
    public ArticulationJoint rootJoint;
    // the tip of the ik chain as a child of the root joint. 
    private Structure tipPoint; 

    // if the rotation of the target should be matched
    public bool matchTargetRotation;

    [JsonIgnore]
    public ErrorState cachedErrorState = ErrorState.None;
    public enum ErrorState { None, TipPointNotChidOfRoot, missingRefs, targetChildOfChain, jointsShareMotor, overlapsWithAnotherChain, rangeTooWide};

    [JsonIgnore]
    public bool animLocked = false;

    public Structure TipPoint
    {
        get { return tipPoint; }
        set
        {
            tipPoint = value;
            if(tipPoint != null && tipPoint.partView != null)
            {
                // Home is taken from the tip's world position, so the chain's view follows
                // wherever the tip currently sits.
                HomeLocalPosition = tipPoint.partView.transform.position;
                if (partView != null)
                {
                    partView.ResetViewTransformToHomeTransform();
                }
            }
        }
    }

    public override void AttachView(GameObject instantiatedView, PartSpawnArguments arguments)
    {
        partView = instantiatedView.AddComponent<IKChainView>();

        if (Name == String.Empty)
        {
            Name = "IK Chain";
        }
        base.AttachView(instantiatedView, arguments);
    }

    public override void InitAsNew(Vector3 startingHomeLocalPos, Quaternion startingHomeLocalRot)
    {
        base.InitAsNew(startingHomeLocalPos, startingHomeLocalRot);
        Color = new Color(1, 0.9490196f, 0.2392157f);
        Size = Vector3.one;
    }

    public override bool CanBeParent()
    {
        return false;
    }

    /// <summary>
    /// Returns the full chain from the root to the tip
    /// </summary>
    /// <returns>The ordered list of joints</returns>
    public List<ArticulationJoint> GetAllJointsFromRootToTip()
    {
        List<ArticulationJoint> joints = new List<ArticulationJoint>();
        if(rootJoint == null || TipPoint == null)
        {
            return joints;
        }

        Part currentPart = TipPoint;
        // This walks upward from the tip and stops just below the root, collecting only joints;
        // structures in between are skipped. If the tip is not under the root, the walk runs to
        // the top of the hierarchy and every joint above it is collected.
        while(currentPart != null && currentPart.GetParent() != rootJoint)
        {
            currentPart = currentPart.GetParent();
            if (currentPart is ArticulationJoint)
            {
                joints.Add(currentPart as ArticulationJoint);
            }
        }

        // The root is added last and separately because the loop stops before reaching it.
        joints.Add(rootJoint);

        // The joints were gathered tip-first, so reversing gives root-to-tip order, e.g. [C, B, A]
        // becomes [A, B, C].
        joints.Reverse(); // make sure thats ordered root to tip

        return joints;
    }

    /// <summary>
    /// Returns the internal structures contained between the tip and root as an ordered list
    /// </summary>
    /// <returns>The ordered list of internal structures </returns>
    public List<Structure> GetAllInternalStructuresFromRootToTip()
    {
        List<Structure> internalStructures = new List<Structure>();
        if (rootJoint == null || TipPoint == null)
        {
            return internalStructures;
        }

        Part currentPart = TipPoint;
        // this tight test just exits if it hits null - it should never
        while (currentPart.GetParent() != null && currentPart.GetParent() != rootJoint)
        {
            currentPart = currentPart.GetParent();
            if (currentPart is Structure)
            {
                internalStructures.Add(currentPart as Structure);
            }
        }

        internalStructures.Reverse();

        return internalStructures;
    }

    /// <summary>
    /// Ensures the parts of the chain are in the expected order and reports appropriate error states.
    /// </summary>
    /// <returns>A flag indicating validity of the chain and the reason for any errors.</returns>
    public ErrorState ValidateChain()
    {
        if (tipPoint == null || rootJoint == null)
        {
            cachedErrorState = ErrorState.missingRefs;
            return ErrorState.missingRefs;

        }

        // The checks run in a fixed order and the first failure wins, so a chain with several
        // problems reports only the earliest one.
        List<Part> allChildrenOfRoot = PartDepot.Instance.GetAllChildPartsRecursive(rootJoint);
        if (!allChildrenOfRoot.Contains(TipPoint))
        {
            cachedErrorState = ErrorState.TipPointNotChidOfRoot;
            return ErrorState.TipPointNotChidOfRoot;
        }

        // The chain part itself must not sit under its own root, otherwise moving the joints would
        // move the target too.
        if(allChildrenOfRoot.Contains(this))
        {
            cachedErrorState = ErrorState.targetChildOfChain;
            return ErrorState.targetChildOfChain;
        }

        List<ArticulationJoint> joints = GetAllJointsFromRootToTip(); 
        foreach (IKChain otherChain in PartDepot.Instance.GetParts<IKChain>())
        {
            if(otherChain != this)
            {
                foreach (ArticulationJoint otherJoint in otherChain.GetAllJointsFromRootToTip())
                {
                    // Sharing even one joint with any other chain counts as an overlap, and the
                    // check runs in both directions because each chain validates itself.
                    if (joints.Contains(otherJoint))
                    {
                        cachedErrorState = ErrorState.overlapsWithAnotherChain;
                        return ErrorState.overlapsWithAnotherChain;
                    }
                } 
            }
        }

        bool jointsDoNotShareMotor = true;
        for (int i = 0; i < joints.Count; i++)
        {
            ArticulationJoint target = joints[i];
            for(int j=0; j< joints.Count; j++)
            {
                // Two joints driven by the same motor cannot be solved independently; the null
                // checks let motorless joints pass.
                if(j != i && joints[j].motorLink != null && target.motorLink != null && joints[j].motorLink.motor == target.motorLink.motor)
                {
                    jointsDoNotShareMotor = false;
                }
            }

            // A range over a full turn, e.g. offsetMin -200 and offsetMax 200 (span 400), is
            // rejected. This check returns immediately, so it takes priority over a motor-sharing
            // problem found earlier in the loop.
            if(Mathf.Abs(joints[i].offsetMax - joints[i].offsetMin) > 360)
            {
                cachedErrorState = ErrorState.rangeTooWide;
                return ErrorState.rangeTooWide;
            }
        }

        if(!jointsDoNotShareMotor)
        {
            cachedErrorState = ErrorState.jointsShareMotor;
            return ErrorState.jointsShareMotor;
        }

        cachedErrorState = ErrorState.None;
        return ErrorState.None;
    }

    public override Part CreateDuplicate()
    {
        return new IKChain();
    }

    public override void DeepCopyFieldsOntoPart(Part clone, bool rename)
    {
        base.DeepCopyFieldsOntoPart(clone, rename);
        (clone as IKChain).rootJoint = rootJoint;
        (clone as IKChain).tipPoint = tipPoint;
        (clone as IKChain).matchTargetRotation = matchTargetRotation;
    }
}
