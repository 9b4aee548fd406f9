using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JalveVio.Core.UI
{
    /// <summary>
    /// Button whose interactable state is set through desiredInteractableState; a click runs
    /// onClick only while it is interactable.
    /// </summary>
    public class JalveVioButton : MonoBehaviour, IPointerClickHandler
    {
        public Action onClick;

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

        public void OnPointerClick(PointerEventData eventData)
        {
            if (interactable && onClick != null)
            {
                onClick();
            }
        }
    }
}
