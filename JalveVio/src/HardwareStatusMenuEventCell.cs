/*
 * Row for one event caster showing its status, name and live state. SetLive asks the caster to
 * change state; on success it sends a live-changed event, and when going live is refused it
 * reverts the toggle and shows a modal explaining the collision. SelectEffector switches to
 * configure mode, selects the caster and zooms the camera.
 */
using BotTangoSerial;
using DG.Tweening;
using TMPro;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.UI;

public class HardwareStatusMenuEventCell : MonoBehaviour
{
    [SerializeField] EffectorStatusIndicator statusIndicator = default;
    [SerializeField] TextMeshProUGUI nameText = default;
    [SerializeField] JalveVioToggle liveToggle = default;
    [SerializeField] TextMeshProUGUI liveStatusText = default;

    EventCaster eventCaster = null;


    public void Configure(EventCaster eventCaster)
    {
        this.eventCaster = eventCaster;
        statusIndicator.Configure(eventCaster);
        nameText.text = eventCaster.Name;
        liveToggle.SetState(eventCaster.live);
        liveStatusText.text = (eventCaster.live) ? "LIVE" : "OFF";
    }

    public void SetLive(bool live)
    {
        eventCaster.SetLive(live);
        // Success is judged by whether the caster's live flag now matches the request.
        if (eventCaster.live == live)
        {
            EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(eventCaster, eventCaster.live));
        }
        else
        {
            if(live == true)
            {
                liveToggle.SetState(false, true);
                // Asked only after the refusal, to learn why the caster could not go live.
                EffectorPart.CouldGoLiveResult couldGoLiveResult = eventCaster.GetCouldGoLiveResult();

                // For any result other than the two collision kinds the reason stays empty, so the
                // modal has an empty body.
                string failReason = "";
                if (couldGoLiveResult.result == EffectorPart.CouldGoLiveResult.Result.OtherEffectorCollision)
                {
                    // The colliding effector is cast to Part to read its Name.
                    failReason = "This effector cannot be set live. It has the same driver and configuration as another motor: " + ((Part)couldGoLiveResult.collidedEffector).Name + ".";
                }
                else if (couldGoLiveResult.result == EffectorPart.CouldGoLiveResult.Result.SelfCollision)
                {
                    failReason = "This effector cannot be set live. It has the the same pin used more than once.";
                }
                EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(new GenericModalData("Can't set this motor live", failReason)));
            }
        }

    }

    public void SelectEffector()
    {
        EventsDispatcherManager.Instance.SetMode(EventsDispatcherManager.Mode.Configure);
        // Mode is set before selecting, so the selection happens in configure mode.
        StudioSelectionManager.Instance.PartSelectionSet.SetSelection(eventCaster);
        CameraControl.Instance.SetZoom();
    }
}
