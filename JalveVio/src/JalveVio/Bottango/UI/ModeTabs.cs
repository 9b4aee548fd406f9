/*
 * Highlights the tab of the current editor mode and turns tab clicks into mode requests. A click
 * only asks EventsDispatcherManager to switch mode. The highlight moves later, when the matching
 * set-mode event comes back through HandleEvent, so the lit tab follows the actual mode rather
 * than the click. HandleClose leaves the project for the home screen, first offering to save when
 * there are unsaved changes.
 */
using DG.Tweening;
using TMPro;
using JalveVio.Core;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.UI;

namespace JalveVio.Bottango.UI
{
    public class ModeTabs : BaseMenu
    {
        /// <summary>
        /// Tab-side mode names. HandleClick maps Audio to the dispatcher's Media mode and Driver to
        /// its Hardware mode.
        /// </summary>
        public enum ModeType
        {
            Configure,
            Animate,
            Audio,
            Driver
        };

        [SerializeField] private ModeTab configureTab;
        [SerializeField] private ModeTab animateTab;
        [SerializeField] private ModeTab audioTab;
        [SerializeField] private ModeTab hardwareTab;

        /// <summary>
        /// The tab currently highlighted; it is null until the first set-mode event arrives.
        /// </summary>
        private ModeTab activeTab;

        protected override void Awake()
        {
            base.Awake();

            // The other three tabs start dimmed; configureTab is not touched here.
            animateTab.SetActive(false);
            audioTab.SetActive(false);
            hardwareTab.SetActive(false);
        }

        public void HandleClick(ModeTab modeTab)
        {
            // Clicking the tab that is already active sends nothing.
            if(activeTab != modeTab)
            {
                switch(modeTab.modeType)
                {
                    case ModeType.Configure:
                        EventsDispatcherManager.Instance.SetMode(EventsDispatcherManager.Mode.Configure);
                        break;
                    case ModeType.Animate:
                        EventsDispatcherManager.Instance.SetMode(EventsDispatcherManager.Mode.Animate);
                        break;
                    case ModeType.Audio:
                        EventsDispatcherManager.Instance.SetMode(EventsDispatcherManager.Mode.Media);
                        break;
                    case ModeType.Driver:
                        EventsDispatcherManager.Instance.SetMode(EventsDispatcherManager.Mode.Hardware);
                        break;
                    default:
                        break;
                }
            }
        }

        public override void HandleEvent(BaseEvent baseEvent)
        {
            // Non-mode events leave newActiveTab null, so the highlight is untouched and the event
            // just passes on to the base menu.
            ModeTab newActiveTab = null;
            if (baseEvent is UIEvent_SetModeConfigure) { newActiveTab = configureTab; }
            if (baseEvent is UIEvent_SetModeAnimate) { newActiveTab = animateTab; }
            if (baseEvent is UIEvent_SetModeHardware) { newActiveTab = hardwareTab; }
            if (baseEvent is UIEvent_SetModeMedia) { newActiveTab = audioTab; }

            // Dims the previous tab before lighting the new one; a repeated event for the current
            // mode does nothing.
            if(newActiveTab != null && activeTab != newActiveTab)
            {
                if(activeTab != null)
                {
                    activeTab.SetActive(false);
                }
                newActiveTab.SetActive(true);
                activeTab = newActiveTab;
            }


            base.HandleEvent(baseEvent);
        }

        public void HandleClose()
        {   
            if (StudioSaveLoad.UnsavedChanged)
            {
                // Declared before construction so the save callback can capture it. If saving
                // fails, the callback re-shows this same modal, including the buttons and options
                // set after construction.
                GenericModalData genericModalData = null;
                genericModalData = new GenericModalData(
                        "Unsaved Changes",
                        "You have unsaved changes in this project. Would you like to save the project?",
                        () => {
                            // Clears the UI selection before acting on the choice.
                            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
                            // A true result clears the project and goes home; false keeps the
                            // project and shows the prompt again.
                            if (StudioSaveLoad.SerializeProject(false))
                            {
                                StudioSaveLoad.ClearProject();
                                EventsManager.Instance.SendEvent(new UIEvent_ShowHome());
                            }
                            else
                            {
                                EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(genericModalData));
                            }
                        }
                    );
                genericModalData.buttonRightText = "Save";
                genericModalData.buttonLeftText = "Don't Save";
                // Don't Save discards the project without writing it.
                genericModalData.onButtonLeftAction = () => {
                    UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
                    StudioSaveLoad.ClearProject();
                    EventsManager.Instance.SendEvent(new UIEvent_ShowHome());
                };
                genericModalData.showClose = true;
                genericModalData.showEvenIfShown = true;
                EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(genericModalData));
            }
            else
            {
                // With nothing unsaved, the project is cleared and home is shown at once, with no
                // prompt.
                StudioSaveLoad.ClearProject();
                EventsManager.Instance.SendEvent(new UIEvent_ShowHome());
            }
        }
    }
}
