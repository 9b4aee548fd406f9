/*
 * An audio track that can be serialized to JSON. Fields marked JsonIgnore (clip, source, driver,
 * length, error and serial state) exist only at runtime. A new track is built with its clip; a
 * track read from a save file is built empty, and InitAsRestored then adds the driver and hardware
 * state before the clip arrives through RecieveUnityAudioBehaviours. With playOnHardware set, it
 * registers with a serial controller's metadata and, once live, owns an event-caster serial
 * effector on that controller. Going live is blocked when another effector on the same controller
 * has the same identifier.
 */
using System;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using BotTangoSerial;
using Newtonsoft.Json;

public class BotAudioEffector : IHardwareEffector, IAnimatable
{
    [JsonIgnore]   public AudioSource audioSource;
    [JsonIgnore] public BotAudioAnimatableDriver audioAnimatableDriver;


    public bool playOnHardware;
    /// <summary>
    /// True only while a serial effector is meant to exist on the controller.
    /// </summary>
    [JsonIgnore] public bool live { get; protected set; }
    /// <summary>
    /// Restored effectors try to go live right away when this is set.
    /// </summary>
    public bool liveOnLaunch;

    public MediaPath mediaPath;
    /// <summary>
    /// Serial identifier; effectors on one controller clash when theirs are equal.
    /// </summary>
    public string userSetIdentifier = "myAudio";

    #region Don't Serialize
    [JsonIgnore] public AudioClip audioClip;
    [JsonIgnore] public float length;
    [JsonIgnore] public bool hasError;
    [JsonIgnore] public string errorString = string.Empty;


    [JsonIgnore] public BotTangoSerial.SerialController serialController;
    [JsonIgnore] protected BotTangoSerial.ISerialEffector serialEffector;
    #endregion
    /// <summary>
    /// The driver must exist first, because loading the source calls SetStop on it.
    /// </summary>
    public BotAudioEffector(AudioClip clip, AudioSource audioSource, MediaPath path) 
    {
        audioAnimatableDriver = new BotAudioAnimatableDriver(this);

        RecieveUnityAudioBehaviours(clip, audioSource, path);
        
    }

    public BotAudioEffector() 
    {

    }

    /// <summary>
    /// Finishes setting up an effector read from JSON: it creates the driver, which is not
    /// serialized, and rejoins the hardware controller. The effector starts as not live and goes
    /// live only if liveOnLaunch is set and no identifier clash exists.
    /// </summary>
    public void InitAsRestored()
    {
        serialEffector = null;

        if (audioAnimatableDriver == null) 
        {
            audioAnimatableDriver = new BotAudioAnimatableDriver(this);
        }

        if (playOnHardware)
        {
            serialController = SerialCommsManager.Instance.GetControllerForHardwareEffector(this);
            RegisterWithSerialController(serialController);
            live = false;
            if (CouldGoLive() && liveOnLaunch)
            {
                SetLive(true);
            }
        }
    }


    /// <summary>
    /// Attaches a newly loaded clip and source, clears any error and reports whether the clip
    /// length differs from the stored one; for example, a 12.5 s clip replacing a 10 s one returns
    /// true.
    /// </summary>
    public bool RecieveUnityAudioBehaviours(AudioClip audioClip, AudioSource audioSource, MediaPath mediaPath)
    {
        this.audioClip = audioClip;
        RecieveNewAudioSource(audioSource);
        this.mediaPath = mediaPath;

        bool changedLength = audioClip.length != this.length;

        this.length = audioClip.length;
        hasError = false;
        errorString = string.Empty;

        return changedLength;
    }

    public void RecieveErrorOnClipAndSource(string error)
    {
        this.hasError = true;
        this.errorString = error;
    }

    /// <summary>
    /// Stops the driver so that it holds no keyframe for the old source, then destroys the old
    /// AudioSource component before the new one is kept.
    /// </summary>
    public void RecieveNewAudioSource (AudioSource newSource) 
    {
        audioAnimatableDriver.SetStop();

        if (audioSource != null)
        {
            GameObject.Destroy(audioSource);
        }
        audioSource = newSource;
    }

    public BotAnimationTrack CreateNewTrack(BotAnimationClip parentClip)
    {
        return new AudioAnimationTrack(this, parentClip);
    }

    public ISerialEffector GetSerialEffector()
    {
        return serialEffector;
    }

    /// <summary>
    /// Leaves any previous controller first, so the effector is listed in only one controller's
    /// metadata.
    /// </summary>
    public void RegisterWithSerialController(SerialController controller)
    {
        DeregisterWithSerialController();
        serialController = controller;
        SerialCommsManager.Instance.controllerMetaData[controller].AddEffector(this);
    }

