using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Manages the display of the Hint UI panel.
    /// </summary>
    public class HintPanelSpawner : BaseMenuSpawner
    {
        private bool shouldHideOnTabContents = false;

        /// <summary>
        /// Responds to events other classes have sent to the EventsManager.
        /// </summary>
        /// <param name="baseEvent">The event to respond to.</param>
        public override void HandleEvent(BaseEvent baseEvent)
        {
            // Showing a hint reports this panel's height as tab content fill, so the layout can
            // make room for it.
            if (baseEvent is UIEvent_ShowHint)
            {
                Show(true);
                EventsManager.Instance.SendEvent(new UIEvent_TabContentFillSpawned(this, (transform as RectTransform).rect.height));
            }
            else if (baseEvent is UIEvent_EndHint)
            {
                // The despawn message is sent only while the panel is shown, so each despawn
                // matches an earlier spawn.
                if (IsShown)
                {
                    EventsManager.Instance.SendEvent(new UIEvent_TabContentFillDeSpawned(this));
                }
            }

            base.HandleEvent(baseEvent);
        }
    }
}
