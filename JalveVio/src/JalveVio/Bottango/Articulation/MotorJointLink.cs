/*
 * Links one articulation joint to one motor and keeps the joint's zero position in step with the
 * motor's home signal. Both positions are compared as fractions of their ranges: the joint's zero
 * within offsetMin..offsetMax, and the motor home within its min..max signal. When the two
 * fractions differ, the home movement follows the chosen conflict strategy. Reballance removes the
 * difference, either by reshaping the joint offsets (UseMotorHome, or any stepper) or by moving
 * the motor home signal. The link has to be registered with both ends before GetHomeMovement can
 * find it in the motor's list.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;

namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// the object that links a motor to an articulation joint, with specific information on how to command the motor based on the articulation joint bounds
    /// </summary>
    public class MotorJointLink
    {
        /// <summary>
        /// Chooses which side's home wins when the joint zero and the motor home disagree.
        /// </summary>
        public enum ConflictResolutionStrategy
        {
            UsePrimaryJointHome,
            UseMotorHome
        }

        [JsonProperty(ItemIsReference = true)]
        public ArticulationJoint articulationJoint;
        [JsonProperty(ItemIsReference = true)] 
        public Motor motor;
        
        public ConflictResolutionStrategy conflictResolutionStrategy;

        public MotorJointLink(ArticulationJoint articulationJoint, Motor motor)
        {
            this.articulationJoint = articulationJoint;
            this.motor = motor;
        }

        public void RegisterWithJointAndMotor()
        {
            // Adds the link to the motor's list first, then to the joint; the motor list ignores
            // duplicates.
            motor.AddJointLink(this);
            articulationJoint.AddMotorJointLink(this);
        }

        public void DeregisterWithJointAndMotor()
        {            
            motor.RemoveJointLink(this);
            // The joint's removal call takes no argument, while the motor removes this specific
            // link.
            articulationJoint.RemoveJointLink();
        }

        public MotorJointLink()
        {

        }

        public bool HasHomeConflict()
        {
            // Rounding to two decimals hides tiny float differences; for example, offsets -30..90
            // put zero at 0.25, and a motor at 1000..2000 with home 1500 gives 0.5, so these two
            // conflict.
            double posHome = Math.Round(Mathf.InverseLerp(articulationJoint.offsetMin, articulationJoint.offsetMax, 0), 2);
            double motorHome = Math.Round(Mathf.InverseLerp(motor.GetMinSignal(), motor.GetMaxSignal(), motor.GetHomeSignal()), 2);

            return posHome != motorHome;
        }

        public float GetHomeMovement()
        {
            // Only the motor's first link decides, so every other link on the same motor returns
            // that link's answer.
            if (motor.jointLinks[0] != this)
                return motor.jointLinks[0].GetHomeMovement();

            if (HasHomeConflict())
            {
                if (conflictResolutionStrategy == ConflictResolutionStrategy.UseMotorHome)
                    return Mathf.InverseLerp(motor.GetMinSignal(), motor.GetMaxSignal(), motor.GetHomeSignal());
                else
                    return Mathf.InverseLerp(articulationJoint.offsetMin, articulationJoint.offsetMax, 0);
            }
            else
            {
                // Without a conflict both fractions agree to two decimals, so the joint fraction
                // is returned.
                return Mathf.InverseLerp(articulationJoint.offsetMin, articulationJoint.offsetMax, 0);
            }
        }

        public void Reballance()
        {
            // This branch keeps the motor home fixed and reshapes the joint offsets so zero falls
            // at the same fraction as the home; steppers always take this path.
            if (conflictResolutionStrategy == ConflictResolutionStrategy.UseMotorHome || motor is Stepper)
            {
                //find the limits of motor movement to initially determine how far the posLimits are from home
                int totalMotorMovement = Mathf.Abs(motor.GetMaxSignal() - motor.GetMinSignal());
                // The distances from home to each end of the signal range become fractions of the
                // whole: 1000..2000 with home 1250 gives 0.75 positive and 0.25 negative.
                int positiveMotorMovement = Mathf.Abs(motor.GetMaxSignal() - motor.GetHomeSignal());
                int negativeMotorMovement = Mathf.Abs(motor.GetMinSignal() - motor.GetHomeSignal());

                //find the percent of total movement that i/n currently lie along
                float percentOfMovementInPositive = positiveMotorMovement / (float)totalMotorMovement;
                float percentOfMovementInNegative = negativeMotorMovement / (float)totalMotorMovement;

                //check the current posLimits to find cases where we just won't want to re-ballance at all
                float posLimitMax = Mathf.Abs(articulationJoint.offsetMax);
                float posLimitMin = Mathf.Abs(articulationJoint.offsetMin);

                // A home at the minimum signal sets the minimum offset to 0, and a home at the
                // maximum does the same for the maximum offset.
                if(percentOfMovementInNegative <= 0)
                {
                    articulationJoint.ModifyOffset(0, ArticulationJoint.OffsetType.Minimum);
                    return;
                }
                else if(percentOfMovementInPositive <= 0)
                {
                    articulationJoint.ModifyOffset(0, ArticulationJoint.OffsetType.Maximum);
                    return;
                }
                else if(posLimitMin <= 0 && posLimitMax <= 0)
                {
                    // When both offsets are zero there is nothing to scale against.
                    return;
                }
                else if(posLimitMin <= 0)
                {
                    // With a zero minimum offset, the full span is taken from the maximum side,
                    // and the remaining share goes to the minimum; for example, 90 / 0.75 × 0.25 =
                    // 30.
                    float negativeLength = posLimitMax / percentOfMovementInPositive;
                    float positiveLength = 1 - percentOfMovementInPositive;
                    articulationJoint.ModifyOffset(negativeLength * positiveLength, ArticulationJoint.OffsetType.Minimum);
                    return;
                }
                else if(posLimitMax <= 0)
                {
                    float positiveLength = posLimitMin / percentOfMovementInNegative;
                    float negativeLength = 1 - percentOfMovementInNegative;
                    articulationJoint.ModifyOffset(positiveLength * negativeLength, ArticulationJoint.OffsetType.Maximum);
                    return;
                }
                else
                {
                    //find the ideal absolute highest value to send the comand to this motor at this current position
                    //let's call it highAbsolutePos
                    float maxUnSigned = posLimitMin / percentOfMovementInNegative;

                    float maxPosNegPercent = 1 - percentOfMovementInNegative;

                    float maxUnSignedWithAddedMovement = maxUnSigned * maxPosNegPercent;

                    //now determine if we should keep the sign of the offset direction the same, or go the opposite direction
                    if(articulationJoint.offsetMax < 0)
                    {
                        maxUnSignedWithAddedMovement *= -1;
                    }

                    //do the same for the minPos
                    float minUnSigned = posLimitMax / percentOfMovementInPositive;

                    float minPosNegPercent = 1 - percentOfMovementInPositive;

                    float minUnsignedWithAddedMovmeent = minUnSigned * minPosNegPercent;
                    
                    if(articulationJoint.offsetMin < 0)
                    {
                        minUnsignedWithAddedMovmeent *= -1;
                    }

                    float positiveChangeDelta = Mathf.Abs(articulationJoint.offsetMin - minUnsignedWithAddedMovmeent);
                    float negativeChangeDetla = Mathf.Abs(articulationJoint.offsetMax - maxUnSignedWithAddedMovement);

                    // The smaller change wins; in the example, moving the minimum from -60 to -30
                    // (30) beats moving the maximum from 90 to 180 (90), which gives -30..90 with
                    // zero at 0.25.
                    if (positiveChangeDelta < negativeChangeDetla)
                    {
                        // The old offset is stored before modifying it, and the new value after,
                        // so the undo command holds both.
                        JointOffsetChangedCommandState command = new JointOffsetChangedCommandState(articulationJoint, articulationJoint.offsetMin, ArticulationJoint.OffsetType.Minimum);
                        
                        articulationJoint.ModifyOffset(minUnsignedWithAddedMovmeent, ArticulationJoint.OffsetType.Minimum);
                                        
                        command.newValue = articulationJoint.offsetMin;
                        StudioUndo.Instance.RegisterCommandState(command);
                    }
                    else
                    {
                        JointOffsetChangedCommandState command = new JointOffsetChangedCommandState(articulationJoint, articulationJoint.offsetMax, ArticulationJoint.OffsetType.Maximum);

                        articulationJoint.ModifyOffset(maxUnSignedWithAddedMovement, ArticulationJoint.OffsetType.Maximum);

                        command.newValue = articulationJoint.offsetMax;
                        StudioUndo.Instance.RegisterCommandState(command);
                    }
                }
            }
            else
            {
                MotorSignalsChangedCommandState commandState = new MotorSignalsChangedCommandState(motor);

                // Moves the home signal to where the joint zero sits; for example, offsets -30..90
                // (0.25) over 1000..2000 give a home of 1250.
                int newHome = Mathf.RoundToInt(Mathf.Lerp(motor.GetMinSignal(), motor.GetMaxSignal(), Mathf.InverseLerp(articulationJoint.offsetMin, articulationJoint.offsetMax, 0)));
                motor.SetHomeSignal(newHome);
                // Captured after SetHomeSignal, so the recorded state includes the new home.
                commandState.Capture();
                StudioUndo.Instance.RegisterCommandState(commandState);
            }
        }
    }
}
