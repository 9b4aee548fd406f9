/*
 * Mirrors an articulation joint onto a HybridIKJoint, so an IK solve can move it inside the
 * joint's offset range and the result can be read back as a movement value. Configure must run
 * first because it stores the joint and node and adds a DynamicJointLimitHinge to this GameObject;
 * axes other than RotX, RotY and RotZ are marked as position joints that use stretch limits
 * instead. SetLimitsToOffsetRange opens the limits to the full offsetMin..offsetMax range, and
 * RestrictLimitsToMovement pins them to a single movement value. GetTargetMovementForJoint turns
 * the transform's current local rotation or position back into a 0..1 movement.
 */
using JalveVio.Bottango.ArticulationView;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using JalveVio.Bottango;

public class IKJointEquivilent : MonoBehaviour
{
    private ArticulationJoint joint = null;
    public bool sync = false;

    DynamicJointLimitHinge hingeLimit;
    HybridIKJoint jointNode;

    /// <summary>
    /// True for any axis other than RotX, RotY or RotZ. Every method below uses it to choose
    /// stretch limits over hinge limits.
    /// </summary>
    private bool isPositionJoint = false;

    public void Configure(ArticulationJoint joint, HybridIKJoint jointNode)
    {
        this.joint = joint;
        this.jointNode = jointNode;
        this.sync = true;
        hingeLimit = gameObject.AddComponent<DynamicJointLimitHinge>();
        if (joint.axis == ArticulationJoint.AxisType.RotX)
            hingeLimit.mainAxis = new Vector3(1.0f, 0.0f, 0.0f);
        else if (joint.axis == ArticulationJoint.AxisType.RotY)
            hingeLimit.mainAxis = new Vector3(0.0f, 1.0f, 0.0f);
        else if (joint.axis == ArticulationJoint.AxisType.RotZ)
            hingeLimit.mainAxis = new Vector3(0.0f, 0.0f, 1.0f);
        else
        {
            // Position joints are constrained through stretch on the IK node rather than through
            // the hinge.
            isPositionJoint = true;
            //we don't support static LimitAxis for IK position joints
            jointNode.enableStretch = true;
        }

        // Starts the hinge fully closed. SetLimitsToOffsetRange widens it for rotation joints, and
        // for position joints it stays at 0.
        hingeLimit.limitAngle = 0;

        SetLimitsToOffsetRange();
    }

