/*
 * Tests the hardware driver layer with no device attached. The tests cover adding, deleting and
 * undoing drivers, the live flags and how they survive a save, the status and log menus, serial
 * port search statuses, device error handling, and the Bezier curves that become serial commands.
 * Each test opens a disposable TestScene and starts a new project in hardware mode through
 * NewProject. It then drives UI components made with Ui.Make and reads results from the shared
 * SerialCommsManager singleton and the per-controller metadata that Meta returns. An EventLog only
 * holds events raised after it is created, so tests create one just before the actions they check.
 * Tests advance frames wherever the code defers work.
 */
using System;
using System.IO;
using System.Linq;
using BotTangoSerial;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using TMPro;
using UnityEngine;
using Xunit;

namespace JalveVio.Tests
{
    /// <summary>Driver jobs and rules that need no device on the line.</summary>
    public class DriverTests
    {
        static SerialCommsManager Comms => SerialCommsManager.Instance;

        /// <summary>
        /// Reads the metadata entry for the given controller, or for the current default controller
        /// when none is passed, so Meta() always follows whichever driver is default at the time of
        /// the call.
        /// </summary>
        static SerialControllerMetaData Meta(SerialController c = null) => Comms.controllerMetaData[c ?? Comms.GetDefaultController()];

        /// <summary>
        /// Hardware mode is set after the fresh project exists. The controller returned is that
        /// project's default driver, which the tests treat as the first entry of GetAllControllers.
        /// </summary>
        static SerialController NewProject(TestScene scene)
        {
            scene.NewProject();
            EventsDispatcherManager.Instance.SetMode(EventsDispatcherManager.Mode.Hardware);
            return Comms.GetDefaultController();
        }

        /// <summary>A search tick (every 0.5 s) later.</summary>
        static void Tick(TestScene scene)
        {
            scene.Frames(30);
        }

        /// <summary>
        /// GetComponentsInChildren skips inactive objects by default, so hidden labels never
        /// satisfy a Contains check on these texts.
        /// </summary>
        static string[] Texts(Component c) => c.GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text).ToArray();

        [Fact]
        public void AddDriverDeleteMovesEffectorsToDefaultUndoAndLastDriverStays()
        {
            using TestScene scene = new TestScene();
            SerialController first = NewProject(scene);
            Servo servo = scene.Spawn(new Servo());
            HardwareMenu menu = Ui.Make<HardwareMenu>();
            // Configure builds the menu and SetConfigure switches it to the view that holds the
            // driver details panel fetched further down.
            menu.Configure();
            menu.SetConfigure();
            // Created before CreateController so that the selection event raised by adding the
            // driver is recorded.
            EventLog events = new EventLog();
            menu.CreateController();
            // The new driver is appended after the default one, so index 1 is always the driver
            // just added.
            SerialController added = Comms.GetAllControllers()[1];
            Assert.Equal("New Driver", Meta(added).Name);
            Assert.Equal(added, events.Of<UIEvent_ControllerSelected>().Last().controller);
            Assert.Contains("New Driver", Texts(menu));

            // Registering the servo with the new driver gives the delete an effector that must be
            // moved elsewhere.
            servo.RegisterWithSerialController(added);
            HardwareMenuDriverDetails details = menu.GetComponentInChildren<HardwareMenuDriverDetails>();
            details.HandleDelete();
            // HandleDelete only raises a confirmation modal; calling its right-button action
            // performs the removal, after which the servo belongs to the remaining default driver.
            events.Of<UIEvent_ShowGenericModal>().Last().modalData.onButtonRightAction();
            Assert.Equal(new[] { first }, Comms.GetAllControllers());
            Assert.Equal(first, servo.serialController);
            Assert.Contains(servo, Meta(first).Effectors);

            // Undo puts the deleted driver back in its old place after the default one.
            StudioUndo.Instance.Undo();
            Assert.Equal(new[] { first, added }, Comms.GetAllControllers());

            // Deleting the default driver moves its parts to the driver that becomes the default.
            servo.RegisterWithSerialController(first);
            // Selecting the default driver through the event retargets the details panel, so the
            // next delete acts on the default rather than on the driver shown before.
            EventsManager.Instance.SendEvent(new UIEvent_ControllerSelected(first));
            details.HandleDelete();
            events.Of<UIEvent_ShowGenericModal>().Last().modalData.onButtonRightAction();
            Assert.Equal(added, servo.serialController);
            Assert.Contains(servo, Meta(added).Effectors);
            // The first undo brings back the default driver and the servo's registration. The
            // second undo reverts the driver creation from the start of the test, because the
            // earlier delete of the added driver was already undone.
            StudioUndo.Instance.Undo();
            Assert.Equal(new[] { first, added }, Comms.GetAllControllers());
            Assert.Contains(servo, Meta(first).Effectors);
            StudioUndo.Instance.Undo();
            Assert.Equal(new[] { first }, Comms.GetAllControllers());

            // With one driver left, the delete is refused with a modal titled Only Driver and the
            // controller count stays at one.
            details.HandleDelete();
            Assert.Equal("Only Driver", events.Of<UIEvent_ShowGenericModal>().Last().modalData.titleText);
            Assert.Single(Comms.GetAllControllers());
        }

