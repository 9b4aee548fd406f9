/*
 * Undoable edits to serial controllers. These cover per-controller settings held in
 * SerialCommsManager's metadata, the project-wide live-on-launch default, and creating or deleting
 * a controller. The base reports the Driver domain, always affects the save state, and looks up
 * metadata by controller on each call. Settings commands capture the old value in their
 * constructor and expect the caller to set the new one. Every per-controller settings command
 * sends a controller selection event before writing, so the UI shows the affected controller.
 */
namespace JalveVio.Bottango
{
    using System.Collections.Generic;
    using JalveVio.Core.Utility;
    using JalveVio.Core.Events;
    using JalveVio.Bottango.UI;
    using BotTangoSerial;

    public class SerialControllerCommandState : ICommandState
    {
        /// <summary>
        /// The master live-on-launch command never reads this field, since it changes a project
        /// default rather than a controller.
        /// </summary>
        public BotTangoSerial.SerialController controller;

        public virtual CommandStateDomain GetDomain()
        {
            return CommandStateDomain.Driver;
        }

        public virtual string GetName()
        {
            return "Driver Changed";
        }

        public virtual bool IsEquivilent()
        {
            return false;
        }

        public virtual void Apply()
        {
        }

        public virtual void Revert()
        {
        }

        public bool EffectsSaveState()
        {
            return true;
        }

        protected void SendSelectionEvent()
        {
            EventsManager.Instance.SendEvent(new UIEvent_ControllerSelected(controller));
        }

        /// <summary>
        /// Looks up the entry for controller on every call rather than caching it. Writes therefore
        /// land on whichever metadata object SerialCommsManager currently holds for that
        /// controller.
        /// </summary>
        protected SerialControllerMetaData GetMetaData()
        {
            return SerialCommsManager.Instance.controllerMetaData[controller];
        }
    }

    public class SerialControllerNameChangedCommandState : SerialControllerCommandState
    {
        public string oldName;
        public string newName;

        public override void Apply()
        {
            SendSelectionEvent();
            GetMetaData().Name = newName;
        }

        public override void Revert()
        {
            SendSelectionEvent();
            GetMetaData().Name = oldName;
        }

        public override bool IsEquivilent()
        {
            return oldName == newName;
        }

        /// <summary>
        /// Takes oldName from the current metadata. newName stays null until the caller assigns it.
        /// </summary>
        public SerialControllerNameChangedCommandState(BotTangoSerial.SerialController controller)
        {
            this.controller = controller;
            oldName = GetMetaData().Name;
        }

        public override string GetName()
        {
            return "Driver Name";
        }
    }

    public class ControllerBaudRateChangedComandState : SerialControllerCommandState
    {
        public int oldRate;
        public int newRate;

        /// <summary>
        /// In both directions the rate is written first and StopController runs after it, so the
        /// controller is stopped after every rate change and every undo.
        /// </summary>
        public override void Apply()
        {
            SendSelectionEvent();
            GetMetaData().BaudRate = newRate;
            SerialCommsManager.Instance.StopController(controller);
        }

        public override void Revert()
        {
            SendSelectionEvent();
            GetMetaData().BaudRate = oldRate;
            SerialCommsManager.Instance.StopController(controller);
        }

        public override bool IsEquivilent()
        {
            return newRate == oldRate;
        }

        public ControllerBaudRateChangedComandState(BotTangoSerial.SerialController controller)
        {
            this.controller = controller;
            oldRate = GetMetaData().BaudRate;
        }

        public override string GetName()
        {
            return "Driver Baud Rate";
        }
    }

    public class ControllerLiveOnLaunchChangedCommandState : SerialControllerCommandState
    {
        public bool oldValue;
        public bool newValue;

        public override void Apply()
        {
            SendSelectionEvent();
            GetMetaData().LiveOnLaunch = newValue;
        }

        public override void Revert()
        {
            SendSelectionEvent();
            GetMetaData().LiveOnLaunch = oldValue;
        }

        public override bool IsEquivilent()
        {
            return oldValue == newValue;
        }

        public ControllerLiveOnLaunchChangedCommandState(BotTangoSerial.SerialController controller)
        {
            this.controller = controller;
            oldValue = GetMetaData().LiveOnLaunch;
        }

        public override string GetName()
        {
            return "Driver Live On Launch";
        }
    }


    /// <summary>
    /// Changes ProjectDefaults instead of any controller's metadata, so it sends no selection event
    /// and never reads controller.
    /// </summary>
    public class MasterLiveOnLaunchChangedCommandState : SerialControllerCommandState
    {
        public bool oldValue;
        public bool newValue;

        public override void Apply()
        {
            ProjectDefaults.Instance.defaults.liveOnLaunch = newValue;
        }

        public override void Revert()
        {
            ProjectDefaults.Instance.defaults.liveOnLaunch = oldValue;
        }

        public override bool IsEquivilent()
        {
            return oldValue == newValue;
        }