    /// <summary>
    /// Converts the offset range into a hinge half-angle around a centre angle, or into stretch
    /// bounds along one axis.
    /// </summary>
    public void SetLimitsToOffsetRange()
    {
        if (!isPositionJoint)
        {
            float angleDiff;

            angleDiff = Mathf.Abs(joint.offsetMax - joint.offsetMin);
            float middleAngle = 0;
            // A range symmetric about zero keeps middleAngle at 0. For example, min -30 and max 90
            // give angleDiff 120, middleAngle -30 + 60 = 30 and limitAngle 60; reversed, min 90
            // and max -30 give (-30 - 60) * -1 = 90.
            if (!Mathf.Approximately((joint.offsetMax + joint.offsetMin), 0))
            {
                if (joint.offsetMax > joint.offsetMin)
                {
                    middleAngle = (joint.offsetMin + (angleDiff / 2.0f));
                }
                else
                {
                    middleAngle = ((joint.offsetMax - (angleDiff / 2.0f))) * -1;
                }
            }
            // A half-turn span is shifted by 180: min -90 and max 90 sum to 0, so middleAngle 0
            // becomes 180, with limitAngle 90.
            if (Mathf.Approximately(angleDiff, 180))
            {
                middleAngle += 180;
            }
            // Keeps the centre in 0..360, so min -120 and max -60 give middleAngle -90, which is
            // stored as 270.
            if (middleAngle < 0)
            {
                middleAngle = 360.0f + middleAngle;
            }

            // A full-turn or wider span is capped just below 360, which gives limitAngle 179.95.
            if (angleDiff >= 360)
            {
                angleDiff = 359.9f;
            }

            hingeLimit.limitAngle = angleDiff / 2.0f;
            hingeLimit.hingeAngleOffset = middleAngle;
        }
        else
        {
            HybridIKNodeStretchLimits stretchLimits = new HybridIKNodeStretchLimits();
            // Orders the bounds so the minimum is never above the maximum, whatever the joint's
            // direction. Only the component for the joint's axis is non-zero.
            float bigger = joint.offsetMax > joint.offsetMin ? joint.offsetMax : joint.offsetMin;
            float smaller = joint.offsetMax > joint.offsetMin ? joint.offsetMin : joint.offsetMax;
            if (joint.axis == ArticulationJoint.AxisType.PosX)
            {
                stretchLimits.minStretchLimits = new Vector3(smaller, 0.0f, 0.0f);
                stretchLimits.maxStretchLimits = new Vector3(bigger, 0.0f, 0.0f);
            }
            else if (joint.axis == ArticulationJoint.AxisType.PosY)
            {
                stretchLimits.minStretchLimits = new Vector3(0.0f, smaller, 0.0f);
                stretchLimits.maxStretchLimits = new Vector3(0.0f, bigger, 0.0f);
            }
            else if (joint.axis == ArticulationJoint.AxisType.PosZ)
            {
                stretchLimits.minStretchLimits = new Vector3(0.0f, 0.0f, smaller);
                stretchLimits.maxStretchLimits = new Vector3(0.0f, 0.0f, bigger);
            }
            jointNode.stretchLimits = stretchLimits;
        }
    }

    public void Update()
    {
    }

    /// <summary>
    /// Reads back where the IK solve left this transform and expresses it as a 0..1 movement along
    /// the joint's range. Both branches overwrite the value first read from the driver's target.
    /// </summary>
    public float GetTargetMovementForJoint()
    {
        PartView partView = joint.partView;

        float targetMovement = (joint.GetAnimatableDriver().GetCurrentTarget() as MovementDriverTarget).targetMovement;
        if (!isPositionJoint)
        {
            // lowRot is always the pose at the smaller offset: movement 0 when offsetMin <
            // offsetMax, otherwise movement 1. highRot is the other end.
            Quaternion lowRot = (partView as ArticulationJointView).GetExpectedLocalRotationForMovement((joint.offsetMin < joint.offsetMax) ? 0.0f : 1.0f);
            Quaternion highRot = (partView as ArticulationJointView).GetExpectedLocalRotationForMovement((joint.offsetMin < joint.offsetMax) ? 1.0f : 0.0f);
            Quaternion currentRotation = transform.localRotation;

            Vector3 axis = Vector3.zero;
            switch (joint.axis)
            {
                case ArticulationJoint.AxisType.RotX:
                    axis = new Vector3(1.0f, 0.0f, 0.0f);
                    break;
                case ArticulationJoint.AxisType.RotY:
                    axis = new Vector3(0.0f, 1.0f, 0.0f);
                    break;
                case ArticulationJoint.AxisType.RotZ:
                    axis  = new Vector3(1.0f, 0.0f, 1.0f);
                    break;
                default:
                    break;

            }

            // totalAngle is the unsigned span between the two ends, and currentAngle is the signed
            // angle from the low end to the current rotation.
            float totalAngle = Mathf.Abs(GetSignedAngle(highRot, lowRot, axis));
            float currentAngle = GetSignedAngle(currentRotation, lowRot, axis);

            // Folds angles past half a turn: 270 becomes -90 and -270 also becomes -90. When the
            // span is exactly 180, an in-range angle is replaced by 360 minus itself.
            if (currentAngle > 180)
            {
                currentAngle = (360 - currentAngle) * -1;
            }
            else if (currentAngle < -180)
            {
                currentAngle = (currentAngle + 360) * -1;
            }
            else if (Mathf.Approximately(totalAngle, 180))
            {
                currentAngle = 360 - currentAngle;
            }

            // Only the magnitude counts. For example, totalAngle 120 and currentAngle 30 give
            // 0.25, or 0.75 when offsetMin > offsetMax.
            if (currentAngle <= 0)
            {
                currentAngle *= -1;
            }

            targetMovement = (currentAngle) / totalAngle;
            if (joint.offsetMin > joint.offsetMax)
            {
                targetMovement = 1.0f - targetMovement;
            }
        }
        else
        {
            float targetPos = 0;
            float currentPos = 0;
            switch (joint.axis)
            {
                case ArticulationJoint.AxisType.PosX:
                    targetPos = joint.HomeLocalPosition.x;
                    currentPos = transform.localPosition.x;
                    break;
                case ArticulationJoint.AxisType.PosY:
                    targetPos = joint.HomeLocalPosition.y;
                    currentPos = transform.localPosition.y;
                    break;
                case ArticulationJoint.AxisType.PosZ:
                    targetPos = joint.HomeLocalPosition.z;
                    currentPos = transform.localPosition.z;
                    break;
                default:
                    break;
            }

            // Mathf.InverseLerp clamps to 0..1 and accepts a minimum above the maximum. With min 0
            // and max 10, an offset of 2.5 from the home position gives 0.25.
            float targetOffset = currentPos - targetPos;
            targetMovement = Mathf.InverseLerp(joint.offsetMin, joint.offsetMax, targetOffset);
        }

        return targetMovement;
    }

