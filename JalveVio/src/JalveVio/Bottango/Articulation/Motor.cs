/*
 * Provides the shared behaviour of a hardware motor part: it holds a serialized hardware
 * configuration and a list of joint links, turns the home signal into a normalized 0–1 movement,
 * and tracks whether the motor is synchronized with its driver. Subclasses supply the signal
 * range, the home signal and whether they are always synchronized through the abstract members.
 * The base class uses these to build the movement driver at initialization, compute the home
 * movement and the maximum movement rate, and resolve sync state. Setters that change hardware
 * values push the configuration out through RefreshSerialHardwareConfiguration.
 */
using BotTangoSerial;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango.ArticulationView;
using UnityEngine;

namespace JalveVio.Bottango.Articulation
{
    public abstract class Motor : EffectorPart
    {
        public SerializedMotorHardwareConfiguration serializedMotorHardwareConfiguration;

        /// <summary>
        /// Order matters: the first link decides the home movement, and links added with an index
        /// past the end are appended.
        /// </summary>
        public List<MotorJointLink> jointLinks = new List<MotorJointLink>();

        [JsonIgnore]
        public bool synchronized;

        private float jogSpeedMultiplier = 0.5f;

        public float hornRange;
        public float hornOffset;
        public bool hornClockwise;

        public abstract string GetSignalDescription();

        protected abstract bool AlwaysSynchronized();

        public abstract int GetMinSignal();
        public abstract int GetMaxSignal();
        public abstract void SetMinSignal(int signal);
        public abstract void SetMaxSignal(int signal);
        public abstract int GetHomeSignal();
        public abstract void SetHomeSignal(int signal);

        /// <summary>
        /// The max speed in change of signal per second
        /// </summary>
        [JsonIgnore]
        public int MaxSpeed
        {
            get { return serializedMotorHardwareConfiguration.MaxSpeed; }
            set 
            {
                // Clamps to 1..10000 before storing; the lower bound of 1 keeps the divisor in
                // GetMaxNormalizedMovementPerSecond above zero.
                if (value < 1)
                    value = 1;
                if (value > 10000)
                    value = 10000;
                serializedMotorHardwareConfiguration.MaxSpeed = value;
                // The changed speed is sent on immediately, so this setter needs the configuration
                // to be assigned already.
                RefreshSerialHardwareConfiguration();
            }
        }

        [JsonIgnore]
        public List<int> pins => serializedMotorHardwareConfiguration.GetPins();

        public float JogSpeedMultiplier 
        {
            get { return jogSpeedMultiplier; }
            set
            {
                // Keeps the multiplier within 0.01..1, so jogging is never stopped outright and
                // never exceeds full speed.
                value = Mathf.Clamp(value, 0.01f, 1f);
                jogSpeedMultiplier = value;
            }
        }
        public float HornRange
        {
            get { return hornRange; }
            set
            {
                // Negative ranges are stored as 0; positive values are kept as given.
                if (value < 0)
                    value = 0;
                hornRange = value;
            }
        }

        #region Part

        public override void InitAsNew(Vector3 startingHomeLocalPos, Quaternion startingHomeLocalRot)
        {
            // The base call runs first so the part is registered and marked initialized before the
            // driver reads the home movement.
            base.InitAsNew(startingHomeLocalPos, startingHomeLocalRot);
            Color = new Color(1f, 0.32941177f, 0f);
            Size = Vector3.one;
            jogSpeedMultiplier = 0.5f;
            // The driver starts at the normalized home; for example, a signal range of 1000..2000
            // with home 1500 gives 0.5.
            animatableDriver = new DirectMotorDriver(this, GetHomeMovement());
            SetSynchronized(AlwaysSynchronized());
        }

        public override void InitAsRestored()
        {
            base.InitAsRestored();
            // A restored part keeps any driver it already has and only gets a fresh one at home
            // when none is present.
            if(animatableDriver is null)
                animatableDriver = new DirectMotorDriver(this, GetHomeMovement());
            SetSynchronized(AlwaysSynchronized());
        }

        public override void SetLive(bool live)
        {
            base.SetLive(live);
            // Reads the field set by the base call, so leaving the live state always drops
            // synchronization.
            if (!this.live)
                synchronized = false;
        }

        #endregion
        public override CouldGoLiveResult GetCouldGoLiveResult()
        {
            // A motor that lists the same pin twice, for example pins [3, 3] (1 distinct value
            // against a count of 2), reports a self collision before the base checks run.
            int distinctPinCount = pins.Distinct().Count();
            if (distinctPinCount != pins.Count)
                return new CouldGoLiveResult(CouldGoLiveResult.Result.SelfCollision);
            return base.GetCouldGoLiveResult();
        }

        #region EffectorPart

        public virtual float GetSignalSizeDelta()
        {
            // Subclasses return the width of their signal range; the base class returns 0.
            return 0;
        }

