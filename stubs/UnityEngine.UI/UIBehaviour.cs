// Stand-in for Unity's UIBehaviour (UnityEngine.EventSystems): base of the UI components.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnRectTransformDimensionsChange()
        {
        }
    }
}
