/*
 * Drives a dropdown that shows and edits the axis of one ArticulationJoint. Configure binds the
 * joint. SetAxis writes the picked axis, broadcasts the change and records an undo entry.
 * HandleEvent refreshes the dropdown when this joint's axis changes through any event, or when the
 * undo history changes with axis entries other than by a clear. A preview request for the joint is
 * sent as an event on demand.
 */
using TMPro;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI component class that handles an Articulation's Component in the Component Menu.
/// </summary>
public class ArticulationJointAxisCell : BaseMenu
{
    public TMP_Dropdown axisDropdown;

    public ArticulationJoint joint;

    protected override void Awake()
    {
        base.Awake();
        EventsManager.Instance.RegisterResponder(this, true);
    }

    public void SetAxis(int dropDownIndex)
    {
        JointAxisChangedCommandState newCommandState = new JointAxisChangedCommandState(joint);
        // The dropdown index is cast straight to AxisType, so the dropdown's option order must
        // match the enum order.
        joint.axis = (ArticulationJoint.AxisType)dropDownIndex;
        EventsManager.Instance.SendEvent(new UIEvent_ArticulationJointAxisChanged(joint));

        newCommandState.newAxis = joint.axis;
        StudioUndo.Instance.RegisterCommandState(newCommandState);

        UpdateAxis();
    }

    public void Configure(ArticulationJoint joint)
    {
        this.joint = joint;
        UpdateAxis();
    }

    private void UpdateAxis()
    {
        // SetValueWithoutNotify keeps a refresh from firing the dropdown's change callback and
        // looping back into SetAxis.
        axisDropdown.SetValueWithoutNotify((int)joint.axis);
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);
        if (baseEvent is UIEvent_ArticulationJointAxisChanged)
        {
            UIEvent_ArticulationJointAxisChanged castedEvent = (UIEvent_ArticulationJointAxisChanged)baseEvent;
            if (castedEvent.joint == joint)
            {
                UpdateAxis();
            }
        }else if (baseEvent is UIEvent_UndoStackChanged)
        {
            UIEvent_UndoStackChanged castedEvent = (UIEvent_UndoStackChanged)baseEvent;
            if (StudioUndo.CommandStateIsOrContainsType<JointAxisChangedCommandState>(castedEvent.commandState))
            {
                if (castedEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Clear)
                {
                    UpdateAxis();
                }
            }
        }
    }

    public void HandlePreview()
    {
        EventsManager.Instance.SendEvent(new UIEvent_PreviewArticulationJointAxis(joint));
    }
}