    /// <summary>
    /// Going not-live removes a live serial effector; the check below also removes one still
    /// registered on the controller.
    /// </summary>
    public void DeregisterWithSerialController()
    {
        if (serialController == null)
        {
            return;
        }

        SetLive(false);
        SerialCommsManager.Instance.controllerMetaData[serialController].RemoveEffector(this);

        if (serialEffector != null && serialController.GetAllEffectors().Contains(serialEffector))
        {
            DestroyCurrentSerialEffector();
        }
    }

    /// <summary>
    /// Two different effectors collide when their identifiers are equal; the effector never
    /// collides with itself.
    /// </summary>
    public bool CollidesWithEffector(IHardwareEffector otherEffector)
    {
        if (otherEffector != this && otherEffector.GetSerialIdentifier() == GetSerialIdentifier())
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public virtual bool MovementOverTimeIsValid(float startMovement, float endMovement, float duration)
    {
        return true;
    }

    public string GetSerialIdentifier()
    {
        return userSetIdentifier;
    }

    /// <summary>
    /// Uses the controller already assigned to this effector if there is one, otherwise the default
    /// controller. This does not make the effector live.
    /// </summary>
    public void EnablePlayOnHardware()
    {
        if (playOnHardware)
        {
            return;
        }
        playOnHardware = true;

        SerialController controller = SerialCommsManager.Instance.GetControllerForHardwareEffector(this);
        if (controller == null)
        {
            controller = SerialCommsManager.Instance.GetDefaultController();
        }

        RegisterWithSerialController(controller);
    }

    public void DisablePlayOnHardware()
    {
        if (!playOnHardware)
        {
            return;
        }
        playOnHardware = false;

        DeregisterWithSerialController();
    }

    /// <summary>
    /// Acts only on a change of state. Going live needs an assigned controller and no identifier
    /// clash, and it creates the serial effector; going not-live removes it.
    /// </summary>
    public void SetLive(bool live)
    {
        if (serialController == null)
        {
            return;
        }

        if (!this.live && live)
        {
            if (!CouldGoLive())
            {
                return;
            }

            this.live = true;

            CreateSerialEffector();
        }
        else if (this.live && !live)
        {
            if (serialEffector != null)
            {
                DestroyCurrentSerialEffector();
            }
            this.live = false;
        }
    }

    /// <summary>
    /// Replaces any existing serial effector, so at most one exists on the controller.
    /// </summary>
    public void CreateSerialEffector()
    {
        if (serialEffector != null)
        {
            DestroyCurrentSerialEffector();
        }

        serialEffector = serialController.AddEventCaster(GenerateSerialHardwareConfiguration() as BotTangoSerial.TriggerEventCasterHardwareConfiguration);
        serialEffector.Start();
    }

    public BotTangoSerial.ISerialHardwareConfiguration GenerateSerialHardwareConfiguration(IAnimatableDriverTarget overrideStartingTarget = null)
    {
        return new TriggerEventCasterHardwareConfiguration(userSetIdentifier);
    }

    public void DestroyCurrentSerialEffector()
    {
        serialController.RemoveEffector(serialEffector);
        serialEffector = null;
    }

    /// <summary>
    /// False with no controller, or when any effector in the controller's metadata collides with
    /// this one.
    /// </summary>
    public bool CouldGoLive()
    {
        if (serialController == null)
        {
            return false;
        }

        foreach (IHardwareEffector hardwareEffector in SerialCommsManager.Instance.controllerMetaData[serialController].Effectors)
        {
            if (hardwareEffector.CollidesWithEffector(this))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Checks run from the broadest setting to the narrowest: hardware playback off, then master
    /// link off, then controller disabled or not connected, then this effector not live.
    /// </summary>
    public virtual EffectorStatus GetEffectorStatus()
    {
        if (!playOnHardware)
        {
            return EffectorStatus.EffectorNotLive;
        }
        if (!SerialCommsManager.Instance.live)
        {
            return EffectorStatus.MasterNotLive;
        }
        if (SerialCommsManager.Instance.controllerMetaData[serialController].Disabled || SerialCommsManager.Instance.controllerMetaData[serialController].Status != SerialControllerStatus.Connected)
        {
            return EffectorStatus.DriverNotLive;
        }
        if (!live)
        {
            return EffectorStatus.EffectorNotLive;
        }

        return EffectorStatus.LiveAndSynced;
    }

    public string GetName()
    {
        return mediaPath.GetName(false);
    }

    public IAnimatableDriver GetAnimatableDriver()
    {
        return audioAnimatableDriver;
    }

    public float? GetMaxNormalizedMovementPerSecond()
    {
        return null;
    }
}
