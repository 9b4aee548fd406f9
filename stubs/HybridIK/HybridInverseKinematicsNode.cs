// Stand-in for HybridIK's HybridInverseKinematicsNode: a small cyclic-coordinate-descent solver.
// It turns (and, where enabled, slides) the chain's joints from rootNode to endNode so that endNode
// reaches targetTransform (and, in Orientation mode with constrainEndOrientation, takes its
// rotation), honouring each joint's DynamicJointLimitHinge and stretch limits.
using System.Collections.Generic;
using UnityEngine;

public class HybridInverseKinematicsNode : MonoBehaviour
{
    public enum IKMode
    {
        /// <summary>Reach the target's position, and its rotation when constrainEndOrientation is set.</summary>
        Orientation = 0,
        /// <summary>Reach the target's position only.</summary>
        PointAlign
    }

    public bool solveOnUpdate = true;
    public IKMode mode = IKMode.Orientation;
    public bool enableJointLimits = true;
    public float jointLimitStrength = 1f;
    public bool useStrictLimits;
    public Transform rootNode;
    public Transform endNode;
    public Transform targetTransform;
    public bool constrainEndOrientation;
    public bool constrainInGlobalSpace;

    public List<HybridIKJoint> nodes = new List<HybridIKJoint>();

    private const string ExcludeTag = "ExcludeFromIK";
    private const int MaxIterations = 64;
    private const float PositionTolerance = 1e-4f;
    private const float RotationTolerance = 0.05f;
    /// <summary>The squared reach of the chain: weighs the end's rotation against its distance when matching both.</summary>
    private float rotationWeight;

    private void Update()
    {
        if (solveOnUpdate)
        {
            UpdateSolver();
        }
    }

    /// <summary>Puts every node back to the pose taken by ProcessChain and forgets the chain.</summary>
    public void ResetAll()
    {
        foreach (HybridIKJoint node in nodes)
        {
            if (node.jointTransform != null)
            {
                node.jointTransform.localPosition = node.initialLocalPosition;
                node.jointTransform.localRotation = node.initialLocalRotation;
            }
        }
        nodes.Clear();
    }

    /// <summary>
    /// Builds the node list from rootNode down to endNode (parents first), leaving out transforms
    /// tagged ExcludeFromIK, and takes each node's current local pose as its initial pose.
    /// </summary>
    public void ProcessChain()
    {
        nodes.Clear();
        if (rootNode == null || endNode == null)
        {
            return;
        }
        List<Transform> chain = new List<Transform>();
        Transform current = endNode;
        while (current != null)
        {
            chain.Add(current);
            if (current == rootNode)
            {
                break;
            }
            current = current.parent;
        }
        if (current == null)
        {
            Debug.LogError("HybridIK: the root node is not an ancestor of the end node.");
            return;
        }
        chain.Reverse();
        foreach (Transform t in chain)
        {
            if (t.tag != null && t.tag.Contains(ExcludeTag))
            {
                continue;
            }
            nodes.Add(new HybridIKJoint
            {
                jointTransform = t,
                initialLocalPosition = t.localPosition,
                initialLocalRotation = t.localRotation
            });
        }
    }

    /// <summary>Solves the chain once towards the target.</summary>
    public void UpdateSolver()
    {
        if (nodes.Count == 0)
        {
            ProcessChain();
        }
        if (nodes.Count < 2 || targetTransform == null)
        {
            return;
        }
        Transform end = nodes[nodes.Count - 1].jointTransform;
        bool matchRotation = mode == IKMode.Orientation && constrainEndOrientation;
        float reach = 0f;
        for (int i = 1; i < nodes.Count; i++)
        {
            reach += Vector3.Distance(nodes[i].jointTransform.position, nodes[i - 1].jointTransform.position);
        }
        rotationWeight = reach * reach;

        for (int iteration = 0; iteration < MaxIterations; iteration++)
        {
            for (int i = nodes.Count - 2; i >= 0; i--)
            {
                HybridIKJoint node = nodes[i];
                if (node.jointTransform == null)
                {
                    continue;
                }
                if (node.enableStretch && node.stretchLimits != null)
                {
                    Stretch(node, end);
                }
                Turn(node, end, matchRotation);
            }
            if (Vector3.Distance(end.position, targetTransform.position) <= PositionTolerance &&
                (!matchRotation || Quaternion.Angle(end.rotation, targetTransform.rotation) <= RotationTolerance))
            {
                break;
            }
        }
    }