        /// <summary>
        /// Captures the current project default as oldValue. newValue stays false until the caller
        /// sets it.
        /// </summary>
        public MasterLiveOnLaunchChangedCommandState()
        {
            oldValue = ProjectDefaults.Instance.defaults.liveOnLaunch;
        }

        public override string GetName()
        {
            return "Master Live On Launch";
        }
    }


    public class ControllerSearchQueryChangedCommandState : SerialControllerCommandState
    {
        public string oldQuery;
        public string newQuery;

        public override void Apply()
        {
            SendSelectionEvent();
            GetMetaData().SearchQuery = newQuery;
        }

        public override void Revert()
        {
            SendSelectionEvent();
            GetMetaData().SearchQuery = oldQuery;
        }

        public override bool IsEquivilent()
        {
            return oldQuery == newQuery;
        }

        public ControllerSearchQueryChangedCommandState(BotTangoSerial.SerialController controller)
        {
            this.controller = controller;
            oldQuery = GetMetaData().SearchQuery;
        }

        public override string GetName()
        {
            return "Driver Search Query";
        }
    }

    public class ControllerSearchTypeChangedCommandState : SerialControllerCommandState
    {
        public bool oldUseExact;
        public bool newUseExact;

        /// <summary>
        /// Stops the controller before changing how it is found, then clears SearchExactPath and
        /// sets the mode. Revert does the same, so undo restores the old mode but leaves the exact
        /// path empty.
        /// </summary>
        public override void Apply()
        {
            SendSelectionEvent();
            SerialCommsManager.Instance.StopController(controller);
            GetMetaData().SearchExactPath = string.Empty;

            GetMetaData().UseExactPath = newUseExact;
        }

        public override void Revert()
        {
            SendSelectionEvent();
            SerialCommsManager.Instance.StopController(controller);
            GetMetaData().SearchExactPath = string.Empty;

            GetMetaData().UseExactPath = oldUseExact;
        }

        public override bool IsEquivilent()
        {
            return oldUseExact == newUseExact;
        }

        public ControllerSearchTypeChangedCommandState(BotTangoSerial.SerialController controller)
        {
            this.controller = controller;
            oldUseExact = GetMetaData().UseExactPath;
        }

        public override string GetName()
        {
            return "Driver Connection Type";
        }
    }

    /// <summary>
    /// Records a controller's creation together with its metadata and list position, so the
    /// controller can be put back after Revert deletes it.
    /// </summary>
    public class ControllerCreatedCommandState : SerialControllerCommandState
    {
        private int index;
        SerialControllerMetaData metaData;
        public override void Apply()
        {
            SerialCommsManager.Instance.RestoreController(controller, metaData, index);
        }

        public override void Revert()
        {
            SerialCommsManager.Instance.DeleteController(controller);
        }

        public override bool IsEquivilent()
        {
            return false;
        }

        /// <summary>
        /// Metadata is captured at construction, so the controller must already have an entry in
        /// SerialCommsManager when this is built. Apply later restores that same metadata object at
        /// index.
        /// </summary>
        public ControllerCreatedCommandState(BotTangoSerial.SerialController controller, int index)
        {
            this.controller = controller;
            this.index = index;
            metaData = GetMetaData();
        }

        public override string GetName()
        {
            return "Driver Created";
        }
    }

    public class ControllerDeletedCommandState : SerialControllerCommandState
    {
        private int index;
        SerialControllerMetaData metaData;

        /// <summary>
        /// Effectors that lost their link to the controller when it was deleted. The constructor
        /// replaces this list with the caller's own.
        /// </summary>
        List<IHardwareEffector> deassociatedEffectors = new List<IHardwareEffector>();

        public override void Apply()
        {
            SerialCommsManager.Instance.DeleteController(controller);
        }

        /// <summary>
        /// The controller is restored before the effectors re-register, so it exists when they
        /// attach. Each effector first deregisters from whatever controller it holds, then
        /// registers with this one.
        /// </summary>
        public override void Revert()
        {
            SerialCommsManager.Instance.RestoreController(controller, metaData, index);
            foreach (IHardwareEffector effector in deassociatedEffectors)
            {
                effector.DeregisterWithSerialController();
                effector.RegisterWithSerialController(controller);
            }
        }

        public override bool IsEquivilent()
        {
            return false;
        }

        /// <summary>
        /// Metadata and effectors come from the caller here, rather than being read through
        /// GetMetaData as the created command does.
        /// </summary>
        public ControllerDeletedCommandState(BotTangoSerial.SerialController controller, int index, SerialControllerMetaData metaData, List<IHardwareEffector> deassociatedEffectors)
        {
            this.controller = controller;
            this.deassociatedEffectors = deassociatedEffectors;
            this.index = index;
            this.metaData = metaData;
        }

        public override string GetName()
        {
            return "Driver Deleted";
        }
    }

}
