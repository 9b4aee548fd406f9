/*
 * Implements a PWM servo motor, with its minimum, maximum and home signals held as PWM pulse
 * values. The minimum and maximum setters keep min below max and re-clamp the home into the new
 * range. The servo then rebuilds either a pin-based or an I2C-based hardware configuration for the
 * serial controller. That configuration carries a delegate that turns the driver's normalized
 * movement into a PWM value when called. A servo is always synchronized, and going live marks it
 * synchronized.
 */
using BotTangoSerial;
using Newtonsoft.Json;
using JalveVio.Bottango.ArticulationView;
using UnityEngine;

namespace JalveVio.Bottango.Articulation
{
    public class Servo : Motor
    {
        /// <summary>
        /// Stored separately from the serialized configuration.
        /// </summary>
        protected int _homePWM;

        #region PublicVars

        [JsonIgnore]
        public int MinimumPWM 
        { 
            get { return (serializedMotorHardwareConfiguration as SerializedServoHardwareConfiguration).MinPwm; } 
            set 
            {
                if (value < 0)
                    value = 0;
                // The check against MaximumPWM runs before the 32768 cap, so min stays at least
                // one below max; for example, 2500 against a max of 2000 becomes 1999.
                if (value >= MaximumPWM)
                    value = MaximumPWM - 1;
                if (value > 32768)
                    value = 32768;


                (serializedMotorHardwareConfiguration as SerializedServoHardwareConfiguration).MinPwm = value;
                // Assigning the home to itself runs its setter again, so the home is clamped into
                // the new range.
                HomePWM = HomePWM;
                RefreshSerialHardwareConfiguration();
            } 
        }

        [JsonIgnore]
        public int MaximumPWM 
        {
            get { return (serializedMotorHardwareConfiguration as SerializedServoHardwareConfiguration).MaxPwm; }
            set
            {
                if (value < 0)
                    value = 0;
                // Mirrors the minimum setter: max is kept at least one above min, for example 900
                // against a min of 1000 becomes 1001.
                if (value <= MinimumPWM)
                    value = MinimumPWM + 1;
                if (value > 32768)
                    value = 32768;

                (serializedMotorHardwareConfiguration as SerializedServoHardwareConfiguration).MaxPwm = value;
                HomePWM = HomePWM;
                RefreshSerialHardwareConfiguration();
            }
        }

        public int HomePWM {
            get
            {
                return _homePWM;
            }
            set
            {
                // Before initialization the value is stored unclamped, which lets InitAsNew set
                // the home before the range checks take effect.
                if(!initialized)
                {
                    _homePWM = value;
                    return;
                }
                if (value < MinimumPWM)
                    value = MinimumPWM;
                if (value > MaximumPWM)
                    value = MaximumPWM;
                if (value > 32768)
                    value = 32768;


                _homePWM = value;
            }
        }
        #endregion PublicVars

        #region Part

        public override void InitAsNew(Vector3 startingHomeLocalPos, Quaternion startingHomeLocalRot)
        {
            // New servos default to a pin-based configuration; the fields are filled before the
            // base call because Motor.InitAsNew reads them to build the driver, here at home (1500
            // - 1000) / 1000 = 0.5.
            serializedMotorHardwareConfiguration = new SerializedPinServoHardwareConfiguration();
            serializedMotorHardwareConfiguration.MaxSpeed = 3000;
            (serializedMotorHardwareConfiguration as SerializedPinServoHardwareConfiguration).MinPwm = 1000;
            (serializedMotorHardwareConfiguration as SerializedPinServoHardwareConfiguration).MaxPwm = 2000;
            (serializedMotorHardwareConfiguration as SerializedPinServoHardwareConfiguration).Pin = 0;
            HomePWM = 1500;
            HornRange = 180;
            hornClockwise = false;
            base.InitAsNew(startingHomeLocalPos, startingHomeLocalRot);
        }

        public override void AttachView(GameObject instantiatedView, PartSpawnArguments arguments)
        {
            // The view is assigned before the base call, which configures it.
            partView = instantiatedView.AddComponent<ServoView>();
            if (Name == string.Empty)
                Name = "Servo Motor";
            base.AttachView(instantiatedView, arguments);
        }

