/*
 * Shows the motor configuration panel only when the selection yields a single item that is a
 * motor. It never shows the panel between the begin and end events of setting a target pose. A new
 * selection reconfigures the existing panel instead of creating a new one.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;

public class MotorConfigurationPanelSpawner : BottomConfigurationPanelSpawner
{
    private bool locked = false;

    protected override bool ShouldBeShown()
    {
        if (locked)
        {
            return false;
        }
        ISelectable selectedItem = StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected();
        return selectedItem != null && selectedItem is Motor;
    }

    protected override void UpdateCloneWithNewSelection(Part selectedItem)
    {
        ((MotorConfigurationPanel)clone).UpdateSelectedMotor();
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        if (baseEvent is UIEvent_BeginSetTargetPose)
        {
            locked = true;
        }
        else if (baseEvent is UIEvent_EndSetTargetPose)
        {
            locked = false;
        }
    }
}
