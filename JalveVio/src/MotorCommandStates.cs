/*
 * Undo/redo states for motor and effector settings. Each constructor reads the old value from the
 * live object. The new value is either assigned by the caller through a public field or, for the
 * two configuration states, read by Capture() once the edit is done, so those states must be built
 * before the edit and captured after it. Apply writes the new value and Revert the old, most of
 * them followed by a UI event, while IsEquivilent compares old with new. Configuration snapshots
 * are deep-cloned when captured and cloned again on every Apply and Revert, so the motor never
 * holds a stored snapshot object.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using UnityEngine;
using JalveVio.Core.Events;
using BotTangoSerial;

/// <summary>
/// Adds a motor reference for subclasses to fill in their constructors.
/// </summary>
public class MotorCommandState : PartCommandState
{
    /// <summary>
    /// Left unset by the states that keep their own effectorPart or customMotor field instead.
    /// </summary>
    protected Motor motor;
}

/// <summary>
/// Changes an EffectorPart's Driver (SerialController)
/// </summary>
public class EffectorPartDriverChangedCommandState : MotorCommandState
{
    /// <summary>
    /// oldDriver is read from effectorPart.serialController in the constructor; newDriver is the
    /// controller passed in.
    /// </summary>
    public SerialController oldDriver;
    public SerialController newDriver;

    private EffectorPart effectorPart;

    public override void Apply()
    {
        // Registration comes first, so a live effector's serial effector is recreated against the
        // controller just registered.
        effectorPart.RegisterWithSerialController(newDriver);
        if(effectorPart.live)
        {
            effectorPart.CreateSerialEffector();
        }
    }

    /// <summary>
    /// Reference comparison, so passing the current controller again yields a state with nothing to
    /// undo.
    /// </summary>
    public override bool IsEquivilent()
    {
        return oldDriver == newDriver;
    }

    public override void Revert()
    {
        effectorPart.RegisterWithSerialController(oldDriver);
        if (effectorPart.live)
        {
            effectorPart.CreateSerialEffector();
        }
    }

    /// <summary>
    /// Reads the current controller as the old one, so it must be called before the part is
    /// registered with the new controller.
    /// </summary>
    public EffectorPartDriverChangedCommandState(EffectorPart effectorPart, SerialController controller)
    {
        this.effectorPart = effectorPart;
        oldDriver = effectorPart.serialController;
        newDriver = controller;
    }

    public override string GetName()
    {
        return "Effector Controller";
    }
}

/// <summary>
/// Changes an EffectorPart's Live on Launch bool
/// </summary>
public class EffectorLiveOnLaunchCommandState : MotorCommandState
{
    /// <summary>
    /// Neither value is set here beyond the constructor's read of the old one; newLiveOnLaunch
    /// stays false unless the caller assigns it.
    /// </summary>
    public bool oldLiveOnLaunch;
    public bool newLiveOnLaunch;

    private EffectorPart effectorPart;

    /// <summary>
    /// Only the flag changes; unlike most states here, no UI event is sent.
    /// </summary>
    public override void Apply()
    {
        effectorPart.liveOnLaunch = newLiveOnLaunch;
    }

    public override bool IsEquivilent()
    {
        return oldLiveOnLaunch == newLiveOnLaunch;
    }

    public override void Revert()
    {
        effectorPart.liveOnLaunch = oldLiveOnLaunch;
    }

    public EffectorLiveOnLaunchCommandState(EffectorPart effectorPart)
    {
        this.effectorPart = effectorPart;
        oldLiveOnLaunch = effectorPart.liveOnLaunch;
    }

    public override string GetName()
    {
        return "Effector Live on Launch";
    }
}

/// <summary>
/// Records both the motor's hardware configuration and its home signal, so one undo step covers a
/// change to either.
/// </summary>
public class MotorSignalsChangedCommandState : MotorCommandState
{
    public SerializedMotorHardwareConfiguration oldConfiguration;
    public SerializedMotorHardwareConfiguration newConfiguration;

    public int oldHomeSignal;
    public int newHomeSignal;

    /// <summary>
    /// Must run after the motor has been edited; clone plus DeepCopyOntoClone gives this state its
    /// own copy, unaffected by later edits to the motor's object.
    /// </summary>
    public void Capture()
    {
        //clone the one pre-modification
        newConfiguration = motor.serializedMotorHardwareConfiguration.CreateClone();
        //clone the one post-modification onto it
        motor.serializedMotorHardwareConfiguration.DeepCopyOntoClone(newConfiguration);

        // Read together with the configuration so IsEquivilent and Apply cover both values.
        newHomeSignal = motor.GetHomeSignal();
    }

    /// <summary>
    /// Snapshots configuration and home signal before any edit; Capture later fills the new side.
    /// </summary>
    public MotorSignalsChangedCommandState(Motor motor)
    {
        this.motor = motor;
        oldConfiguration = motor.serializedMotorHardwareConfiguration.CreateClone();
        motor.serializedMotorHardwareConfiguration.DeepCopyOntoClone(oldConfiguration);

        oldHomeSignal = motor.GetHomeSignal();
    }

    /// <summary>
    /// The home signal is compared first; if it matches, the result rests on the configurations'
    /// own IsEquivilent.
    /// </summary>
    public override bool IsEquivilent()
    {
        if (oldHomeSignal != newHomeSignal)
        {
            return false;
        }

        return oldConfiguration.IsEquivilent(newConfiguration);
    }

    public override void Apply()
    {
        //have to set a new cloned config, so it doesn't get overwritten later in UI on PopulateData
        var serializedMotorConfigToSet = newConfiguration.CreateClone();
        // newConfiguration itself is left untouched, so redo after undo can apply it again.
        newConfiguration.DeepCopyOntoClone(serializedMotorConfigToSet);
        motor.serializedMotorHardwareConfiguration = serializedMotorConfigToSet;

        // The home signal is set after the configuration is in place, and the UI event follows
        // both.
        motor.SetHomeSignal(newHomeSignal);

        EventsManager.Instance.SendEvent(new UIEvent_MotorSignalChanged(motor));
    }

    public override void Revert()
    {
        //have to set a new cloned config, so it doesn't get overwritten later in UI on PopulateData
        var serializedMotorConfigToSet = oldConfiguration.CreateClone();
        // Same cloning as Apply, so oldConfiguration survives any number of undo and redo cycles.
        oldConfiguration.DeepCopyOntoClone(serializedMotorConfigToSet);
        motor.serializedMotorHardwareConfiguration = serializedMotorConfigToSet;

        motor.SetHomeSignal(oldHomeSignal);

        EventsManager.Instance.SendEvent(new UIEvent_MotorSignalChanged(motor));
    }

    public override string GetName()
    {
        return "Motor Offsets Changed";
    }
}

/// <summary>
/// Same capture pattern as the signals state without the home signal, plus an optional step that
/// takes the motor out of live mode.
/// </summary>
public class MotorHardwareConfigurationChangedCommandState : MotorCommandState
{
    public SerializedMotorHardwareConfiguration oldConfiguration;
    public SerializedMotorHardwareConfiguration newConfiguration;

    /// <summary>
    /// When true, Apply and Revert both call SetLive(false) and send a live-changed event; neither
    /// restores live mode, so after an undo the motor stays not live.
    /// </summary>
    private bool shouldSetMotorNotLive;

    public void Capture()
    {
        //clone the one pre-modification
        newConfiguration = motor.serializedMotorHardwareConfiguration.CreateClone();
        //clone the one post-modification onto it
        motor.serializedMotorHardwareConfiguration.DeepCopyOntoClone(newConfiguration);
    }

    public MotorHardwareConfigurationChangedCommandState(Motor motor, bool shouldSetMotorNotLive)
    {
        this.motor = motor;
        this.shouldSetMotorNotLive = shouldSetMotorNotLive;
        // Must run before the configuration is edited; Capture supplies the new side afterwards.
        oldConfiguration = motor.serializedMotorHardwareConfiguration.CreateClone();
        motor.serializedMotorHardwareConfiguration.DeepCopyOntoClone(oldConfiguration);
    }

    public override void Apply()
    {
        //have to set a new cloned config, so it doesn't get overwritten later in UI on PopulateData
        var serializedMotorConfigToSet = newConfiguration.CreateClone();
        newConfiguration.DeepCopyOntoClone(serializedMotorConfigToSet);
        motor.serializedMotorHardwareConfiguration = serializedMotorConfigToSet;

        // Only SetLive(false) is called, so a motor that is already not live still gets the call
        // and the event.
        if (shouldSetMotorNotLive)
        {
            motor.SetLive(false);
            EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(motor, false));
        }
    }

    public override bool IsEquivilent()
    {
        return oldConfiguration.IsEquivilent(newConfiguration);
    }

    public override void Revert()
    {
        //have to set a new cloned config, so it doesn't get overwritten later in UI on PopulateData
        var serializedMotorConfigToSet = oldConfiguration.CreateClone();
        oldConfiguration.DeepCopyOntoClone(serializedMotorConfigToSet);
        motor.serializedMotorHardwareConfiguration = serializedMotorConfigToSet;


        if (shouldSetMotorNotLive)
        {
            motor.SetLive(false);
            EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(motor, false));
        }
    }

    public override string GetName()
    {
        return "Motor Configuration Changed";
    }
}

/// <summary>
/// newRange is not set by the constructor; the caller assigns it after editing the motor's
/// hornRange.
/// </summary>
public class MotorHornRangeCommandState : MotorCommandState
{
    public float oldRange;
    public float newRange;

    public override void Apply()
    {
        motor.hornRange = newRange;
        EventsManager.Instance.SendEvent(new UIEvent_MotorHornVisualConfigurationChanged(motor));
    }

    public override bool IsEquivilent()
    {
        // Tolerant float comparison: values differing only by float rounding count as no change.
        return Mathf.Approximately(oldRange, newRange);
    }

    public override void Revert()
    {
        motor.hornRange = oldRange;
        EventsManager.Instance.SendEvent(new UIEvent_MotorHornVisualConfigurationChanged(motor));
    }

    public MotorHornRangeCommandState(Motor target)
    {
        motor = target;
        oldRange = target.hornRange;
    }

    public override string GetName()
    {
        return "Motor horn visual range";
    }
}

/// <summary>
/// Same pattern as the range state, for hornOffset; newOffset must be assigned by the caller.
/// </summary>
public class MotorHornOffsetCommandState : MotorCommandState
{
    public float oldOffset;
    public float newOffset;

    public override void Apply()
    {
        motor.hornOffset = newOffset;
        EventsManager.Instance.SendEvent(new UIEvent_MotorHornVisualConfigurationChanged(motor));
    }

    public override bool IsEquivilent()
    {
        return Mathf.Approximately(oldOffset, newOffset);
    }

    public override void Revert()
    {
        motor.hornOffset = oldOffset;
        EventsManager.Instance.SendEvent(new UIEvent_MotorHornVisualConfigurationChanged(motor));
    }

    public MotorHornOffsetCommandState(Motor target)
    {
        motor = target;
        oldOffset = target.hornOffset;
    }

    public override string GetName()
    {
        return "Motor horn visual offset";
    }
}

/// <summary>
/// Same pattern for the horn direction flag; newClockwise defaults to false until assigned.
/// </summary>
public class MotorHornClockwiseCommandState : MotorCommandState
{
    public bool oldClockwise;
    public bool newClockwise;

    public override void Apply()
    {
        motor.hornClockwise = newClockwise;
        EventsManager.Instance.SendEvent(new UIEvent_MotorHornVisualConfigurationChanged(motor));
    }

    public override bool IsEquivilent()
    {
        return oldClockwise == newClockwise;
    }

    public override void Revert()
    {
        motor.hornClockwise = oldClockwise;
        EventsManager.Instance.SendEvent(new UIEvent_MotorHornVisualConfigurationChanged(motor));
    }

    public MotorHornClockwiseCommandState(Motor target)
    {
        motor = target;
        oldClockwise = target.hornClockwise;
    }

    public override string GetName()
    {
        return "Motor horn clockwise";
    }
}

/// <summary>
/// Works on the motor as a CustomMotor through its own customMotor field; the inherited motor field
/// stays unset.
/// </summary>
public class CustomMotorIdentifierCommandState : MotorCommandState
{
    public string oldIdentifier;
    public string newIdentifier;

    private CustomMotor customMotor;

    public override void Apply()
    {
           
       // The identifier is written before the live check, so a live motor is switched off after it
       // changes.
       customMotor.IdentifierString = newIdentifier;

        // Applied in both directions: whenever the identifier changes and the motor is live, it is
        // taken out of live mode and the UI is notified.
        if (customMotor.live)
        {
                customMotor.SetLive(false);
                EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(customMotor, false));
        }
    }

    public override void Revert()
    {
        customMotor.IdentifierString = oldIdentifier;

        if (customMotor.live)
        {
            customMotor.SetLive(false);
            EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(customMotor, false));
        }
    }

    public override CommandStateDomain GetDomain()
    {
        return CommandStateDomain.Configure;
    }

    public override string GetName()
    {
        return "Custom Motor Identifier";
    }

    public override bool IsEquivilent()
    {
        // Ordinal string comparison; a null identifier equals only another null.
        return oldIdentifier == newIdentifier;
    }

    /// <summary>
    /// The motor must be a CustomMotor: the as-cast yields null otherwise and reading
    /// IdentifierString on the next line fails.
    /// </summary>
    public CustomMotorIdentifierCommandState(Motor motor)
    {
        this.customMotor = motor as CustomMotor;
        oldIdentifier = customMotor.IdentifierString;
    }
}
