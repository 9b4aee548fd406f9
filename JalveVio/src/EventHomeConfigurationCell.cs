/*
 * Sets how an event caster behaves at home. A curved caster gets a numeric home-movement field,
 * and any other caster is treated as on/off and gets a toggle. Both paths write the new value,
 * send a jog for the driver's home target, and register an undo command state that was created
 * before the value changed. Undo and redo of the on/off command refresh the toggle from the
 * caster.
 */
using System.Collections.Generic;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;

public class EventHomeConfigurationCell : BaseMenu
{
    public GameObject homeMovementGroup;
    public GameObject homeOnOffGroup;
    public StudioFloatInputField movementInputField;

    public JalveVioToggle homeOnOffToggle;

    EventCaster eventCaster;

    CurvedEventCasterHomeMovementCommandState homeMovementCommandState;

    public void Configure(EventCaster eventCaster)
    {
        base.Configure();
        this.eventCaster = eventCaster;

        if (eventCaster is CurvedEventCaster)
        {
            homeMovementGroup.SetActive(true);
            homeOnOffGroup.SetActive(false);

            // Holds the typed value between previews and focus end, so the caster is only written
            // when editing finishes.
            float holderVal = (eventCaster as CurvedEventCaster).HomeMovement;
            movementInputField.Configure(
                getFloat: () => { return (eventCaster as CurvedEventCaster).HomeMovement; },
                setPreviewFloat: (f) => { holderVal = f; },
                getStateToUndo: () => { return null; },
                applyUndoValueToInputOrEvent: (cs, f) => { });

            movementInputField.OnFocusStart += () =>
            {
                // Created at focus start so it records the home movement from before any edit.
                homeMovementCommandState = new CurvedEventCasterHomeMovementCommandState(eventCaster as CurvedEventCaster);
            };
            movementInputField.OnFocusEnd += () =>
            {
                if (movementInputField.inputField.wasCanceled)
                {
                    // A canceled edit resets the holder to the stored value, so the next focus end
                    // compares equal and registers nothing.
                    holderVal = (eventCaster as CurvedEventCaster).HomeMovement;
                    return;
                }

                if ((eventCaster as CurvedEventCaster).HomeMovement != holderVal)
                {
                    (eventCaster as CurvedEventCaster).HomeMovement = holderVal;
                    // Jogging the home target sends the new home position out as soon as it is
                    // set.
                    List<IAnimatableDriverTarget> driverTargets = new List<IAnimatableDriverTarget>();
                    driverTargets.Add(eventCaster.GetAnimatableDriver().GetHomeTarget());
                    Jogger.SendJog(driverTargets);
                    homeMovementCommandState.newHome = holderVal;
                    StudioUndo.Instance.RegisterCommandState(homeMovementCommandState);
                }
            };
        }
        else
        {
            homeMovementGroup.SetActive(false);
            homeOnOffGroup.SetActive(true);
            homeOnOffToggle.SetState((eventCaster as OnOffEventCaster).onAtHome, false);
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        // Guarded because the events manager singleton may already be gone when this cell is
        // destroyed.
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public void SetOnAtHome(bool onAtHome)
    {
        // Built before onAtHome changes so it captures the previous state; newOn is filled in
        // afterwards.
        OnOffEventCasterHomeOnCommandState commandState = new OnOffEventCasterHomeOnCommandState(eventCaster as OnOffEventCaster);
        (eventCaster as OnOffEventCaster).onAtHome = onAtHome;
        List<IAnimatableDriverTarget> driverTargets = new List<IAnimatableDriverTarget>();
        driverTargets.Add(eventCaster.GetAnimatableDriver().GetHomeTarget());
        Jogger.SendJog(driverTargets);
        commandState.newOn = onAtHome;
        StudioUndo.Instance.RegisterCommandState(commandState);
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        if (baseEvent is UIEvent_UndoStackChanged undoEvent)
        {
            // Register is skipped because the toggle already shows the value the user just set;
            // only undo and redo need to pull the value back from the caster.
            if (StudioUndo.CommandStateIsOrContainsType<OnOffEventCasterHomeOnCommandState>(undoEvent.commandState) && undoEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Register)
            {
                homeOnOffToggle.SetState((eventCaster as OnOffEventCaster).onAtHome, true);
            }
        }
    }
}
