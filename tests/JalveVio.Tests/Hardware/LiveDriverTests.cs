using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BotTangoSerial;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using Xunit;

namespace JalveVio.Tests
{
    /// <summary>Jobs against the driver stand-in on a pseudo-terminal.</summary>
    public class LiveDriverTests
    {
        static SerialCommsManager Comms => SerialCommsManager.Instance;

        static SerialControllerMetaData Meta(SerialController c = null) => Comms.controllerMetaData[c ?? Comms.GetDefaultController()];

        static void NewProject(TestScene scene)
        {
            EventsManager.Instance.SendEvent(new UIEvent_NewProjectLoaded());
            scene.Frames(2);
        }

        static void Until(TestScene scene, SerialControllerStatus status, SerialController c = null)
        {
            Assert.True(scene.FramesUntil(() => Meta(c).Status == status, 20), "status " + Meta(c).Status + ", wanted " + status);
        }

        static T Spawn<T>(TestScene scene) where T : Part, new()
        {
            T part = new T();
            PartSpawner.Instance.SpawnNew(new List<PartSpawnArguments> { new PartSpawnArguments { part = part, isNew = true, localRot = Quaternion.identity } }, false, part);
            scene.Frames(2);
            return part;
        }

        static bool Arrives(TestScene scene, DriverStandIn driver, string command)
        {
            return scene.FramesUntil(() => driver.Got(command).Length > 0, 10);
        }

        /// <summary>H6: the effector goes live through the status panel of the selected part.</summary>
        static MotorStatusPanel GoLive(TestScene scene, EffectorPart part)
        {
            StudioSelectionManager.Instance.PartSelectionSet.SetSelection(part);
            MotorStatusPanel panel = Ui.Make<MotorStatusPanel>();
            panel.Configure();
            panel.SetLive(true);
            return panel;
        }

        [Fact]
        public void H1_GoLiveConnectsDefaultDriverOfflineStopsAndLostPortGivesNoPort()
        {
            using TestScene scene = new TestScene();
            using DriverStandIn driver = new DriverStandIn();
            NewProject(scene);
            Until(scene, SerialControllerStatus.Connected);
            Assert.Equal(driver.Port, Meta().LastSuccessfulPort);
            Assert.True(Arrives(scene, driver, "syncTime"));
            Assert.Equal(new[] { "hello", "deregAll", "syncTime" }, driver.Got("").Select(l => l.Split(',')[0]).Distinct());

            int deregs = driver.Got("deregAll").Length;
            ModeMaster master = Ui.Make<ModeMaster>();
            master.SetMaster(false);
            Assert.False(Comms.live);
            Assert.False(Comms.GetDefaultController().IsStarted);
            Assert.Equal(SerialControllerStatus.MasterNotLive, Meta().Status);
            Assert.True(SpinWait.SpinUntil(() => driver.Got("deregAll").Length == deregs + 1, 5000), string.Join("\n", driver.Lines));

            Ui.Make<HardwareMenuMaster>().HandleMasterToggleChanged(true);
            Until(scene, SerialControllerStatus.Connected);
            driver.Dispose();
            Until(scene, SerialControllerStatus.NoPort);
            Assert.False(Comms.GetDefaultController().IsStarted);
        }

