using System;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using TMPro;
using UnityEngine;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Handles all hint panel UI events and input handling.
    /// </summary>
    public class Hint : ActivatableBaseMenu
    {
        /// <summary>
        /// A reference to the text field containing the header for this UI element.
        /// </summary>
        public TextMeshProUGUI headerText;
        /// <summary>
        /// A reference to the text field containing the body text for this UI element.
        /// </summary>
        public TextMeshProUGUI bodyText;

        /// <summary>
        ///Called when the hint panel is cancelled.
        /// </summary>
        private Action onCancel;
        /// <summary>
        /// Called when the hint panel is approved.
        /// </summary>
        private Action onConfirm;

        /// <summary>
        /// The GameObject for the confirm button, may be hidden.
        /// </summary>
        [SerializeField]
        private GameObject confirmButton;
        /// <summary>
        /// Text field for the confirm button, may be adjusted.
        /// </summary>
        [SerializeField]
        private TextMeshProUGUI confirmButtontext;

        /// <summary>
        /// Responds to events other classes have sent to the EventsManager.
        /// </summary>
        /// <param name="baseEvent">The event to respond to.</param>
        public override void HandleEvent(BaseEvent baseEvent)
        {
            if (baseEvent is UIEvent_ShowHint hintEvent)
            {
                headerText.text = hintEvent.header;
                bodyText.text = hintEvent.body;
                // The cancel callback is replaced on every hint, even by null. The confirm
                // callback is set only when one is given, so a hint without confirm keeps the
                // previous one; its button is hidden instead.
                onCancel = hintEvent.onCancel;
                if (hintEvent.onConfirm != null)
                {
                    confirmButton.SetActive(true);
                    confirmButtontext.text = hintEvent.confirmButtonText;
                    onConfirm = hintEvent.onConfirm;
                }
                else
                {
                    confirmButton.SetActive(false);
                }
            }

            base.HandleEvent(baseEvent);
        }

        /// <summary>
        /// Closes this hint panel, calling the cancel callback if any.
        /// </summary>
        public void CancelHint()
        {
            // Both closing paths send EndHint even when there is no callback, so the spawner still
            // hides the panel.
            if (onCancel != null)
            {
                onCancel();
            }
            EventsManager.Instance.SendEvent(new UIEvent_EndHint());
        }

        /// <summary>
        /// Closes this hint panel, calling the confirm callback if any.
        /// </summary>
        public void ConfirmHint()
        {
            if (onConfirm != null)
            {
                onConfirm();
            }

            EventsManager.Instance.SendEvent(new UIEvent_EndHint());
        }
    }
}