        [Fact]
        public void DriverLiveToggleAndLiveOnLaunchFlagsAreSavedAndHonouredOnOpen()
        {
            using TestScene scene = new TestScene();
            SerialController c = NewProject(scene);
            HardwareMenuDriverDetails details = Ui.Make<HardwareMenuDriverDetails>();
            details.Configure(c);
            // Switching the driver off takes effect on the next search tick, which marks it
            // disabled and not live.
            details.HandleLiveToggle(false);
            Tick(scene);
            Assert.True(Meta(c).Disabled);
            Assert.Equal(SerialControllerStatus.ControllerNotLive, Meta(c).Status);
            // Switching it back on needs no tick: the status changes at once to NoPort because
            // there is no port to find.
            details.HandleLiveToggle(true);
            Assert.Equal(SerialControllerStatus.NoPort, Meta(c).Status);

            // The driver flag is set before the master flag, so the single undo reverts only the
            // master flag, and redo sets it false again.
            details.HandleDriverLiveOnLaunch(false);
            Ui.Make<HardwareMenuMaster>().HandleMasterLiveOnLaunch(false);
            StudioUndo.Instance.Undo();
            Assert.True(ProjectDefaults.Instance.defaults.liveOnLaunch);
            StudioUndo.Instance.Redo();
            Assert.False(ProjectDefaults.Instance.defaults.liveOnLaunch);

            string path = scene.PathTo("p.btngo");
            // Answer supplies the path the save dialog returns, so SerializeProject writes the
            // project there.
            TestScene.Answer(path);
            Assert.True(StudioSaveLoad.SerializeProject(true));
            StudioSaveLoad.ClearProject();
            NewProject(scene);
            // A fresh project starts live, so the false value read after opening can only come
            // from the saved flags.
            Assert.True(Comms.live);
            StudioSaveLoad.DeserializeProjectFromPath(path);
            scene.Frames(2);
            // Values are copied into locals before ClearProject because clearing resets the comms
            // state the asserts check.
            bool live = Comms.live;
            SerialControllerMetaData opened = Meta();
            StudioSaveLoad.ClearProject();
            Assert.False(live);
            Assert.False(opened.LiveOnLaunch);
            Assert.True(opened.Disabled);
        }

        [Fact]
        public void StatusMenuListsDriversWithMotorsAndJumpsToThem()
        {
            using TestScene scene = new TestScene();
            SerialController c = NewProject(scene);
            Servo servo = scene.Spawn(new Servo());
            // Clearing the selection first means the selection seen after SelectMotor can only
            // come from that call.
            StudioSelectionManager.Instance.PartSelectionSet.ClearSelection();
            HardwareMenu menu = Ui.Make<HardwareMenu>();
            menu.Configure();
            // One frame lets the menu build its driver and motor cells.
            scene.Frames(1);

            HardwareStatusMenuDriverCell cell = Assert.Single(menu.GetComponentsInChildren<HardwareStatusMenuDriverCell>());
            Assert.Contains("Default Driver", Texts(cell));
            HardwareStatusMenuMotorCell motor = Assert.Single(cell.GetComponentsInChildren<HardwareStatusMenuMotorCell>());
            Assert.Contains(servo.Name, Texts(motor));
            motor.SelectMotor();
            Assert.Equal(servo, StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected());

            // Created only now so that the single selection event counted below is the one
            // SelectDriver raises.
            EventLog events = new EventLog();
            // Switching the driver off from its status cell updates both the metadata and the
            // cell's label without waiting for a tick.
            cell.SetDriverLive(false);
            Assert.True(Meta(c).Disabled);
            Assert.Contains("OFF", Texts(cell));
            cell.SelectDriver();
            Assert.Equal(c, Assert.Single(events.Of<UIEvent_ControllerSelected>()).controller);
        }