        [Fact]
        public void H3_RenamingAndQueryEditReconnectOnTheQueriedPort()
        {
            using TestScene scene = new TestScene();
            NewProject(scene);
            EventsDispatcherManager.Instance.SetMode(EventsDispatcherManager.Mode.Hardware);
            SerialController c = Comms.GetDefaultController();
            HardwareMenuDriverDetails details = Ui.Make<HardwareMenuDriverDetails>();
            details.Configure(c);
            using DriverStandIn driver = new DriverStandIn();
            Until(scene, SerialControllerStatus.Connected);

            StudioStringInputField name = (StudioStringInputField)typeof(HardwareMenuDriverDetails).GetField("nameInputField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(details);
            StudioStringInputField query = (StudioStringInputField)typeof(HardwareMenuDriverDetails).GetField("queryInput", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(details);
            Type(scene, name, "Arm");
            Assert.Equal("Arm", Meta().Name);
            Type(scene, query, "nomatch");
            Until(scene, SerialControllerStatus.NoPort);
            Assert.False(c.IsStarted);
            Type(scene, query, driver.Port.Substring(8));
            Until(scene, SerialControllerStatus.Connected);
            Assert.Equal(driver.Port, c.Port);

            StudioUndo.Instance.Undo();
            Assert.Equal("nomatch", Meta().SearchQuery);
        }

        static void Type(TestScene scene, StudioStringInputField field, string text)
        {
            field.inputField.ActivateInputField();
            scene.Frames(1);
            field.inputField.text = text;
            scene.Frames(1);
            field.inputField.DeactivateInputField();
            scene.Frames(2);
        }

        [Fact]
        public void H6_LiveServoRegistersOnDriverAndPinCollisionIsRefused()
        {
            using TestScene scene = new TestScene();
            using DriverStandIn driver = new DriverStandIn();
            NewProject(scene);
            Until(scene, SerialControllerStatus.Connected);
            Servo servo = Spawn<Servo>(scene);
            GoLive(scene, servo);
            Assert.True(servo.live);
            Assert.True(Arrives(scene, driver, "regPinServo,"));

            using Ui.Events events = new Ui.Events();
            Servo twin = Spawn<Servo>(scene);
            Assert.Equal(servo.GetSerialIdentifier(), twin.GetSerialIdentifier());
            GoLive(scene, twin);
            Assert.False(twin.live);
            Assert.Contains(events.Of<UIEvent_ShowGenericModal>(), e => e.modalData.bodyText.Contains(servo.Name));
            scene.Frames(5);
            Assert.Single(driver.Got("regPinServo,"));
        }

        [Fact]
        public void H7_JogSliderSendsCurveToDriver()
        {
            using TestScene scene = new TestScene();
            using DriverStandIn driver = new DriverStandIn();
            NewProject(scene);
            Until(scene, SerialControllerStatus.Connected);
            Servo servo = Spawn<Servo>(scene);
            GoLive(scene, servo);
            Assert.True(Arrives(scene, driver, "regPinServo,"));

            MotorSliderViewCanvas slider = Ui.Make<MotorSliderViewCanvas>();
            slider.Show(servo);
            slider.HandleSlide(0.9f);
            Assert.True(Arrives(scene, driver, "curve," + servo.GetSerialIdentifier() + ","));
            string[] curve = driver.Got("curve,")[0].Split(',');
            Assert.Equal(System.Math.Round(0.9f * Command.MovementScale).ToString(), curve[7]);
        }

        [Fact]
        public void H8_SynchronizeStepperSendsSyncAndMarksSynced()
        {
            using TestScene scene = new TestScene();
            using DriverStandIn driver = new DriverStandIn();
            NewProject(scene);
            Until(scene, SerialControllerStatus.Connected);
            Stepper stepper = Spawn<Stepper>(scene);
            MotorStatusPanel panel = GoLive(scene, stepper);
            Assert.True(stepper.live);

            using Ui.Events events = new Ui.Events();
            panel.SynchronizeMotor();
            Assert.False(stepper.synchronized);
            UIEvent_BeginMotorSynchronization begin = Assert.Single(events.Of<UIEvent_BeginMotorSynchronization>());
            MotorSynchronizationPanel sync = Ui.Make<MotorSynchronizationPanel>();
            sync.Configure(stepper);
            sync.Step(25);
            Assert.True(Arrives(scene, driver, "syncMotor," + stepper.GetSerialIdentifier() + ",25"));
            sync.MarkComplete();
            Assert.True(stepper.synchronized);
            Assert.Single(events.Of<UIEvent_EndMotorSynchronization>());
        }

        [Fact]
        public void HandshakeWrongVersionListenOnlyAndTimeout()
        {
            using TestScene scene = new TestScene();
            NewProject(scene);
            SerialController c = Comms.GetDefaultController();
            using (DriverStandIn old = new DriverStandIn("0.3.9"))
            {
                Until(scene, SerialControllerStatus.BadVersion);
                Assert.Equal("0.3.9", Meta().DriverVersion);
                scene.Frames(10);
                Assert.Empty(old.Got("deregAll"));
                Comms.SetControllerLive(c, false);
            }
            Comms.SetControllerLive(c, true);
            using (DriverStandIn listen = new DriverStandIn(SerialCommsManager.DRIVER_VERSION + " listenOnly"))
            {
                Until(scene, SerialControllerStatus.NotAcceptingCommands);
                Assert.False(Meta().AcceptingCommands);
                Comms.StopController(c);
            }
            using (DriverStandIn mute = new DriverStandIn(exec: "sleep 60"))
            {
                Until(scene, SerialControllerStatus.WaitingForHandshake);
                Until(scene, SerialControllerStatus.HandshakeTimedOut);
                Assert.False(Meta().Disabled);
            }
        }
    }
}