        public override float? GetMaxNormalizedMovementPerSecond()
        {
            // Movement per second is MaxSpeed divided by the signal span; for example, a span of
            // 1000 at MaxSpeed 3000 gives 1 / (1000 / 3000) = 3.
            return 1.0f / (GetSignalSizeDelta() / serializedMotorHardwareConfiguration.MaxSpeed);
        }

        #endregion EffectorPart

        public override void DeepCopyFieldsOntoPart(Part clone, bool rename)
        {
            base.DeepCopyFieldsOntoPart(clone, rename);

            // The configuration is cloned and its fields deep-copied, so the clone never shares
            // this motor's configuration object.
            SerializedMotorHardwareConfiguration serializedConfigClone = serializedMotorHardwareConfiguration.CreateClone();
            serializedMotorHardwareConfiguration.DeepCopyOntoClone(serializedConfigClone);

            (clone as Motor).serializedMotorHardwareConfiguration = serializedConfigClone;
            (clone as Motor).jogSpeedMultiplier = this.jogSpeedMultiplier;
            (clone as Motor).hornRange = this.hornRange;
            (clone as Motor).hornOffset = this.hornOffset;
            (clone as Motor).hornClockwise = this.hornClockwise;

            // Joint links are not copied; the clone is registered as an effector under this
            // motor's serial controller.
            SerialCommsManager.Instance.controllerMetaData[serialController].AddEffector(clone as Motor);
        }

        #region Joint Link

        public virtual void RemoveJointLink(MotorJointLink jointLink)
        {
            if(jointLinks.Contains(jointLink))
            {
                jointLinks.Remove(jointLink);
            }
        }

        public virtual void AddJointLink(MotorJointLink jointLink)
        {
            // Passing Count as the index always takes the append path in the overload below.
            AddJointLink(jointLink, jointLinks.Count);
        }

        public virtual void AddJointLink(MotorJointLink jointLink, int index)
        {
            // A link already in the list is ignored, so registering it twice does not duplicate
            // it.
            if (!jointLinks.Contains(jointLink))
            {
                if (index > jointLinks.Count - 1)
                {
                    jointLinks.Add(jointLink);
                }
                else
                {
                    jointLinks.Insert(index, jointLink);
                }
            } 
        }

        #endregion

        public override EffectorStatus GetEffectorStatus()
        {
            //first check if everything is in order for LiveAndSynced
            EffectorStatus status = base.GetEffectorStatus();
            // A motor that passes every base check but is not synchronized is reported as desynced
            // instead.
            if (status == EffectorStatus.LiveAndSynced && !synchronized)
                return EffectorStatus.LiveAndDesynced;
            return status;
        }

        public override bool CanBeParent()
        {
            return false;
        }

        public override BotAnimationTrack CreateNewTrack(BotAnimationClip parentClip)
        {
            return new MovementAnimationTrack(this, parentClip, false);
        }

        public override bool CollidesWithEffector(IHardwareEffector otherEffector)
        {
            //most basic collision check
            if (base.CollidesWithEffector(otherEffector))
                return true;
            // The base check runs before the self test, so this line only stops a motor from
            // colliding with itself on pins.
            if (otherEffector == this)
                return false;
            if (!(otherEffector is Motor))
                return false;
            //Motor specific
            if (CollidesWithI2CAddress((otherEffector as Motor).serializedMotorHardwareConfiguration.GetI2CAddress()) &&
                CollidesWithPins((otherEffector as Motor).pins))
                return true;

            return false;
        }

        protected bool CollidesWithI2CAddress(int? I2CAddress)
        {
            return serializedMotorHardwareConfiguration.GetI2CAddress() == I2CAddress;
        }

        protected bool CollidesWithPins(List<int> targetPins)
        {
            foreach (var pin in targetPins)
            {
                if (pins.Contains(pin))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// change the sync state, called when entering and exiting calibration state
        /// </summary>
        /// <param name="synchronized"></param>
        public virtual void SetSynchronized(bool synchronized)
        {
            // On a false-to-true change the current configuration is re-sent; this happens even
            // for always-synchronized types before the override below.
            if (!this.synchronized & synchronized)//we're transitioning from not synced to synced, go ahaid and send our min/max to the driver, jsut to make sure it's up to date
                RefreshSerialHardwareConfiguration();

            // Always-synchronized types ignore the argument and stay synchronized.
            if (AlwaysSynchronized())
            {
                this.synchronized = true;
                return;
            }

            this.synchronized = synchronized;
        }

        public void ManualSync(int syncValue)
        {
            // Does nothing when no serial effector has been created yet.
            if(serialEffector != null)
                serialEffector.ManualResync(syncValue);
        }

        /// <summary>
        /// return the home value in logical value
        /// </summary>
        /// <returns></returns>
        public float GetHomeMovement()
        {
            // When joint links exist, the first link decides the home movement.
            if(jointLinks.Count > 0)
                return jointLinks[0].GetHomeMovement();
            // Unity's InverseLerp clamps to 0..1 and returns 0 when min equals max.
            return Mathf.InverseLerp(GetMinSignal(), GetMaxSignal(), GetHomeSignal());
        }
    }
}
