/*
 * Drives the serial controller against DriverStandIn over a pseudo-terminal, checking both the
 * controller's status and the commands the driver logged. Until waits for the status in a
 * controller's metadata, Arrives waits for a logged command, and GoLive selects an effector part
 * and switches it live through a new MotorStatusPanel. The tests cover connecting and going
 * offline, renaming and port queries with undo, servo registration and pin collisions, jog curves,
 * stepper synchronization and handshake failures.
 */
using System.Linq;
using System.Threading;
using BotTangoSerial;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using Xunit;

namespace JalveVio.Tests
{
    /// <summary>Jobs against the driver stand-in on a pseudo-terminal.</summary>
    public class LiveDriverTests
    {
        static SerialCommsManager Comms => SerialCommsManager.Instance;

        /// <summary>
        /// Metadata is keyed by controller; with no argument the default controller is used.
        /// </summary>
        static SerialControllerMetaData Meta(SerialController c = null) => Comms.controllerMetaData[c ?? Comms.GetDefaultController()];

        static void Until(TestScene scene, SerialControllerStatus status, SerialController c = null)
        {
            // The failure message names the last status seen, so a timeout shows where the
            // handshake stopped.
            Assert.True(scene.FramesUntil(() => Meta(c).Status == status, 20), "status " + Meta(c).Status + ", wanted " + status);
        }

        static bool Arrives(TestScene scene, DriverStandIn driver, string command)
        {
            return scene.FramesUntil(() => driver.Got(command).Length > 0, 10);
        }

        /// <summary>The effector goes live through the status panel of the selected part.</summary>
        static MotorStatusPanel GoLive(EffectorPart part)
        {
            StudioSelectionManager.Instance.PartSelectionSet.SetSelection(part);
            MotorStatusPanel panel = Ui.Make<MotorStatusPanel>();
            panel.Configure();
            panel.SetLive(true);
            return panel;
        }

        [Fact]
        public void GoLiveConnectsDefaultDriverOfflineStopsAndLostPortGivesNoPort()
        {
            using TestScene scene = new TestScene();
            using DriverStandIn driver = new DriverStandIn();
            scene.NewProject();
            Until(scene, SerialControllerStatus.Connected);
            Assert.Equal(driver.Port, Meta().LastSuccessfulPort);
            Assert.True(Arrives(scene, driver, "syncTime"));
            // The first comma field of each logged command is its name; Distinct keeps
            // first-occurrence order, so on connect the driver saw hello, then deregAll, then
            // syncTime.
            Assert.Equal(new[] { "hello", "deregAll", "syncTime" }, driver.Got("").Select(l => l.Split(',')[0]).Distinct());

            // The deregAll count is taken before going offline, so the wait below can check that
            // exactly one more arrives; SpinWait polls the driver log for up to 5 seconds without
            // stepping frames.
            int deregs = driver.Got("deregAll").Length;
            ModeMaster master = Ui.Make<ModeMaster>();
            master.SetMaster(false);
            Assert.False(Comms.live);
            Assert.False(Comms.GetDefaultController().IsStarted);
            Assert.Equal(SerialControllerStatus.MasterNotLive, Meta().Status);
            Assert.True(SpinWait.SpinUntil(() => driver.Got("deregAll").Length == deregs + 1, 5000), string.Join("\n", driver.Lines));

            // Turning the master back on reconnects; disposing the driver then removes its link,
            // so the controller drops to NoPort and stops.
            Ui.Make<HardwareMenuMaster>().HandleMasterToggleChanged(true);
            Until(scene, SerialControllerStatus.Connected);
            driver.Dispose();
            Until(scene, SerialControllerStatus.NoPort);
            Assert.False(Comms.GetDefaultController().IsStarted);
        }

        [Fact]
        public void RenamingAndQueryEditReconnectOnTheQueriedPort()
        {
            using TestScene scene = new TestScene();
            scene.NewProject();
            EventsDispatcherManager.Instance.SetMode(EventsDispatcherManager.Mode.Hardware);
            SerialController c = Comms.GetDefaultController();
            HardwareMenuDriverDetails details = Ui.Make<HardwareMenuDriverDetails>();
            details.Configure(c);
            using DriverStandIn driver = new DriverStandIn();
            Until(scene, SerialControllerStatus.Connected);

            // The name and query fields are private to the panel and are read through Fields.Get.
            StudioStringInputField name = Fields.Get<StudioStringInputField>(details, "nameInputField");
            StudioStringInputField query = Fields.Get<StudioStringInputField>(details, "queryInput");
            scene.Type(name.inputField, "Arm");
            Assert.Equal("Arm", Meta().Name);
            Assert.Equal("Arm", c.Name);
            // A query matching no device drops the controller to NoPort and stops it.
            scene.Type(query.inputField, "nomatch");
            Until(scene, SerialControllerStatus.NoPort);
            Assert.False(c.IsStarted);
            // Substring(8) removes "/dev/tty", leaving "usbmodemT…", which matches the driver's
            // link and reconnects on that port.
            scene.Type(query.inputField, driver.Port.Substring(8));
            Until(scene, SerialControllerStatus.Connected);
            Assert.Equal(driver.Port, c.Port);

            // One undo reverts only the last query edit, so the search query is "nomatch" again.
            StudioUndo.Instance.Undo();
            Assert.Equal("nomatch", Meta().SearchQuery);
        }

