using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Switches the app mode: the dispatcher of the old mode is deactivated, the new one activated,
    /// and the mode's UIEvent_SetMode* event sent. Configure is entered at app start.
    /// </summary>
    public class EventsDispatcherManager : MonoBehaviour, IEventResponder
    {
        public enum Mode
        {
            Configure,
            Animate,
            Media,
            Hardware,
            ModelSolo
        }

        private static EventsDispatcherManager _instance;

        /// <summary>
        /// Found in the scene on first access; null if the scene has none.
        /// </summary>
        public static EventsDispatcherManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<EventsDispatcherManager>();
                }
                return _instance;
            }
        }

        private Mode currentMode = Mode.Configure;

        /// <summary>
        /// False until the first SetMode, which is made at app start if nothing came earlier.
        /// </summary>
        private bool modeEntered;

        void Awake()
        {
            EventsManager.Instance.RegisterResponder(this);
        }

        void OnDestroy()
        {
            if (EventsManager.Instance != null)
            {
                EventsManager.Instance.RegisterResponder(this, false);
            }
        }

        public Mode GetCurrentMode()
        {
            return currentMode;
        }

        /// <summary>
        /// Setting the mode that is already current does nothing.
        /// </summary>
        public void SetMode(Mode mode)
        {
            if (modeEntered && mode == currentMode)
            {
                return;
            }

            if (modeEntered)
            {
                UIEventsDispatcher oldDispatcher = GetDispatcher(currentMode);
                if (oldDispatcher != null)
                {
                    oldDispatcher.SetThisDispatcherInactive();
                }
            }

            currentMode = mode;
            modeEntered = true;

            UIEventsDispatcher newDispatcher = GetDispatcher(mode);
            if (newDispatcher != null)
            {
                newDispatcher.SetThisDispatcherActive();
            }

            EventsManager.Instance.SendEvent(CreateModeEvent(mode));
        }

        public void HandleEvent(BaseEvent baseEvent)
        {
            if (baseEvent is UIEvent_AppStart && !modeEntered)
            {
                SetMode(currentMode);
            }
        }

        private UIEventsDispatcher GetDispatcher(Mode mode)
        {
            switch (mode)
            {
                case Mode.Configure:
                    return FindObjectOfType<UIEventsDispatcher_Configure>();
                case Mode.Animate:
                    return FindObjectOfType<UIEventsDispatcher_Animate>();
                case Mode.Media:
                    return FindObjectOfType<UIEventsDispatcher_Media>();
                case Mode.Hardware:
                    return FindObjectOfType<UIEventsDispatcher_Hardware>();
                default:
                    return FindObjectOfType<UIEventsDispatcher_ModelSolo>();
            }
        }

        private static BaseEvent CreateModeEvent(Mode mode)
        {
            switch (mode)
            {
                case Mode.Configure:
                    return new UIEvent_SetModeConfigure();
                case Mode.Animate:
                    return new UIEvent_SetModeAnimate();
                case Mode.Media:
                    return new UIEvent_SetModeMedia();
                case Mode.Hardware:
                    return new UIEvent_SetModeHardware();
                default:
                    return new UIEvent_SetModeModelSolo();
            }
        }
    }
}