        [Fact]
        public void LogShowsDriverMessagesAndSavesThem()
        {
            using TestScene scene = new TestScene();
            NewProject(scene);
            HardwareLogMenu log = Ui.Make<HardwareLogMenu>();
            log.Configure();
            // One cell is expected per stored log message.
            int shown = log.GetComponentsInChildren<HardwareLogCell>().Length;
            Assert.Equal(LogManager.Instance.logMessages.Count, shown);
            Comms.SetLive(false);
            // SetLive adds a log line; the frame gives the open menu time to show it.
            scene.Frames(1);
            Assert.Contains(Texts(log), t => t.Contains("Set master live: False"));

            string path = scene.PathTo("DriverLog.txt");
            TestScene.Answer(path);
            // SaveLog writes the messages to the answered path one per line, which is why
            // exact-line Contains checks work on the file.
            log.SaveLog();
            string[] lines = File.ReadAllLines(path);
            Assert.Contains("Comms Manager initialized as new", lines);
            Assert.Contains("Set master live: False", lines);
        }

        [Fact]
        public void PortSearchStatuses()
        {
            using TestScene scene = new TestScene();
            SerialController a = NewProject(scene);
            // A random six-character suffix keeps these port names apart from real devices and
            // from other runs, so only the links made here match a query.
            string id = "Q" + Guid.NewGuid().ToString("N").Substring(0, 6);
            // Both names share the id and differ only in the last letter, so a query on the bare
            // id hits both.
            string[] ports = { "/dev/ttyusbmodem" + id + "a", "/dev/ttyusbmodem" + id + "b" };
            try
            {
                // The log-only serial mode is set for this test and put back to REAL in the
                // finally block.
                Config.SerialMode = SerialMode.JUST_LOG;
                foreach (string port in ports)
                {
                    // The links in /dev point at the null device and give the port scan files it
                    // can find and open. Creating them needs a Unix host with write access to
                    // /dev.
                    File.CreateSymbolicLink(port, "/dev/null");
                }
                Tick(scene);
                // The default driver's query matches both links, which yields MultipleQueryHits
                // instead of a choice of one.
                Assert.Equal(SerialControllerStatus.MultipleQueryHits, Meta(a).Status);
                // Adding the a suffix to the query leaves one match, so after some frames the
                // driver connects to ports[0].
                Meta(a).SearchQuery = id + "a";
                Assert.True(scene.FramesUntil(() => Meta(a).Status == SerialControllerStatus.Connected));
                Assert.Equal(ports[0], a.Port);

                SerialController b = Comms.CreateController("B");
                // Try sets B's query and exact-path options, makes one open attempt and returns
                // the status it left. A null exact argument turns exact path off, and an empty
                // string turns it on with an empty path.
                SerialControllerStatus Try(string query, string exact = null)
                {
                    Meta(b).SearchQuery = query;
                    Meta(b).UseExactPath = exact != null;
                    Meta(b).SearchExactPath = exact ?? string.Empty;
                    Comms.AttemptOpenSerialController(b);
                    return Meta(b).Status;
                }
                // Expected statuses, in order: an empty query; the bare id while A holds a port; a
                // query with no matching link; an exact path already used by A; an empty exact
                // path; an exact path to no file; and last the free second link, which opens and
                // waits for its handshake.
                Assert.Equal(SerialControllerStatus.EmptyQuery, Try(""));
                Assert.Equal(SerialControllerStatus.CollidedQuery, Try(id));
                Assert.Equal(SerialControllerStatus.NoPort, Try("usbmodem" + id + "c"));
                Assert.Equal(SerialControllerStatus.CollidedController, Try("", ports[0]));
                Assert.Equal(SerialControllerStatus.BadExactPort, Try("", ""));
                Assert.Equal(SerialControllerStatus.NoPort, Try("", ports[0] + "x"));
                Assert.Equal(SerialControllerStatus.WaitingForHandshake, Try("", ports[1]));
                Assert.True(scene.FramesUntil(() => Meta(b).Status == SerialControllerStatus.Connected));

                // Removing A's link makes the next tick find no port, and A is stopped as well.
                File.Delete(ports[0]);
                Tick(scene);
                Assert.Equal(SerialControllerStatus.NoPort, Meta(a).Status);
                Assert.False(a.IsStarted);
            }
            finally
            {
                // Cleanup runs even when an assert fails. File.Delete does nothing for a path that
                // no longer exists, so deleting ports[0] a second time raises no error.
                Config.SerialMode = SerialMode.REAL;
                foreach (string port in ports)
                {
                    File.Delete(port);
                }
            }
        }

