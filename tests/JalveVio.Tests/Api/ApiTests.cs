/*
 * Exercises the API server end to end. Each test builds a TestScene, starts the server through the
 * Api helper, and checks HTTP status codes and JSON fields against animation, mode and hardware
 * state. Helpers add clips, switch to Animate mode and probe whether a port still accepts TCP
 * connections. The tests cover the port field and toggle lifecycle, the read endpoints, PUT
 * /PlaybackState/ control, POST /Stop/ and requests that are refused.
 */
using System.Net.Sockets;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static JalveVio.Bottango.UI.EventsDispatcherManager;

namespace JalveVio.Tests
{
    public class ApiTests
    {
        /// <summary>
        /// Returns true when a loopback TCP connect throws, which the tests read as the server
        /// having let go of the port; a successful connection is closed at once by the using.
        /// </summary>
        static bool Refused(int port)
        {
            try
            {
                using TcpClient client = new TcpClient("127.0.0.1", port);
                return false;
            }
            catch (SocketException)
            {
                return true;
            }
        }

        static AnimationManager Anim => AnimationManager.Instance;

        /// <summary>
        /// The clip's timing works out as 30 frames per second: later asserts read 100 frames as
        /// 3333 ms and 2000 ms as frame 60. One frame is run so the added clip is registered before
        /// the next request.
        /// </summary>
        static BotAnimationClip AddClip(TestScene scene, string name, int frames = 100)
        {
            BotAnimationClip clip = new BotAnimationClip(30, frames, name);
            Anim.AddAnimationClip(clip);
            scene.Frames(1);
            return clip;
        }

        static void Animate(TestScene scene)
        {
            // Several endpoints answer 422 outside Animate mode, so tests switch modes before
            // querying; the extra frame lets the mode change take effect.
            EventsDispatcherManager.Instance.SetMode(Mode.Animate);
            scene.Frames(1);
        }

        [Fact]
        public void ServerStartsOnTypedPortMovesToANewPortAndStops()
        {
            using TestScene scene = new TestScene();
            // Child 0 of the status indicator is the light: hidden while the server is off, shown
            // while it is live.
            GameObject light = scene.root.GetComponentInChildren<APIStatusIndicator>().transform.GetChild(0).gameObject;
            Image image = light.GetComponent<Image>();
            Assert.False(light.activeSelf);
            Api api = new Api(scene).Live();
            // Going live also stores the typed port in the project defaults.
            Assert.Equal(api.port, ProjectDefaults.Instance.defaults.apiPort);
            Assert.True(light.activeSelf);
            Assert.Equal(200, api.Send("GET", "/CanAnimate/").code);
            // A handled request darkens the light (red channel below 0.3), and afterwards it
            // returns to gray.
            Assert.True(scene.FramesUntil(() => image.color.r < 0.3f, 2));
            Assert.True(scene.FramesUntil(() => image.color == Color.gray, 2));

            // Typing a new port while live moves the server: the toggle stays on, the old port
            // refuses connections and the new one answers.
            int old = api.port;
            api.port = Api.FreePort();
            scene.Type(api.portField, api.port.ToString());
            Assert.True(api.toggle.isOn && APIManager.Instance.ServerLive);
            Assert.True(Refused(old));
            Assert.Equal(200, api.Send("GET", "/Animations/").code);

            // Clicking the toggle again stops the server, frees the port and hides the light.
            api.toggle.OnPointerClick(null);
            Assert.False(APIManager.Instance.ServerLive);
            Assert.True(Refused(api.port));
            Assert.False(light.activeSelf);
        }

        [Fact]
        public void PortIsClampedStartFailureTurnsToggleOffAndFileOpeningCloses()
        {
            using TestScene scene = new TestScene();
            Api api = new Api(scene);
            // Typed ports are clamped into 49152–65535 and stored in project defaults without
            // starting the server: 80 becomes 49152 and 70000 becomes 65535.
            scene.Type(api.portField, "80");
            Assert.Equal(49152, ProjectDefaults.Instance.defaults.apiPort);
            scene.Type(api.portField, "70000");
            Assert.Equal(65535, ProjectDefaults.Instance.defaults.apiPort);
            Assert.False(APIManager.Instance.ServerLive);

            // The log is created before the failing start so that it captures the modal event
            // raised by the failure.
            EventLog recorder = new EventLog();
            int busy = Api.FreePort();
            // A listener holding the typed port makes the server's start fail; the toggle is
            // turned back off and a generic modal is shown.
            TcpListener blocker = new TcpListener(System.Net.IPAddress.Loopback, busy);
            blocker.Start();
            try
            {
                scene.Type(api.portField, busy.ToString());
                api.toggle.OnPointerClick(null);
                Assert.False(APIManager.Instance.ServerLive);
                Assert.False(api.toggle.isOn);
                Assert.Contains(recorder.events, e => e is UIEvent_ShowGenericModal);
            }
            finally
            {
                // The finally block releases the blocking port even when an assertion above fails,
                // so Live can pick ports freely afterwards.
                blocker.Stop();
            }

            api.Live();
            int port = api.port;
            // Stopping and starting again on the same port still serves requests.
            api.toggle.OnPointerClick(null);
            api.toggle.OnPointerClick(null);
            Assert.Equal(200, api.Send("GET", "/CanAnimate/").code);
            // Clearing for file opening stops the server, and the port is free after one frame.
            EventsManager.Instance.SendEvent(new UIEvent_ClearForFileOpening());
            scene.Frames(1);
            Assert.False(APIManager.Instance.ServerLive);
            Assert.True(Refused(port));
        }

