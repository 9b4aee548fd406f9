/*
 * Tool group whose single toggle shows and flips the ToolsManager child lock. The toggle's
 * highlight follows the lock state, which is read at Start, after each click and on child-lock
 * change events.
 */
using UnityEngine;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Ixdevia.UI;

public class ToolsChildLockGroup : ToolGroup
{
    public ToolGroupToggle childLockToggle;

    void Start() {
        toggles.Add(childLockToggle);
        if(ToolsManager.Instance.childLockActive){
            SetToggleActive(childLockToggle);
        }
        else{
            SetToggleActive(null);
        }
    }

    public override void HandleToggleClick(ToolGroupToggle toggle)
    {
        base.HandleToggleClick(toggle);

        // After the base click handling, a click on this toggle inverts the lock, and the
        // highlight is then re-derived from the lock state.
        if(toggle == childLockToggle){
            ToolsManager.Instance.SetChildLock(!ToolsManager.Instance.childLockActive);
        }

        if(ToolsManager.Instance.childLockActive){
            SetToggleActive(childLockToggle);
        }
        else{
            SetToggleActive(null);
        }
    }

    #region EventResponse
    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        if(baseEvent is UIEvent_ChildLockChanged childLockChanged){
            SetToggleActive(childLockChanged.enabled ? childLockToggle : null);
        }

    }

    #endregion
}