    /// <summary>Slides the joint towards the target within its stretch limits.</summary>
    private void Stretch(HybridIKJoint node, Transform end)
    {
        Transform t = node.jointTransform;
        Vector3 worldDelta = targetTransform.position - end.position;
        Vector3 localDelta = t.parent != null ? t.parent.InverseTransformVector(worldDelta) : worldDelta;
        Vector3 offset = t.localPosition - node.initialLocalPosition + localDelta;
        Vector3 min = Vector3.Min(node.stretchLimits.minStretchLimits, node.stretchLimits.maxStretchLimits);
        Vector3 max = Vector3.Max(node.stretchLimits.minStretchLimits, node.stretchLimits.maxStretchLimits);
        offset = new Vector3(Mathf.Clamp(offset.x, min.x, max.x), Mathf.Clamp(offset.y, min.y, max.y), Mathf.Clamp(offset.z, min.z, max.z));
        t.localPosition = node.initialLocalPosition + offset;
    }

    /// <summary>Turns the joint so the end node swings towards the target (and its rotation).</summary>
    private void Turn(HybridIKJoint node, Transform end, bool matchRotation)
    {
        Transform t = node.jointTransform;
        Vector3 toEnd = end.position - t.position;
        Vector3 toTarget = targetTransform.position - t.position;
        DynamicJointLimitHinge hinge = enableJointLimits ? t.GetComponent<DynamicJointLimitHinge>() : null;

        if (hinge == null)
        {
            if (matchRotation)
            {
                foreach (Vector3 axis in new[] { Vector3.right, Vector3.up, Vector3.forward })
                {
                    t.rotation = Quaternion.AngleAxis(MatchAngle(t, end, axis), axis) * t.rotation;
                }
                return;
            }
            Quaternion swing = toEnd.sqrMagnitude < 1e-12f || toTarget.sqrMagnitude < 1e-12f ? Quaternion.identity : Quaternion.FromToRotation(toEnd, toTarget);
            t.rotation = swing * t.rotation;
            return;
        }

        Vector3 localAxis = hinge.mainAxis.normalized;
        if (localAxis.sqrMagnitude < 0.5f)
        {
            t.localRotation = node.initialLocalRotation;
            return;
        }
        Vector3 worldAxis = (t.rotation * localAxis).normalized;
        float delta = matchRotation ? MatchAngle(t, end, worldAxis) : HybridIKMath.PlaneAngle(toEnd, toTarget, worldAxis);
        float current = HybridIKMath.TwistAngle(Quaternion.Inverse(node.initialLocalRotation) * t.localRotation, localAxis);
        float next = hinge.ClampAngle(current + delta);
        t.localRotation = node.initialLocalRotation * Quaternion.AngleAxis(next, localAxis);
    }

    /// <summary>
    /// The turn (degrees) of the joint about the world axis that best brings the end to the target's
    /// position and rotation together: it maximises toTarget . R toEnd + rotationWeight * sum of
    /// (target axis . R end axis), both of the form a cos + b sin of the turn.
    /// </summary>
    private float MatchAngle(Transform t, Transform end, Vector3 axis)
    {
        Vector3 toEnd = end.position - t.position;
        Vector3 toTarget = targetTransform.position - t.position;
        float cos = Vector3.Dot(toTarget, Vector3.ProjectOnPlane(toEnd, axis));
        float sin = Vector3.Dot(toTarget, Vector3.Cross(axis, toEnd));
        foreach (Vector3 basis in new[] { Vector3.right, Vector3.up, Vector3.forward })
        {
            Vector3 u = end.rotation * basis;
            Vector3 d = targetTransform.rotation * basis;
            cos += rotationWeight * Vector3.Dot(d, Vector3.ProjectOnPlane(u, axis));
            sin += rotationWeight * Vector3.Dot(d, Vector3.Cross(axis, u));
        }
        return Mathf.Atan2(sin, cos) * Mathf.Rad2Deg;
    }
}
