/*
 * Ties a scene part to one hardware effector on a serial controller and tracks whether that
 * effector is live. Registering lists the part in the comms manager's metadata for one controller.
 * Going live first checks that no effector registered on that controller reports the same serial
 * identifier, then asks the subclass to create the serial effector. Going not live, deregistering
 * or re-registering destroys the current serial effector through the controller. Status comes from
 * the comms manager's live flag, the controller's metadata state and this part's own live flag,
 * checked in that order.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;
using BotTangoSerial;
using JalveVio.Bottango.Articulation;

public abstract class EffectorPart : Part, IHardwareEffector, IAnimatable
{
    /// <summary>
    /// This flag is serialized, unlike the JsonIgnore fields below, and InitAsRestored reads it to
    /// decide whether a restored part goes live.
    /// </summary>
    public bool liveOnLaunch = false;

    /// <summary>
    /// Runtime state only: it is changed through SetLive and forced back to false on restore.
    /// </summary>
    [JsonIgnore] public bool live { get; protected set; } = false;
    [JsonIgnore] public SerialController serialController;
    [JsonIgnore] protected ISerialEffector serialEffector;
    [JsonIgnore] protected IAnimatableDriver animatableDriver;


    public abstract void CreateSerialEffector();

    public abstract BotAnimationTrack CreateNewTrack(BotAnimationClip parentClip);
    public abstract ISerialHardwareConfiguration GenerateSerialHardwareConfiguration(IAnimatableDriverTarget overrideStartingTarget = null);
    /// <summary>
    /// Does nothing when no controller was ever assigned. SetLive(false) runs first, so a live
    /// effector is torn down before the metadata entry is removed. The serialController reference
    /// itself is kept.
    /// </summary>
    public virtual void DeregisterWithSerialController()
    {
        if (serialController == null)
            return;
        SetLive(false);
        SerialCommsManager.Instance.controllerMetaData[serialController].RemoveEffector(this);

        // The Contains check means the controller is only asked to remove an effector that it
        // still holds.
        if (serialEffector != null && serialController.GetAllEffectors().Contains(serialEffector))
            DestroyCurrentSerialEffector();
    }

    /// <summary>
    /// Deregistering first removes the part from the previous controller's metadata before it is
    /// added to the new one. Registering does not make the part live.
    /// </summary>
    public virtual void RegisterWithSerialController(SerialController controller)
    {
        DeregisterWithSerialController();
        serialController = controller;
        SerialCommsManager.Instance.controllerMetaData[controller].AddEffector(this);
    }

    /// <summary>
    /// Only the transitions false to true and true to false do anything, so repeated calls with the
    /// same value are no-ops. A request to go live is dropped silently when CouldGoLive fails, and
    /// live stays false.
    /// </summary>
    public virtual void SetLive(bool live)
    {
        if(!this.live && live)
        {
            if (!CouldGoLive())
                return;

            this.live = true;
            CreateSerialEffector();
        }
        else if (this.live && !live)
        {
            if (serialEffector != null)
                DestroyCurrentSerialEffector();
            this.live = false;
        }
    }

    /// <summary>
    /// Carries the outcome of the live check and, for a collision, the effector that caused it. The
    /// base GetCouldGoLiveResult never produces SelfCollision.
    /// </summary>
    public class CouldGoLiveResult
    {
        public enum Result
        {
            CouldGoLive,
            OtherEffectorCollision,
            SelfCollision
        }

        public Result result;
        public IHardwareEffector collidedEffector;

        public CouldGoLiveResult(Result result)
        {
            this.result = result;
        }
        public CouldGoLiveResult(Result result, IHardwareEffector collidedEffector)
        {
            this.result = result;
            this.collidedEffector = collidedEffector;
        }
    }

    public virtual bool CouldGoLive()
    {
        return GetCouldGoLiveResult().result == CouldGoLiveResult.Result.CouldGoLive;
    }

    /// <summary>
    /// Returns the first effector in this controller's metadata that reports a collision. This part
    /// is itself in that list after registering, but CollidesWithEffector ignores identity, so it
    /// never blocks itself. serialController must already be set.
    /// </summary>
    public virtual CouldGoLiveResult GetCouldGoLiveResult()
    {
        foreach (IHardwareEffector effector in SerialCommsManager.Instance.controllerMetaData[serialController].Effectors)
            if (effector.CollidesWithEffector(this))
                return new CouldGoLiveResult(CouldGoLiveResult.Result.OtherEffectorCollision, effector);
        return new CouldGoLiveResult(CouldGoLiveResult.Result.CouldGoLive);
    }

    /// <summary>
    /// The reference is cleared so that later null checks treat the part as having no running
    /// effector.
    /// </summary>
    protected virtual void DestroyCurrentSerialEffector()
    {
        serialController.RemoveEffector(serialEffector);
        serialEffector = null;
    }

    public ISerialEffector GetSerialEffector()
    {
        return serialEffector;
    }

    public IAnimatableDriver GetAnimatableDriver()
    {
        return animatableDriver;
    }

    /// <summary>
    /// Two distinct effectors collide when their serial identifier strings are equal.
    /// </summary>
    public virtual bool CollidesWithEffector(IHardwareEffector otherEffector)
    {
        if (otherEffector != this && otherEffector.GetSerialIdentifier() == GetSerialIdentifier())
            return true;

        return false;
    }

    /// <summary>
    /// Base initialization runs before the part joins the default controller.
    /// </summary>
    public override void InitAsNew(Vector3 startingHomeLocalPos, Quaternion startingHomeLocalRot)
    {
        base.InitAsNew(startingHomeLocalPos, startingHomeLocalRot);
        //the first controller can be considered the default
        RegisterWithSerialController(SerialCommsManager.Instance.GetDefaultController());
    }

    /// <summary>
    /// Order matters here. A stale effector reference is dropped, the controller is looked up for
    /// this effector, and the part registers with it. live is reset, and the part goes live only if
    /// liveOnLaunch is set and no collision exists. Base restore runs last.
    /// </summary>
    public override void InitAsRestored()
    {
        serialEffector = null;
        serialController = SerialCommsManager.Instance.GetControllerForHardwareEffector(this);
        RegisterWithSerialController(serialController);
        live = false;
        if (CouldGoLive() && liveOnLaunch)
            SetLive(true);

        base.InitAsRestored();
    }

    /// <summary>
    /// Uses the identifier of the configuration the running effector holds. Without one, it builds
    /// a fresh configuration just to read its identifier.
    /// </summary>
    public string GetSerialIdentifier()
    {
        if (GetSerialEffector() != null)
            return GetSerialEffector().HardwareConfiguration.GetIdentifier();

        return GenerateSerialHardwareConfiguration().GetIdentifier();
    }

    /// <summary>
    /// Pushes a regenerated configuration to a running effector. Does nothing when the part is not
    /// live.
    /// </summary>
    public virtual void RefreshSerialHardwareConfiguration()
    {
        if(serialEffector != null)
            serialEffector.SetHardwareConfiguration(GenerateSerialHardwareConfiguration());
    }

    /// <summary>
    /// Precedence runs from master, to controller (disabled or not Connected), to this part. The
    /// base never returns LiveAndDesynced.
    /// </summary>
    public virtual EffectorStatus GetEffectorStatus()
    {
        if (!SerialCommsManager.Instance.live)
            return EffectorStatus.MasterNotLive;

        if (SerialCommsManager.Instance.controllerMetaData[serialController].Disabled ||
                                SerialCommsManager.Instance.controllerMetaData[serialController].Status != SerialControllerStatus.Connected)
            return EffectorStatus.DriverNotLive;

        if (!live)
            return EffectorStatus.EffectorNotLive;

        return EffectorStatus.LiveAndSynced;
    }

    /// <summary>
    /// The base only describes MasterNotLive. Every other status gives an empty string unless a
    /// subclass overrides this method.
    /// </summary>
    public virtual string GetEffectorStatusDescription()
    {
        switch (GetEffectorStatus())
        {
            case EffectorStatus.MasterNotLive:
                return "Master is not live.";
        }
        return string.Empty;
    }

    #region duplication and containing
    /// <summary>
    /// Copies both live flags and lists the clone in the same controller's metadata. No serial
    /// effector is created for the clone here.
    /// </summary>
    public override void DeepCopyFieldsOntoPart(Part clone, bool rename)
    {
        base.DeepCopyFieldsOntoPart(clone, rename);

        (clone as EffectorPart).live = live;
        (clone as EffectorPart).liveOnLaunch = liveOnLaunch;

        SerialCommsManager.Instance.controllerMetaData[serialController].AddEffector(clone as EffectorPart); //if we're cloning a part we should put it on the same serial controller
    }
    #endregion


    #region interface implementations
    public string GetName()
    {
        return Name;
    }
    /// <summary>
    /// Returns null by default, so no per-second movement limit is reported.
    /// </summary>
    public virtual float? GetMaxNormalizedMovementPerSecond()
    {
        return null;
    }
    #endregion
}
