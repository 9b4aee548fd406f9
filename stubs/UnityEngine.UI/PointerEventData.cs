// Stand-in for Unity's BaseEventData/PointerEventData (UnityEngine.EventSystems): the pointer state handed to UI handlers.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        /// <summary>Screen position of the pointer in pixels.</summary>
        public Vector2 position { get; set; }
    }
}
