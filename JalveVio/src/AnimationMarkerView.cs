using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The view of one animation marker on the dope sheet; DopeMarkersView positions it. A press
/// selects the marker through the marker selection set, and drags go to the markers drag handler
/// with positions in the container's space. Configure registers the view with the marker
/// selection set.
/// </summary>
public class AnimationMarkerView : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, ISelectableView
{
    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private RectTransform container;
    [SerializeField] private AnimationMarkersDragHandler dragHandler;

    public AnimationMarker marker { get; private set; }

    public void Configure(AnimationMarker marker)
    {
        this.marker = marker;
        if (titleText != null)
        {
            titleText.text = marker.title;
        }
        StudioSelectionManager.Instance.AnimationMarkerSelectionSet.RegisterSelectableView(marker, this);
    }

    public void OnDestroy()
    {
        if (StudioSelectionManager.Instance != null)
        {
            StudioSelectionManager.Instance.AnimationMarkerSelectionSet.DeregisterSelectableView(this);
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        dragHandler.HandleDragStart(LocalPosition(eventData), marker.frame);
    }

    public void OnDrag(PointerEventData eventData)
    {
        dragHandler.HandleDrag(LocalPosition(eventData));
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        dragHandler.HandleDragEnd();
    }

    /// <summary>
    /// As for keyframes: Shift adds, Ctrl or Cmd toggles, and a plain press selects only this
    /// marker unless it is already selected, so a multi-selection can be dragged.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        SelectionSet markers = StudioSelectionManager.Instance.AnimationMarkerSelectionSet;
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
            markers.AddToSelection(marker);
        }
        else if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.RightCommand))
        {
            if (markers.itemIsSelected(marker))
            {
                markers.RemoveFromSelection(marker);
            }
            else
            {
                markers.AddToSelection(marker);
            }
        }
        else if (!markers.itemIsSelected(marker))
        {
            markers.SetSelection(marker);
        }
    }

    private Vector2 LocalPosition(PointerEventData eventData)
    {
        Vector2 localMousePosition;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(container, eventData.position, null, out localMousePosition);
        return localMousePosition;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public ISelectable GetSelectable()
    {
        return marker;
    }

    /// <summary>
    /// A marker's look does not change with selection.
    /// </summary>
    public void SetViewSelected()
    {
    }

    public void SetViewUnselected()
    {
    }
}
