/*
 * Turns presses and drags on the timestamp bar into playhead moves. Each pointer position is
 * mapped through TimeStampView to a playtime and sent as a set-playtime event. On release, the
 * playhead snaps to the nearest whole frame and a drag-ended event is sent. While a scrub lock is
 * active, moves stop changing the playtime and only record the pointer's horizontal travel. That
 * travel is then subtracted from later pointer x values, so scrubbing resumes from where it
 * stopped.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.EventSystems;

namespace JalveVio.Bottango.UI
{
  public class TimeStampClickHandler : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler, IEventResponder
  {
    [SerializeField] private TimeStampView timeStampView;

    /// <summary>
    /// Set on press or drag start and cleared on release. Only when it is set does release snap to
    /// a frame and send the drag-ended event.
    /// </summary>
    private bool dragInProgress;

    private bool scrubLockInProgress;
    /// <summary>
    /// Screen x of the last unlocked scrub, less the current offset. The scrub lock offset is measured from this point.
    /// </summary>
    private float scrubLockStartMousePos;
    /// <summary>
    /// Pointer travel recorded during a lock. Example: press at x 100, lock, move to 160, unlock:
    /// the offset is 60, so x 160 maps as 100. It is reset to 0 on release.
    /// </summary>
    private float scrubLockMouseOffset;

    public void Awake()
    {
      EventsManager.Instance.RegisterResponder(this, true);
    }

    public void OnDestroy()
    {
      // Skips unregistering when the manager instance is already null at teardown.
      if (EventsManager.Instance != null)
      {
        EventsManager.Instance.RegisterResponder(this, false);
      }
    }


    public void OnBeginDrag(PointerEventData eventData)
    {
      dragInProgress = true;
    }

    public void OnDrag(PointerEventData eventData)
    {
      ScrubToPlaytime(eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
    }

    public void OnPointerDown(PointerEventData eventData)
    {
      // Seeds the lock start point with the raw press x. The unlocked branch of ScrubToPlaytime
      // replaces it with the offset-adjusted x.
      scrubLockStartMousePos = eventData.position.x;  
      ScrubToPlaytime(eventData);
      dragInProgress = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
      if (dragInProgress)
      {
        GoToNearestFrame(eventData);
        EventsManager.Instance.SendEvent(new UIEvent_ScrubDragEnded());
      }
      dragInProgress = false;
      scrubLockMouseOffset = 0;
    }

    private void ScrubToPlaytime(PointerEventData eventData)
    {
      if (!scrubLockInProgress)
      {
        Vector2 localPosition = Vector2.zero;

        Vector2 adjustedScreenPosition = eventData.position;
        adjustedScreenPosition.x += (scrubLockMouseOffset * -1);
        scrubLockStartMousePos = adjustedScreenPosition.x;

        // A null camera is what RectTransformUtility expects for a Screen Space Overlay canvas.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(this.transform as RectTransform, adjustedScreenPosition, null, out localPosition);
        float playtime = timeStampView.GetPlaytimeFromRectTransformPosition(localPosition.x);
        EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime(playtime, true, true));
      }
      else
      {
        // The offset is overwritten, not accumulated, and always measured from the last unlocked
        // scrub position.
        scrubLockMouseOffset = eventData.position.x - scrubLockStartMousePos;
      }
    }

    private void GoToNearestFrame(PointerEventData eventData)
    {
      Vector2 localPosition = Vector2.zero;

      Vector2 adjustedScreenPosition = eventData.position;
      adjustedScreenPosition.x += (scrubLockMouseOffset * -1);

      RectTransformUtility.ScreenPointToLocalPointInRectangle(this.transform as RectTransform, adjustedScreenPosition, null, out localPosition);

      int frame = timeStampView.GetFrameFromRectTransformPosition(localPosition.x);

      // Converts the frame back to seconds, e.g. frame 45 at 30 FPS sends 1.5.
      EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime( (float)frame / (float)AnimationManager.Instance.selectedAnimationClip.FPS, true, true));
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
      if (baseEvent is UIEvent_ScrubLock)
      {
        scrubLockInProgress = true;

      }
      else if (baseEvent is UIEvent_ScrubLockEnded)
      {
        scrubLockInProgress = false;
      }
    }
  }

}