    /// <summary>
    /// Returns the angle of the rotation that takes A to B, negated when that rotation's axis lies
    /// more than 90 degrees from the given axis.
    /// </summary>
    private float GetSignedAngle(Quaternion A, Quaternion B, Vector3 axis)
    {
        float angle = 0;
        Vector3 check = Vector3.zero;
        Quaternion axTo = B * Quaternion.Inverse(A);
        axTo.ToAngleAxis(out angle, out check);
        if(Vector3.Angle(axis, check) > 90)
        {
            angle = -angle;
        }
        return angle;
    }


    /// <summary>
    /// Locks the joint at one movement value. Mathf.Lerp clamps movement to 0..1, so min -30, max
    /// 90 and movement 0.5 give 30; a negative result such as -30 is stored as 330, and limitAngle
    /// 0 allows no swing. Position joints get equal minimum and maximum stretch.
    /// SetLimitsToOffsetRange reopens the full range.
    /// </summary>
    public void RestrictLimitsToMovement(float movement)
    {
        float targetOffset = Mathf.Lerp(joint.offsetMin, joint.offsetMax, movement);
        if (!isPositionJoint)
        {
            if (targetOffset < 0)
            {
                targetOffset = 360.0f + targetOffset;
            }
            hingeLimit.hingeAngleOffset = targetOffset;
            hingeLimit.limitAngle = 0;
        }
        else
        {
            HybridIKNodeStretchLimits stretchLimits = new HybridIKNodeStretchLimits();
            if (joint.axis == ArticulationJoint.AxisType.PosX)
            {
                stretchLimits.minStretchLimits = new Vector3(targetOffset, 0.0f, 0.0f);
                stretchLimits.maxStretchLimits = new Vector3(targetOffset, 0.0f, 0.0f);
            }
            else if (joint.axis == ArticulationJoint.AxisType.PosY)
            {
                stretchLimits.minStretchLimits = new Vector3(0.0f, targetOffset, 0.0f);
                stretchLimits.maxStretchLimits = new Vector3(0.0f, targetOffset, 0.0f);
            }
            else if (joint.axis == ArticulationJoint.AxisType.PosZ)
            {
                stretchLimits.minStretchLimits = new Vector3(0.0f, 0.0f, targetOffset);
                stretchLimits.maxStretchLimits = new Vector3(0.0f, 0.0f, targetOffset);
            }
            jointNode.stretchLimits = stretchLimits;
        }
    }
}
