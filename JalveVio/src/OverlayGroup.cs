/*
 * Fades an overlay in for media and hardware modes and out for animate, configure and model-solo
 * modes. Raycast blocking and the object's active state switch on and off with the fade. The first
 * hide-mode event hides the overlay instantly. Later hide-mode events are skipped when it is
 * already hidden; otherwise they fade it and deactivate the object once the fade finishes.
 */
using UnityEngine;
using JalveVio.Core.Events;
using JalveVio.Bottango.UI;
using JalveVio.Core.Transitionable;

[RequireComponent(typeof(CanvasGroup))]
public class OverlayGroup : MonoBehaviour, IEventResponder {

    [SerializeField] TransitionableObject transition;
    [SerializeField] CanvasGroup canvasGroup;
    bool initialized = false;

    #region EventHandling
    void Awake(){
        EventsManager.Instance.RegisterResponder(this, true);
    }
    void OnDestroy() {
        if (EventsManager.Instance != null)
            EventsManager.Instance.RegisterResponder(this, false);
    }
    public void HandleEvent(BaseEvent baseEvent) {

        if (baseEvent is UIEvent_SetModeAnimate ||
        baseEvent is UIEvent_SetModeConfigure ||
        baseEvent is UIEvent_SetModeModelSolo) {
            if (!transition.IsShown() && initialized) {
                return;
            }
            if (!initialized) {
                canvasGroup.gameObject.SetActive(false);
                canvasGroup.blocksRaycasts = false;
                transition.Hide(false);
                initialized = true;
                return;
            }
            // Raycasts stop at once, while deactivation waits for the animated hide's callback so
            // the fade stays visible.
            canvasGroup.blocksRaycasts = false;
            transition.Hide(true, () => { canvasGroup.gameObject.SetActive(false); });
        }
        else if (baseEvent is UIEvent_SetModeMedia ||
        baseEvent is UIEvent_SetModeHardware) {
            if (!transition.IsShown()) {
                canvasGroup.gameObject.SetActive(true);
                canvasGroup.blocksRaycasts = true;
                transition.Show();
            }
        }
    }
    #endregion
}
