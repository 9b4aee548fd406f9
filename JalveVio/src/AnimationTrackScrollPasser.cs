/*
 * Passes scroll events from a track row on to whichever of three ScrollRects belongs to the active
 * animation view. Configure chooses the first target and registers with EventsManager.
 * View-entered events switch the target after that, and OnDestroy unregisters.
 */
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AnimationTrackScrollPasser : MonoBehaviour, IScrollHandler, IEventResponder
{
    public ScrollRect indopeScrollRect;
    public ScrollRect ingraphScrollRect;
    public ScrollRect insimulateScrollRect;

    private ScrollRect targetScrollRect;

    public void OnDestroy()
    {
        // Unregistering is skipped when no EventsManager instance exists.
        if(EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }

    }

    public void Configure(ActiveAnimationView activeAnimationView)
    {
        // Dope maps to the dope-sheet view; any view other than Dope or Graph maps to simulate.
        if (activeAnimationView == ActiveAnimationView.Dope)
        {
            targetScrollRect = indopeScrollRect;
        }
        else if (activeAnimationView == ActiveAnimationView.Graph)
        {
            targetScrollRect = ingraphScrollRect;
        }
        else
        {
            targetScrollRect = insimulateScrollRect;
        }

        EventsManager.Instance.RegisterResponder(this, register: true);
    }


    /// <summary>
    /// Events of any other type are ignored and leave the current target unchanged.
    /// </summary>
    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_AnimationViewEnteredGraph)
        {
            targetScrollRect = ingraphScrollRect;
        }
        else if (baseEvent is UIEvent_AnimationViewEnteredDope)
        {
            targetScrollRect = indopeScrollRect;
        }
        else if (baseEvent is UIEvent_AnimationViewEnteredSimulate)
        {
            targetScrollRect = insimulateScrollRect;
        }
    }

    public void OnScroll(PointerEventData eventData)
    {
        // targetScrollRect is only set by Configure or a view event, so scrolling before either
        // one has no target.
        targetScrollRect.OnScroll(eventData);
    }
}
