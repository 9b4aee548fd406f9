using UnityEngine;
using UnityEngine.UI;

namespace JalveVio.Core.UI
{
    /// <summary>
    /// Button whose interactable state is set through desiredInteractableState, which also sets the
    /// Selectable beside it.
    /// </summary>
    public class JalveVioButton : MonoBehaviour
    {
        [SerializeField]
        private bool interactable = true;

        public bool desiredInteractableState
        {
            get { return interactable; }
            set
            {
                interactable = value;
                Selectable selectable = GetComponent<Selectable>();
                if (selectable != null)
                {
                    selectable.interactable = value;
                }
            }
        }
    }
}