        [Fact]
        public void DeviceErrorsSetDriverNotLiveWithTheirReason()
        {
            using TestScene scene = new TestScene();
            SerialController c = NewProject(scene);
            EventLog events = new EventLog();
            // Fail clears Disabled before each error so the result shows only what that error set.
            // It counts modals first so that only a modal raised by this error is read, and it
            // returns that modal's body text, or null when none appeared.
            string Fail(Exception e, SerialControllerStatus status, bool disabled)
            {
                Meta(c).Disabled = false;
                int modals = events.Of<UIEvent_ShowGenericModal>().Count;
                Comms.OnError(c, e, true);
                scene.Frames(1);
                Assert.Equal((status, disabled), (Meta(c).Status, Meta(c).Disabled));
                return events.Of<UIEvent_ShowGenericModal>().Skip(modals).SingleOrDefault()?.modalData.bodyText;
            }
            // Known device codes become readable text, an unknown code is echoed with a trailing
            // period, and an access-denied message is treated as a busy port. Other exceptions
            // fall back to MiscError with their message. Each of these cases disables the driver.
            Assert.Contains("Already registered effector on given pin", Fail(new SerialDeviceException("errServoCollision,3"), SerialControllerStatus.CantOpenPort, true));
            Assert.Contains("No registered effector on given pin", Fail(new SerialDeviceException("errNoServoOnPin"), SerialControllerStatus.CantOpenPort, true));
            Assert.Contains("errWhatever.", Fail(new SerialDeviceException("errWhatever"), SerialControllerStatus.CantOpenPort, true));
            Assert.Contains("busy", Fail(new SerialDeviceException("Access is denied"), SerialControllerStatus.PortIsBusy, true));
            Assert.Contains("Command not recieved", Fail(new CommandUndeliverableException(null, "lost"), SerialControllerStatus.CommandUndelivered, true));
            Assert.Contains("odd", Fail(new InvalidOperationException("odd"), SerialControllerStatus.MiscError, true));
            // A device reset and a handshake timeout leave the driver enabled and raise no modal,
            // so Fail returns null for both.
            Assert.Null(Fail(new DeviceResetException(), SerialControllerStatus.Resetting, false));
            Assert.Null(Fail(new HandshakeTimeoutException(), SerialControllerStatus.HandshakeTimedOut, false));
        }

        [Fact]
        public void BezierEvaluatesBisectsAndBecomesCurveCommand()
        {
            // This ease curve runs from (0,0) to (1,1) with flat handles 0.25 in from each end.
            // Times outside the range clamp, so -1 gives 0 and 2 gives 1. The symmetric handles
            // give exactly 0.5 at the middle and pull 0.2 below the diagonal and 0.8 above it.
            BezierCurve ease = new BezierCurve(new BotTangoSerial.Point(0, 0), new BotTangoSerial.Point(0.25f, 0), new BotTangoSerial.Point(1, 1), new BotTangoSerial.Point(-0.25f, 0));
            Assert.Equal(0f, ease.Evaluate(-1), 4);
            Assert.Equal(0.5f, ease.Evaluate(0.5f), 4);
            Assert.Equal(1f, ease.Evaluate(2), 4);
            Assert.True(ease.Evaluate(0.2f) < 0.2f && ease.Evaluate(0.8f) > 0.8f);
            // Read as offsets from their endpoints, these handles sit a third and two thirds of
            // the way from (2,0.2) to (5,0.8). That makes the curve a straight line, so x=3 gives
            // 0.2 + (1/3)*0.6 = 0.4.
            BezierCurve line = new BezierCurve(new BotTangoSerial.Point(2, 0.2f), new BotTangoSerial.Point(1, 0.2f), new BotTangoSerial.Point(5, 0.8f), new BotTangoSerial.Point(-1, -0.2f));
            Assert.Equal(0.4f, line.Evaluate(3), 4);
            // When start and end share time 1, evaluating at that time returns the end value 0.7.
            Assert.Equal(0.7f, new BezierCurve(new BotTangoSerial.Point(1, 0), new BotTangoSerial.Point(0, 0), new BotTangoSerial.Point(1, 0.7f), new BotTangoSerial.Point(0, 0)).Evaluate(1), 4);

            // Bisecting at 0.3 must end the left half at time 0.3 and join both halves at the same
            // value. Each half must also follow the original curve to three places on its side of
            // the cut.
            ease.Bisect(0.3f, out BezierCurve left, out BezierCurve right);
            Assert.Equal(0.3f, left.EndTime, 4);
            Assert.Equal(left.End.Y, right.Start.Y);
            foreach (float x in new[] { 0.05f, 0.2f, 0.3f })
            {
                Assert.Equal(ease.Evaluate(x), left.Evaluate(x), 3);
            }
            foreach (float x in new[] { 0.3f, 0.6f, 0.95f })
            {
                Assert.Equal(ease.Evaluate(x), right.Evaluate(x), 3);
            }

            // After the clone to milliseconds with 1000 passed in, the handle times 0.25 and -0.25
            // appear as 250 and -250 in the curve command for identifier 7.
            ISerialCurve ms = ease.CloneWithMSRelativeToStartTime(1000);
            Assert.Equal("curve,7,1000,1000,0,250,0,8192,-250,0", ms.GetSetCurveCommand(null, "7", true).Raw);
        }
    }
}
