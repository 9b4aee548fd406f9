/*
 * Row for one audio effector showing its status, name and live state. SetLive asks the effector to
 * change state and reports the outcome: a change event on success, or a modal and a reverted
 * toggle when going live is refused. SelectEffector switches the app to media mode.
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

public class HardwareStatusMenuAudioCell : MonoBehaviour
{
    [SerializeField] EffectorStatusIndicator statusIndicator = default;
    [SerializeField] TextMeshProUGUI nameText = default;
    [SerializeField] JalveVioToggle liveToggle = default;
    [SerializeField] TextMeshProUGUI liveStatusText = default;

    BotAudioEffector audioEffector = null;


    public void Configure(BotAudioEffector audioEffector)
    {
        this.audioEffector = audioEffector;
        statusIndicator.Configure(audioEffector);
        nameText.text = audioEffector.GetName();
        liveToggle.SetState(audioEffector.live);
        liveStatusText.text = (audioEffector.live) ? "LIVE" : "OFF";
    }

    public void SetLive(bool live)
    {
        audioEffector.SetLive(live);
        // The effector may refuse the request, so success is judged by whether its live flag now
        // matches what was asked.
        if (audioEffector.live == live)
        {
            EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(audioEffector, audioEffector.live));
        }
        else
        {
            // Only a refused attempt to go live is reported; a refused switch-off changes nothing
            // here.
            if(live == true)
            {
                // The toggle is set back to off, since the effector did not go live.
                liveToggle.SetState(false, true);
                EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(new GenericModalData("Can't set this audio live", "This audio clip has the same identifier as another effector. Please give it a unique identifier in order to set it live.")));
            }
        }
    }

    public void SelectEffector()
    {
        EventsDispatcherManager.Instance.SetMode(EventsDispatcherManager.Mode.Media);
    }
}
