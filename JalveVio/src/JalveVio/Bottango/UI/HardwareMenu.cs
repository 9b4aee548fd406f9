/*
 * Hosts the hardware panel, with three tabs for status, configuration and the driver log.
 * Configure opens the status tab, sets up each sub-menu, and shows details for the default
 * controller. The Set methods switch tabs by enabling one tab's button, content group and nose,
 * and disabling the other two. CreateController adds a driver, selects it and records the creation
 * for undo.
 */
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;

namespace JalveVio.Bottango.UI
{
    public class HardwareMenu : BaseMenu
    {
        [SerializeField] private HardwareMenuPortsList portsList;
        [SerializeField] private HardwareMenuDriversList driversList;
        [SerializeField] private HardwareMenuDriverDetails driverDetails;

        [SerializeField] private HardwareStatusMenu statusMenu;

        [SerializeField] private HardwareLogMenu driverLogMenu;

        [SerializeField] private GameObject statusGroup;
        [SerializeField] private GameObject configureGroup;
        [SerializeField] private GameObject logGroup;

        [SerializeField] private ModeTab statusTab;
        [SerializeField] private ModeTab configureTab;
        [SerializeField] private ModeTab logTab;

        [SerializeField] private GameObject configureNose;
        [SerializeField] private GameObject logNose;
        [SerializeField] private GameObject statusNose;

        /// <summary>
        /// SetStatus runs before statusMenu.Configure, so the first Rebuild happens before that
        /// sub-menu is configured.
        /// </summary>
        public override void Configure()
        {
            base.Configure();

            SetStatus();

            statusMenu.Configure();
            portsList.Configure();
            driversList.Configure();
            driverDetails.Configure(SerialCommsManager.Instance.GetDefaultController());

            driverLogMenu.Configure();
        }

        /// <summary>
        /// Forwards destruction to the log menu so it leaves the event bus along with this panel.
        /// </summary>
        public override void OnDestroy()
        {
            driverLogMenu.OnDestroy();
        }

        public void CreateController()
        {
            var createdController = SerialCommsManager.Instance.CreateController("New Driver");
            // Selecting the new controller lets listeners such as the driver list and details
            // react to it immediately.
            EventsManager.Instance.SendEvent(new UIEvent_ControllerSelected(createdController));

            // The controller's position in the full list is stored so undo and redo can handle it
            // at the same index.
            ControllerCreatedCommandState commandState = new ControllerCreatedCommandState(createdController, SerialCommsManager.Instance.GetAllControllers().IndexOf(createdController));
            StudioUndo.Instance.RegisterCommandState(commandState);
        }

        /// <summary>
        /// Each Set method writes all nine objects, so switching works from any previous tab.
        /// </summary>
        public void SetStatus()
        {
            configureTab.SetActive(false);
            configureGroup.SetActive(false);
            configureNose.SetActive(false);

            logTab.SetActive(false);
            logGroup.SetActive(false);
            logNose.SetActive(false);

            statusTab.SetActive(true);
            statusGroup.SetActive(true);
            statusNose.SetActive(true);

            // Only the status tab is rebuilt on every switch, so it shows current data each time
            // it opens.
            statusMenu.Rebuild();
        }

        public void SetConfigure()
        {
            configureTab.SetActive(true);
            configureGroup.SetActive(true);
            configureNose.SetActive(true);

            logTab.SetActive(false);
            logGroup.SetActive(false);
            logNose.SetActive(false);

            statusTab.SetActive(false);
            statusGroup.SetActive(false);
            statusNose.SetActive(false);
        }

        public void SetLog()
        {
            configureTab.SetActive(false);
            configureGroup.SetActive(false);
            configureNose.SetActive(false);

            logTab.SetActive(true);
            logGroup.SetActive(true);
            logNose.SetActive(true);

            statusTab.SetActive(false);
            statusGroup.SetActive(false);
            statusNose.SetActive(false);
        }
    }
}