        [Fact]
        public void CanAnimateFollowsTheMode()
        {
            using TestScene scene = new TestScene();
            Api api = new Api(scene).Live();
            // canAnimate is false before the mode switch, true in Animate and false again in
            // Hardware.
            Assert.False((bool)api.Get("/CanAnimate/")["canAnimate"]);
            Animate(scene);
            Assert.True((bool)api.Get("/CanAnimate/")["canAnimate"]);
            EventsDispatcherManager.Instance.SetMode(Mode.Hardware);
            scene.Frames(1);
            Assert.False((bool)api.Get("/CanAnimate/")["canAnimate"]);
        }

        [Fact]
        public void AnimationsListsClipNamesInOrder()
        {
            using TestScene scene = new TestScene();
            Api api = new Api(scene).Live();
            AddClip(scene, "Wave");
            AddClip(scene, "Bow");
            // The default clip comes first, then the added clips in the order they were added.
            Assert.Equal(new[] { "Default Animation", "Wave", "Bow" }, api.Get("/Animations/")["animations"].ToObject<string[]>());
        }

        [Fact]
        public void SelectedAnimationGivesIndexAndNameOnlyInAnimateMode()
        {
            using TestScene scene = new TestScene();
            Api api = new Api(scene).Live();
            BotAnimationClip wave = AddClip(scene, "Wave");
            AddClip(scene, "Bow");
            Anim.SelectAnimationClip(wave);
            // Outside Animate mode the endpoint answers 422 even though a clip is selected.
            Assert.Equal(422, api.Send("GET", "/Animations/Selected/").code);
            Animate(scene);
            JObject selected = api.Get("/Animations/Selected/");
            // The index counts the default clip, so Wave, the first added clip, is index 1.
            Assert.Equal(1, (int)selected["selectedAnimationIndex"]);
            Assert.Equal("Wave", (string)selected["selectedAnimationName"]);
        }

        [Fact]
        public void PlaybackStateReportsClipPlayAndEffectors()
        {
            using TestScene scene = new TestScene();
            Api api = new Api(scene).Live();
            scene.NewProject();
            Servo servo = scene.Spawn(new Servo());
            AudioManager.Instance.AddMediaFromPath(new MediaPath(scene.Wav("beep.wav", 0.05f)));
            Assert.True(scene.FramesUntil(() => AudioManager.Instance.GetAllAudioEffectors().Count == 1));
            // With the audio effector enabled for hardware play, the response lists two effectors:
            // the servo first and the "beep" audio effector second.
            AudioManager.Instance.GetAllAudioEffectors()[0].EnablePlayOnHardware();
            AddClip(scene, "Wave");
            // PlaybackState is also refused with 422 outside Animate mode.
            Assert.Equal(422, api.Send("GET", "/PlaybackState/").code);
            Animate(scene);
            Anim.animationPlayer.StartPlay();
            Assert.True(scene.FramesUntil(() => Anim.animationPlayer.Playing));

            JObject state = api.Get("/PlaybackState/");
            Assert.Equal(1, (int)state["selectedAnimationIndex"]);
            Assert.Equal("Wave", (string)state["selectedAnimationName"]);
            Assert.True((bool)state["isPlaying"]);
            // 100 frames at 30 per second are 100 / 30 × 1000 ≈ 3333 ms.
            Assert.Equal(3333, (double)state["durationInMS"]);
            JArray effectors = (JArray)state["effectors"];
            Assert.Equal(2, effectors.Count);
            Assert.Equal("beep", (string)effectors[1]["name"]);
            Assert.Equal("Default Driver", (string)effectors[1]["driverName"]);
            // The audio effector's driver is reported as not live, under the key driverLiver.
            Assert.False((bool)effectors[1]["driverLiver"]);
            JObject effector = (JObject)effectors[0];
            Assert.Equal(servo.Name, (string)effector["name"]);
            Assert.Equal(SerialCommsManager.Instance.GetControllerForHardwareEffector(servo).Name, (string)effector["driverName"]);
            // An unmoved servo sits at movement 0.5, and its signal is that fraction of the way
            // from min to max signal, rounded to an int.
            Assert.Equal(0.5, (double)effector["movement"]);
            Assert.Equal(Mathf.RoundToInt(Mathf.Lerp(servo.GetMinSignal(), servo.GetMaxSignal(), 0.5f)), (int)effector["signal"]);
        }