        [Fact]
        public void LiveServoRegistersOnDriverAndPinCollisionIsRefused()
        {
            using TestScene scene = new TestScene();
            using DriverStandIn driver = new DriverStandIn();
            scene.NewProject();
            Until(scene, SerialControllerStatus.Connected);
            Servo servo = scene.Spawn(new Servo());
            GoLive(servo);
            Assert.True(servo.live);
            Assert.True(Arrives(scene, driver, "regPinServo,"));

            EventLog events = new EventLog();
            Servo twin = scene.Spawn(new Servo());
            // Two new servos get the same serial identifier. Going live with the second is
            // refused: it stays not live, a modal names the first servo, and five frames later the
            // driver still has one registration.
            Assert.Equal(servo.GetSerialIdentifier(), twin.GetSerialIdentifier());
            GoLive(twin);
            Assert.False(twin.live);
            Assert.Contains(events.Of<UIEvent_ShowGenericModal>(), e => e.modalData.bodyText.Contains(servo.Name));
            scene.Frames(5);
            Assert.Single(driver.Got("regPinServo,"));
        }

        [Fact]
        public void JogSliderSendsCurveToDriver()
        {
            using TestScene scene = new TestScene();
            using DriverStandIn driver = new DriverStandIn();
            scene.NewProject();
            Until(scene, SerialControllerStatus.Connected);
            Servo servo = scene.Spawn(new Servo());
            GoLive(servo);
            Assert.True(Arrives(scene, driver, "regPinServo,"));

            MotorSliderViewCanvas slider = Ui.Make<MotorSliderViewCanvas>();
            slider.Show(servo);
            slider.HandleSlide(0.9f);
            Assert.True(Arrives(scene, driver, "curve," + servo.GetSerialIdentifier() + ","));
            string[] curve = driver.Got("curve,")[0].Split(',');
            // Field 7 of the curve command is the target movement scaled by Command.MovementScale
            // and rounded, here for a slide to 0.9.
            Assert.Equal(System.Math.Round(0.9f * Command.MovementScale).ToString(), curve[7]);
        }

        [Fact]
        public void SynchronizeStepperSendsSyncAndMarksSynced()
        {
            using TestScene scene = new TestScene();
            using DriverStandIn driver = new DriverStandIn();
            scene.NewProject();
            Until(scene, SerialControllerStatus.Connected);
            Stepper stepper = scene.Spawn(new Stepper());
            MotorStatusPanel panel = GoLive(stepper);
            Assert.True(stepper.live);

            EventLog events = new EventLog();
            // SynchronizeMotor only begins synchronization. The stepper stays unsynchronized until
            // MarkComplete, and exactly one begin event and one end event are raised.
            panel.SynchronizeMotor();
            Assert.False(stepper.synchronized);
            UIEvent_BeginMotorSynchronization begin = Assert.Single(events.Of<UIEvent_BeginMotorSynchronization>());
            MotorSynchronizationPanel sync = Ui.Make<MotorSynchronizationPanel>();
            sync.Configure(stepper);
            sync.Step(25);
            // Step(25) reaches the driver as syncMotor with the stepper's identifier and 25.
            Assert.True(Arrives(scene, driver, "syncMotor," + stepper.GetSerialIdentifier() + ",25"));
            sync.MarkComplete();
            Assert.True(stepper.synchronized);
            Assert.Single(events.Of<UIEvent_EndMotorSynchronization>());
        }

        [Fact]
        public void HandshakeWrongVersionListenOnlyAndTimeout()
        {
            using TestScene scene = new TestScene();
            scene.NewProject();
            SerialController c = Comms.GetDefaultController();
            // Version 0.3.9 gives BadVersion and stores the reported version; ten frames later no
            // deregAll has been sent. The controller is set not live before that driver goes away
            // and live again afterwards.
            using (DriverStandIn old = new DriverStandIn("0.3.9"))
            {
                Until(scene, SerialControllerStatus.BadVersion);
                Assert.Equal("0.3.9", Meta().DriverVersion);
                scene.Frames(10);
                Assert.Empty(old.Got("deregAll"));
                Comms.SetControllerLive(c, false);
            }
            Comms.SetControllerLive(c, true);
            // "listenOnly" after the matching version makes the driver report that it does not
            // accept commands.
            using (DriverStandIn listen = new DriverStandIn(SerialCommsManager.DRIVER_VERSION + " listenOnly"))
            {
                Until(scene, SerialControllerStatus.NotAcceptingCommands);
                Assert.False(Meta().AcceptingCommands);
                Comms.StopController(c);
            }
            // "sleep 60" holds the pty open but never answers, so the status moves to
            // WaitingForHandshake and then HandshakeTimedOut, and the controller is not disabled.
            using (DriverStandIn mute = new DriverStandIn(exec: "sleep 60"))
            {
                Until(scene, SerialControllerStatus.WaitingForHandshake);
                Until(scene, SerialControllerStatus.HandshakeTimedOut);
                Assert.False(Meta().Disabled);
            }
        }
    }
}