        #endregion Part

        #region EffectorPart
        public override float GetSignalSizeDelta()
        {
            // With the default 1000..2000 range this is 1000, which becomes the divisor in the
            // motor's movement-rate calculation.
            return MaximumPWM - MinimumPWM;
        }

        public override void CreateSerialEffector()
        {
            if (serialEffector != null)
            {
                // Any existing effector is destroyed first, so the controller holds at most one
                // effector for this servo.
                DestroyCurrentSerialEffector();
            }

            serialEffector = serialController.AddServo(GenerateSerialHardwareConfiguration() as ServoHardwareConfiguration);
            serialEffector.Start();
        }
        #endregion EffectorPart

        public override Part CreateDuplicate()
        {
            return new Servo();
        }

        public override void DeepCopyFieldsOntoPart(Part clone, bool rename)
        {
            base.DeepCopyFieldsOntoPart(clone, rename);

            (clone as Servo).HomePWM = this.HomePWM;
        }
        public override string GetEffectorStatusDescription()
        {
            EffectorStatus status = GetEffectorStatus();
            switch(status)
            {
                case EffectorStatus.EffectorNotLive:
                    return "This servo is not live.";
                case EffectorStatus.DriverNotLive:
                    return "This servo's driver \"" + serialController.Name + "\" is not live.";
                case EffectorStatus.LiveAndSynced:
                    return "This servo is live.";
                default:
                    return base.GetEffectorStatusDescription();
            }
        }

        public override void SetLive(bool live)
        {
            base.SetLive(live);
            // Runs after the base call cleared synchronization, so a live servo is synchronized
            // and a non-live one is not.
            synchronized = this.live;
        }

        public override string GetSignalDescription()
        {
            return "PWM";
        }

        public override ISerialHardwareConfiguration GenerateSerialHardwareConfiguration(IAnimatableDriverTarget overrideStartingTarget = null)
        {
            // The delegate runs when the configuration needs a command value, not when it is
            // built; a movement of 0.25 over 1000..2000 gives 1250. An override target, when
            // given, is used in place of the driver's current target.
            System.Func<int> commandMovementDelegate = delegate () { return overrideStartingTarget == null ? 
                    Mathf.RoundToInt(Mathf.Lerp(MinimumPWM, MaximumPWM, (GetAnimatableDriver().GetCurrentTarget() as MovementDriverTarget).targetMovement)) : 
                    Mathf.RoundToInt(Mathf.Lerp(MinimumPWM, MaximumPWM, (overrideStartingTarget as MovementDriverTarget).targetMovement));
            };

            if (serializedMotorHardwareConfiguration is SerializedPinServoHardwareConfiguration)
            {
                return new PinServoHardwareConfiguration(
                    (serializedMotorHardwareConfiguration as SerializedPinServoHardwareConfiguration).Pin, MinimumPWM,
                    MaximumPWM, 
                    MaxSpeed,
                    commandMovementDelegate);
            }
            else if (serializedMotorHardwareConfiguration is SerializedI2CServoHardwareConfiguration)
            {
                int tempI2CPin = (serializedMotorHardwareConfiguration as SerializedI2CServoHardwareConfiguration).Pin;
                return new I2CServoHardwareConfiguration(
                    (serializedMotorHardwareConfiguration as SerializedI2CServoHardwareConfiguration).I2CAddress, tempI2CPin, MinimumPWM,
                    MaximumPWM, 
                    MaxSpeed,
                    commandMovementDelegate);
            }
            // Configuration types other than pin or I2C servo produce null.
            return null;
        }

        protected override bool AlwaysSynchronized()
        {
            return true;
        }

        public override int GetMinSignal()
        {
            return MinimumPWM;
        }

        public override void SetMinSignal(int signal)
        {
            MinimumPWM = signal;
        }

        public override int GetMaxSignal()
        {
            return MaximumPWM;
        }

        public override void SetMaxSignal(int signal)
        {
            MaximumPWM = signal;
        }

        public override int GetHomeSignal()
        {
            return HomePWM;
        }

        public override void SetHomeSignal(int signal)
        {
            HomePWM = signal;
        }
    }
}