        [Fact]
        public void PutPlaybackStateSelectsPlaysSeeksAndStops()
        {
            using TestScene scene = new TestScene();
            Api api = new Api(scene).Live();
            BotAnimationClip first = Anim.selectedAnimationClip;
            BotAnimationClip wave = AddClip(scene, "Wave");
            // The first clip is selected again so that the PUT has to switch to Wave by name.
            Anim.SelectAnimationClip(first);
            Animate(scene);

            // PUT answers 202, and the change lands on later frames, which is why each check waits
            // with FramesUntil.
            Assert.Equal(202, api.Send("PUT", "/PlaybackState/", "{\"selectedAnimationName\":\"Wave\",\"isPlaying\":true}").code);
            Assert.True(scene.FramesUntil(() => Anim.animationPlayer.Playing));
            Assert.Same(wave, Anim.selectedAnimationClip);

            Assert.Equal(202, api.Send("PUT", "/PlaybackState/", "{\"isPlaying\":false}").code);
            Assert.True(scene.FramesUntil(() => !Anim.animationPlayer.Playing));

            // 2000 ms at 30 frames per second is frame 60.
            Assert.Equal(202, api.Send("PUT", "/PlaybackState/", "{\"selectedAnimationIndex\":0,\"playbackTimeInMS\":2000}").code);
            Assert.True(scene.FramesUntil(() => Anim.selectedAnimationClip == first && Anim.animationPlayer.selectedFrame == 60));

            // 99999 ms would be frame 3000, which lies past the 100-frame clip, so the playhead
            // stops at durationInFrames.
            Assert.Equal(202, api.Send("PUT", "/PlaybackState/", "{\"playbackTimeInMS\":99999}").code);
            Assert.True(scene.FramesUntil(() => Anim.animationPlayer.selectedFrame == first.durationInFrames));
        }

        [Fact]
        public void SeekWithPlayKeepsPlaying()
        {
            using TestScene scene = new TestScene();
            Api api = new Api(scene).Live();
            scene.NewProject();
            Animate(scene);
            // 500 ms seeks to frame 15; with play also requested the playhead moves past 15 and
            // keeps playing.
            Assert.Equal(202, api.Send("PUT", "/PlaybackState/", "{\"playbackTimeInMS\":500,\"isPlaying\":true}").code);
            Assert.True(scene.FramesUntil(() => Anim.animationPlayer.selectedFrame > 15));
            Assert.True(Anim.animationPlayer.Playing);
        }

        [Fact]
        public void StopTakesHardwareOffline()
        {
            using TestScene scene = new TestScene();
            Api api = new Api(scene).Live();
            scene.NewProject();
            Assert.True(SerialCommsManager.Instance.live);
            using TcpClient bare = new TcpClient("127.0.0.1", api.port);
            bare.GetStream().Write(System.Text.Encoding.ASCII.GetBytes("POST /Stop/ HTTP/1.1\r\nHost: 127.0.0.1:" + api.port + "\r\n\r\n"));
            Assert.True(scene.FramesUntil(() => bare.Available > 0));
            Assert.Equal(202, api.Send("POST", "/Stop/").code);
            Assert.True(scene.FramesUntil(() => !SerialCommsManager.Instance.live));
        }

        [Fact]
        public void BadRequestsAreRefusedAndChangeNothing()
        {
            using TestScene scene = new TestScene();
            Api api = new Api(scene).Live();
            scene.NewProject();
            BotAnimationClip first = Anim.selectedAnimationClip;
            AddClip(scene, "Wave");
            // Two clips share the name Wave, so a lookup by that name is ambiguous and is refused
            // below.
            AddClip(scene, "Wave");
            Anim.SelectAnimationClip(first);
            Animate(scene);

            Assert.Equal(404, api.Send("GET", "/Nope/").code);
            // Paths must match exactly, including case and the trailing slash.
            Assert.Equal(404, api.Send("GET", "/Stop").code);
            Assert.Equal(404, api.Send("GET", "/canimate/").code);
            // A missing or unparsable body is 400. Well-formed JSON with an unknown or ambiguous
            // name, an index outside 0..2 (three clips), a wrongly typed value or an unknown key
            // is 422.
            Assert.Equal(400, api.Send("PUT", "/PlaybackState/").code);
            Assert.Equal(400, api.Send("PUT", "/PlaybackState/", "not json").code);
            foreach (string body in new[]
            {
                "{\"selectedAnimationName\":\"Missing\"}",
                "{\"selectedAnimationName\":\"Wave\"}",
                "{\"selectedAnimationIndex\":3}",
                "{\"selectedAnimationIndex\":-1}",
                "{\"selectedAnimationIndex\":\"x\"}",
                "{\"isPlaying\":\"maybe\"}",
                "{\"playbackTimeInMS\":\"soon\"}",
                "{\"other\":1}",
            })
            {
                Assert.Equal(422, api.Send("PUT", "/PlaybackState/", body).code);
            }
            // After all the refusals nothing has changed: hardware is live, the server answers,
            // the first clip is selected and the player is stopped at frame 0.
            Assert.True(SerialCommsManager.Instance.live);
            Assert.Equal(200, api.Send("GET", "/CanAnimate/").code);
            Assert.Same(first, Anim.selectedAnimationClip);
            Assert.False(Anim.animationPlayer.Playing);
            Assert.Equal(0, Anim.animationPlayer.selectedFrame);
        }
    }
}
