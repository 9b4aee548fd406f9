/*
 * Shows the status light, description, live toggle and synchronize button for the single selected
 * effector part. UpdateSelectedMotor rereads the selection and refreshes all of these. Event
 * handling reruns it when the part's live state, its controller, the master live state or a
 * synchronization changes. SetLive asks the part to go live and explains a refusal in a modal, and
 * SynchronizeMotor jogs a motor home. Update keeps the panel's left edge beside the hierarchy
 * panel.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using JalveVio.Core.UI;
using JalveVio.Bottango.Articulation;
using JalveVio.Core;
using JalveVio.Core.Events;
using JalveVio.Bottango.UI;

public class MotorStatusPanel : BaseMenu
{
    [SerializeField] EffectorStatusIndicator motorStatusIndicator;
    [SerializeField] TextMeshProUGUI motorStatusText;
    [SerializeField] GameObject resyncButton;
    [SerializeField] GameObject resyncBadge;
    [SerializeField] TextMeshProUGUI resyncText;

    [SerializeField] JalveVioToggle liveToggle;

    EffectorPart effectorPart;
    RectTransform hierarchyPanelTransform;
    UIPanelResizer hierarchyPanelResizer;

    /// <summary>
    /// The resizer found under the hierarchy panel supplies the minSize that Update subtracts from
    /// the hierarchy panel's width.
    /// </summary>
    public void SetHierarchyPanel(RectTransform hierarchyPanelTransform){
        this.hierarchyPanelTransform = hierarchyPanelTransform;
        hierarchyPanelResizer = hierarchyPanelTransform.GetComponentInChildren<UIPanelResizer>();
    }

    public override void Configure() {
        UpdateSelectedMotor();
        liveToggle.SetState(effectorPart.live);
    }

    public virtual void UpdateSelectedMotor() {
        // This is true only when the selection moved to a different part. The toggle update below
        // then passes false as SetState's second argument, where the event handlers pass true.
        bool isNewConfigurable = false;

        var selectedItem = StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected();
        if (selectedItem != null && selectedItem is EffectorPart solo) {
            isNewConfigurable = effectorPart != solo;
            effectorPart = solo;
        }
        else {
            // If the selection is not a single effector part, the previously stored effectorPart
            // is displayed unchanged.
            Debug.LogError("Motor status panel shown when effector part not selected");
        }

        motorStatusIndicator.Configure(effectorPart);
        motorStatusText.text = effectorPart.GetEffectorStatusDescription();
        UpdateSyncButtonStatus();

        liveToggle.SetState(effectorPart.live, !isNewConfigurable);
    }

    #region Event Response
    public override void HandleEvent(BaseEvent baseEvent) {
        // Events are ignored until a part has been shown, since every branch below reads
        // effectorPart.
        if (effectorPart == null)
            return;

        base.HandleEvent(baseEvent);

        if (baseEvent is UIEvent_EffectorLiveChanged configureStateChange) {
            if (configureStateChange.effector == effectorPart) {
                UpdateSelectedMotor();
                liveToggle.SetState(effectorPart.live, true);
                UpdateSyncButtonStatus();
            }
        }
        else if (baseEvent is UIEvent_MasterLiveStateChanged) {
            UpdateSelectedMotor();
            UpdateSyncButtonStatus();
        }
        else if (baseEvent is UIEvent_ControllerStatusChanged controllerStatusChange) {

            if (controllerStatusChange.serialController == effectorPart.serialController) {
                UpdateSelectedMotor();
                UpdateSyncButtonStatus();
            }
           
        }
        else if (baseEvent is UIEvent_BeginMotorSynchronization beginMotorSynch) {
            resyncButton.SetActive(false);
        }
        else if (baseEvent is UIEvent_EndMotorSynchronization endMotorSynch) {
            UpdateSyncButtonStatus();
            UpdateSelectedMotor();
        }
    }
    #endregion

    void Update(){
        if (hierarchyPanelTransform == null)
            return;

        // Example: a hierarchy width of 300 and a minSize of 200 give an offsetMin.x of 100. The
        // panel's left edge therefore shifts right by as much as the hierarchy panel has been
        // widened beyond its minimum.
        float xOffsetMin = hierarchyPanelTransform.sizeDelta.x - hierarchyPanelResizer.minSize;
        (transform as RectTransform).offsetMin = new Vector2(xOffsetMin, (transform as RectTransform).offsetMin.y);
    }

    public void SetLive(bool value) {
        effectorPart.SetLive(value);

        // The part may refuse the change. A matching live flag means success, and the change is
        // announced. Otherwise going live failed, so the toggle is forced back off and a modal
        // explains the collision.
        if (effectorPart.live == value) {
            EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(effectorPart, effectorPart.live));
        }
        else {
            if (value) {
                liveToggle.SetState(false, true);

                var collidedResult = effectorPart.GetCouldGoLiveResult();
                string collisionText = "";

                if(collidedResult.result == EffectorPart.CouldGoLiveResult.Result.OtherEffectorCollision) {
                    collisionText = "This effector cannot be set live. It has the same driver and configuration as another effector: " + ((collidedResult.collidedEffector as Part).Name) + ".";
                }
                else if(collidedResult.result == EffectorPart.CouldGoLiveResult.Result.SelfCollision) {
                    collisionText = "This effector cannot be set live. It has the the same pin used more than once.";
                }

                GenericModalData genericModalData = new GenericModalData("Can't set this effector live", collisionText);
                EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(genericModalData));
            }
        }
    }

    void UpdateSyncButtonStatus() {
        // Only live steppers show the button. Desynced ones add the badge and read Synchronize;
        // synced ones read Resynchronize.
        if (effectorPart is Stepper stepper) {
            EffectorStatus status = effectorPart.GetEffectorStatus();
            if (status == EffectorStatus.LiveAndDesynced || status == EffectorStatus.LiveAndSynced) {
                resyncButton.SetActive(true);
                resyncBadge.SetActive(status == EffectorStatus.LiveAndDesynced);
                resyncText.text = status == EffectorStatus.LiveAndDesynced ? "Synchronize" : "Resynchronize";
            }
            else {
                resyncButton.SetActive(false);
                return;
            }
        }
        else {
            resyncButton.SetActive(false);
        }
    }

    public void SynchronizeMotor() {
        // This clears the motor's synced flag and jogs it to its driver's home target. The begin
        // event, sent last, hides the resync button while synchronization runs.
        var motor = effectorPart as Motor;
        motor.SetSynchronized(false);
        List<IAnimatableDriverTarget> toMove = new List<IAnimatableDriverTarget>();
        toMove.Add(motor.GetAnimatableDriver().GetHomeTarget());
        Jogger.SendJog(toMove);
        
        EventsManager.Instance.SendEvent(new UIEVent_MotorSynchronizationChanged(motor, false));
        UpdateSelectedMotor();

        EventsManager.Instance.SendEvent(new UIEvent_BeginMotorSynchronization(motor));
    }


}
