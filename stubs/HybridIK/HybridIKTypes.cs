// Stand-in for HybridIK's joint data (HybridIKJoint, HybridIKNodeStretchLimits) and its hinge limit
// component (DynamicJointLimitHinge).
using UnityEngine;

/// <summary>One node of a solver chain: the joint's transform and how far it may slide.</summary>
public class HybridIKJoint
{
    public Transform jointTransform;
    public bool enableStretch;
    public HybridIKNodeStretchLimits stretchLimits = new HybridIKNodeStretchLimits();
    /// <summary>The local pose taken when the chain was processed; limits are measured from it.</summary>
    public Vector3 initialLocalPosition;
    public Quaternion initialLocalRotation = Quaternion.identity;
}

/// <summary>Per-axis slide range of a stretching joint, added to its initial local position.</summary>
public class HybridIKNodeStretchLimits
{
    public Vector3 minStretchLimits;
    public Vector3 maxStretchLimits;
}

/// <summary>
/// Lets the joint on its GameObject turn only about mainAxis (in its local frame), by an angle from
/// its initial local rotation that stays within limitAngle degrees of hingeAngleOffset (both
/// wrap-around; limitAngle 180 or more is free). The angle's sign is Quaternion.AngleAxis's.
/// </summary>
public class DynamicJointLimitHinge : MonoBehaviour
{
    public Vector3 mainAxis = Vector3.right;
    public float limitAngle = 180f;
    public float hingeAngleOffset;

    public float ClampAngle(float angle)
    {
        if (limitAngle >= 180f)
        {
            return HybridIKMath.Wrap180(angle);
        }
        float fromMiddle = HybridIKMath.Wrap180(angle - hingeAngleOffset);
        fromMiddle = Mathf.Clamp(fromMiddle, -limitAngle, limitAngle);
        return HybridIKMath.Wrap180(hingeAngleOffset + fromMiddle);
    }
}

internal static class HybridIKMath
{
    /// <summary>The angle brought into (-180, 180].</summary>
    public static float Wrap180(float angle)
    {
        angle %= 360f;
        if (angle > 180f)
        {
            angle -= 360f;
        }
        else if (angle <= -180f)
        {
            angle += 360f;
        }
        return angle;
    }

    /// <summary>The signed angle (degrees) of q's twist about the unit axis.</summary>
    public static float TwistAngle(Quaternion q, Vector3 axis)
    {
        float along = q.x * axis.x + q.y * axis.y + q.z * axis.z;
        return Wrap180(2f * Mathf.Atan2(along, q.w) * Mathf.Rad2Deg);
    }

    /// <summary>The signed angle (degrees) about the unit axis from one vector to another, both seen
    /// in the plane across the axis; 0 when either lies along the axis.</summary>
    public static float PlaneAngle(Vector3 from, Vector3 to, Vector3 axis)
    {
        Vector3 a = Vector3.ProjectOnPlane(from, axis);
        Vector3 b = Vector3.ProjectOnPlane(to, axis);
        if (a.sqrMagnitude < 1e-12f || b.sqrMagnitude < 1e-12f)
        {
            return 0f;
        }
        return Mathf.Atan2(Vector3.Dot(axis, Vector3.Cross(a, b)), Vector3.Dot(a, b)) * Mathf.Rad2Deg;
    }
}
