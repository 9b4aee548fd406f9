// Stand-in for Unity's EventSystem (UnityEngine.EventSystems): holds the selected GameObject (keyboard focus).
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static EventSystem s_Current;
        private GameObject m_Selected;

        /// <summary>The scene's event system; one is made on first use when the scene has none.</summary>
        public static EventSystem current
        {
            get
            {
                if (s_Current == null)
                {
                    s_Current = new GameObject("EventSystem").AddComponent<EventSystem>();
                }
                return s_Current;
            }
            set
            {
                s_Current = value;
            }
        }

        protected virtual void Awake()
        {
            if (s_Current == null)
            {
                s_Current = this;
            }
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            m_Selected = selected;
        }
    }
}
