/*
 * Checks audio import, relinking, refreshing, deleting, keyframing, playback and the hardware
 * trigger. Each test builds its own TestScene and PlayRig, then drives the media menu and timeline
 * as a user would. The helpers share a pattern. Menu wires a media menu from bare GameObjects.
 * Import feeds a path through TestScene.Answer and waits for AudioManager's effector list to grow.
 * Rows lists the spawned audio rows. PlaceAudio keys an effector at a frame of the selected clip.
 * An EventLog is created before the actions a test counts, and Modal reads the latest generic
 * modal it saw.
 */
using System.Collections.Generic;
using System.IO;
using BotTangoSerial;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using TMPro;
using UnityEngine;
using Xunit;

namespace JalveVio.Tests
{
    public class AudioTests
    {
        /// <summary>The media menu with its audio row template.</summary>
        static MediaMenu Menu(TestScene scene)
        {
            // The holder stays inactive while its private fields are set, because Unity holds back
            // Awake and OnEnable on an inactive object until activation, when the references
            // already exist.
            GameObject holder = Fields.Child(scene.root, "Media Menu", true);
            holder.SetActive(false);
            MediaMenu menu = holder.AddComponent<MediaMenu>();
            // The row becomes the audio template. It is named "Audio Row" so Rows can tell it
            // apart from the rows the menu spawns from it.
            GameObject row = Fields.Child(holder, "Audio Row", true);
            MediaSubcell cell = row.AddComponent<MediaSubcell>();
            Fields.Set(cell, "titleText", Fields.Child(row, "Title", true).AddComponent<TextMeshProUGUI>());
            Fields.Set(cell, "pathText", Fields.Child(row, "Path", true).AddComponent<TextMeshProUGUI>());
            Fields.Set(menu, "audioTrackSubcellTemplate", row);
            Fields.Set(menu, "customModelSubcellTemplate", Fields.Child(holder, "Model Row", true));
            Fields.Set(menu, "noAudioWarning", Fields.Child(holder, "No Audio"));
            Fields.Set(menu, "noModelsWarning", Fields.Child(holder, "No Models"));
            holder.SetActive(true);
            // Configure is called only after activation and after every template and warning field
            // is set.
            menu.Configure();
            return menu;
        }

        static BotAudioEffector Import(TestScene scene, MediaMenu menu, string path)
        {
            // The count before the import is the index a new effector gets. Reading that index
            // returns the effector just added, not an earlier one.
            int before = AudioManager.Instance.audioEffectors.Count;
            // The path is handed to TestScene.Answer before AddAudioTrack runs, which is how the
            // import gets its file here.
            TestScene.Answer(path);
            menu.AddAudioTrack();
            // Waits up to about half a second. A refused import never grows the list, so the
            // helper then returns null, and tests use that to assert refusals.
            scene.FramesUntil(() => AudioManager.Instance.audioEffectors.Count > before, 0.5f);
            return AudioManager.Instance.audioEffectors.Count > before ? AudioManager.Instance.audioEffectors[before] : null;
        }

        static List<MediaSubcell> Rows(MediaMenu menu)
        {
            List<MediaSubcell> rows = new List<MediaSubcell>(menu.GetComponentsInChildren<MediaSubcell>());
            // GetComponentsInChildren also finds the template row, so it is dropped. An empty
            // result means no imported rows.
            rows.RemoveAll(r => r.gameObject.name == "Audio Row");
            return rows;
        }

        static AudioKeyframe PlaceAudio(BotAudioEffector effector, int frame)
        {
            // Reuses the effector's track in the selected clip if one exists. Otherwise it creates
            // a track and registers it, so repeated calls for the same clip share one track.
            BotAnimationTrack track = PlayRig.Anim.selectedAnimationClip.GetAnimationTrackForAnimatable(effector);
            if (track == null)
            {
                track = effector.CreateNewTrack(PlayRig.Anim.selectedAnimationClip);
                PlayRig.Anim.AddTrack(track);
            }
            // The cell is never parented or activated. Only its animationTrack field is set, which
            // is all HandleAddKeyframeClicked uses here.
            GameObject row = new GameObject("Audio Track Cell");
            row.SetActive(false);
            AnimationTrackCellAudio cell = row.AddComponent<AnimationTrackCellAudio>();
            Fields.Set(cell, "animationTrack", track);
            // The playhead is moved first because the keyframe goes in at the playhead. The cast
            // assumes a keyframe exists at that frame afterwards.
            EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime(frame));
            cell.HandleAddKeyframeClicked();
            return (AudioKeyframe)track.GetKeyframeFromFrame(frame);
        }

        static GenericModalData Modal(EventLog events)
        {
            return events.Last<UIEvent_ShowGenericModal>().modalData;
        }

        [Fact]
        public void ImportingAWavMakesAnAudioTrackOfItsLength()
        {
            using TestScene scene = new TestScene();
            PlayRig rig = new PlayRig(scene);
            MediaMenu menu = Menu(scene);
            // Switches from the Animate mode PlayRig set to Media mode before the import and the
            // later undo.
            EventsDispatcherManager.Instance.SetMode(EventsDispatcherManager.Mode.Media);
            EventLog events = new EventLog();

            BotAudioEffector effector = Import(scene, menu, scene.Wav("voice.wav", 0.75f));

            Assert.NotNull(effector);
            // The third argument is decimal precision, so 0.75 must match to three places for both
            // the effector and its clip.
            Assert.Equal(0.75f, effector.length, 3);
            Assert.Equal(0.75f, effector.audioSource.clip.length, 3);
            Assert.Same(effector, events.Last<UIEvent_AudioEffectorAdded>().audioEffector);
            MediaSubcell row = Assert.Single(Rows(menu));
            Assert.Equal("voice.wav", Fields.Get<TextMeshProUGUI>(row, "titleText").text);

            // One undo reverses the whole import. A single frame is enough for the row to go.
            StudioUndo.Instance.Undo();
            scene.Frames(1);
            Assert.Empty(AudioManager.Instance.audioEffectors);
            Assert.Empty(Rows(menu));
        }

        [Fact]
        public void ImportRefusesWrongExtensionBadDataMissingFileAndDuplicates()
        {
            using TestScene scene = new TestScene();
            PlayRig rig = new PlayRig(scene);
            MediaMenu menu = Menu(scene);
            EventLog events = new EventLog();
            string wav = scene.Wav("a.wav", 0.5f);
            // The copy holds valid wave data, so only its .mp3 extension can cause the refusal.
            File.Copy(wav, scene.PathTo("a.mp3"));
            // The name ends in .wav but the content is plain text, which reaches the parse check
            // instead of the extension check.
            File.WriteAllText(scene.PathTo("noise.wav"), "not audio at all");

            Assert.Null(Import(scene, menu, scene.PathTo("a.mp3")));
            Assert.Contains(".OGG or .WAV", Modal(events).bodyText);
            Assert.Null(Import(scene, menu, scene.PathTo("noise.wav")));
            Assert.StartsWith("Cannot parse audio file", Modal(events).bodyText);
            // gone.wav is never written, which exercises the missing-file branch.
            Assert.Null(Import(scene, menu, scene.PathTo("gone.wav")));
            Assert.StartsWith("Unable to locate audio file", Modal(events).bodyText);
            Assert.NotNull(Import(scene, menu, wav));
            // The same path imported again is refused. The counts below show the earlier failures
            // added nothing either.
            Assert.Null(Import(scene, menu, wav));
            Assert.Equal("Audio Track Already Exists", Modal(events).titleText);
            Assert.Single(AudioManager.Instance.audioEffectors);
            Assert.Single(Rows(menu));
        }

        [Fact]
        public void RelinkRefreshAndRemoveAnAudioFile()
        {
            using TestScene scene = new TestScene();
            PlayRig rig = new PlayRig(scene);
            MediaMenu menu = Menu(scene);
            BotAudioEffector effector = Import(scene, menu, scene.Wav("short.wav", 0.5f));
            // The 30-frame key is kept so the relink can be checked to update an existing
            // keyframe's length.
            AudioKeyframe key = PlaceAudio(effector, 30);
            PlayRig.Anim.AddAnimationClip(new BotAnimationClip(30, 90, "Other"));
            // Keys the effector again after the new clip is added, so it has a track in both
            // clips. The delete and undo checks loop over every clip.
            PlaceAudio(effector, 0);
            EventLog events = new EventLog();
            string longer = scene.Wav("long.wav", 1.25f);

            // The relink reads its new path from the same answer mechanism as Import.
            TestScene.Answer(longer);
            Rows(menu)[0].HandlePathChangeClick();
            scene.Frames(2);
            Assert.Equal(longer, effector.mediaPath.GetPath(true));
            Assert.Equal(1.25f, effector.length, 3);
            Assert.Equal(1.25f, key.length, 3);
            Assert.Equal(1, events.Count<UIEvent_MediaPathChanged>());
            // Index 1 is the path text, since Menu created the Title child before the Path child.
            Assert.Equal(longer, Rows(menu)[0].GetComponentsInChildren<TextMeshProUGUI>()[1].text);

            AudioSource source = effector.audioSource;
            Rows(menu)[0].HandleRefresh();
            scene.Frames(2);
            Assert.Equal(2, events.Count<UIEvent_MediaPathChanged>());
            // A refresh replaces the AudioSource instance and sends a second path-changed event.
            Assert.NotSame(source, effector.audioSource);

            // Delete only opens a confirmation modal. The effector survives until the modal's
            // right-button action runs.
            Rows(menu)[0].HandleDelete();
            Assert.Single(AudioManager.Instance.audioEffectors);
            Modal(events).onButtonRightAction();
            scene.Frames(1);
            Assert.Empty(AudioManager.Instance.audioEffectors);
            Assert.Empty(Rows(menu));
            // Uses == rather than Assert.Null because Unity's overloaded equality reports a
            // destroyed object as null while the reference itself stays set.
            Assert.True(effector.audioSource == null);
            foreach (BotAnimationClip clip in PlayRig.Anim.animationClips)
            {
                Assert.Null(clip.GetAnimationTrackForAnimatable(effector));
            }

            // Media mode is set again before undoing the delete, which must bring back the same
            // effector instance, its row and its track in every clip.
            EventsDispatcherManager.Instance.SetMode(EventsDispatcherManager.Mode.Media);
            StudioUndo.Instance.Undo();
            scene.Frames(2);
            Assert.Same(effector, Assert.Single(AudioManager.Instance.audioEffectors));
            Assert.Single(Rows(menu));
            Assert.All(PlayRig.Anim.animationClips, clip => Assert.NotNull(clip.GetAnimationTrackForAnimatable(effector)));
        }

        [Fact]
        public void AudioKeyframeIsPlacedAtThePlayheadOnce()
        {
            using TestScene scene = new TestScene();
            PlayRig rig = new PlayRig(scene);
            BotAudioEffector effector = Import(scene, Menu(scene), scene.Wav("a.wav", 0.6f));

            AudioKeyframe key = PlaceAudio(effector, 45);
            Assert.Equal(45, key.Frame);
            // The keyframe takes the imported clip's 0.6-second length.
            Assert.Equal(0.6f, key.length, 3);
            // A second placement at the same frame adds nothing, leaving one keyframe and one
            // curve.
            PlaceAudio(effector, 45);
            BotAnimationTrack track = PlayRig.Anim.selectedAnimationClip.GetAnimationTrackForAnimatable(effector);
            Assert.Single(track.keyframes);
            // At 30 frames per second, frame 45 is 1.5 seconds, so the curve starts at 1500 ms.
            Assert.Equal(1500, ((AudioMovementCurve)Assert.Single(track.GetAllCurves())).startTimeInMS);

            // One undo empties the track, since the duplicate placement made no undo step.
            StudioUndo.Instance.Undo();
            Assert.Empty(track.keyframes);
        }

        [Fact]
        public void AudioSoundsWhileScrubbingAndPlaying()
        {
            using TestScene scene = new TestScene();
            PlayRig rig = new PlayRig(scene);
            BotAudioEffector effector = Import(scene, Menu(scene), scene.Wav("a.wav", 0.5f));
            // Frame 30 puts the 0.5-second sound between 1.0 and 1.5 seconds.
            PlaceAudio(effector, 30);
            PlayRig.Anim.selectedAnimationClip.durationInFrames = 60;
            PlayRig.Player.workAreaEnd = 60;
            AudioSource source = effector.audioSource;

            // Scrubbing to 1.2 seconds lands 0.2 seconds into the sound, so the source plays from
            // there.
            EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime(1.2f, true, true));
            Assert.True(source.isPlaying);
            Assert.Equal(0.2f, source.time, 1);
            // Only 0.3 seconds of sound is left, so the source must go quiet within the one-second
            // wait.
            Assert.True(rig.Until(() => !source.isPlaying, 1));
            EventsManager.Instance.SendEvent(new UIEvent_ScrubDragEnded());
            // After the drag ends, moving to 0.5 seconds, before the sound starts, leaves it
            // silent.
            EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime(0.5f, true));
            Assert.False(source.isPlaying);

            rig.tools.HandlePlayClicked();
            // Playing from 0.5 seconds starts the sound once playtime reaches about 1.0, near the
            // start of the clip.
            Assert.True(rig.Until(() => source.isPlaying, 2));
            Assert.True(PlayRig.Player.GetCurrentPlaytime() >= 0.99f);
            Assert.True(source.time < 0.1f);
            // A second click pauses, and the sound stops at once.
            rig.tools.HandlePlayClicked();
            Assert.False(source.isPlaying);
        }

        [Fact]
        public void AudioOnHardwareQueuesATriggerAtItsStart()
        {
            using TestScene scene = new TestScene();
            PlayRig rig = new PlayRig(scene);
            BotAudioEffector effector = Import(scene, Menu(scene), scene.Wav("a.wav", 0.5f));
            // Frame 15 is 0.5 seconds into the clip, which the timing window below relies on.
            PlaceAudio(effector, 15);
            PlayRig.Anim.selectedAnimationClip.durationInFrames = 30;
            PlayRig.Player.workAreaEnd = 30;
            // The identifier becomes the trigger name in both serial commands.
            effector.userSetIdentifier = "song";
            effector.EnablePlayOnHardware();
            SerialController controller = SerialCommsManager.Instance.GetDefaultController();
            Assert.Same(controller, effector.serialController);

            GameObject row = new GameObject("Audio Status Cell");
            HardwareStatusMenuAudioCell cell = row.AddComponent<HardwareStatusMenuAudioCell>();
            Fields.Set(cell, "audioEffector", effector);
            // Live is switched on through the hardware status cell.
            cell.SetLive(true);
            Assert.True(effector.live);

            EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime(0));
            rig.Settle();
            // Taken just before play, so the trigger's time field can be measured from it.
            long now = SerialTime.Now;
            rig.tools.HandlePlayClicked();
            List<string> sent = new List<string>();
            // Drains every queued command in order until the controller returns null.
            for (Command c = controller.GetNextCommand(); c != null; c = controller.GetNextCommand())
            {
                sent.Add(c.Raw);
            }
            // Registering the trigger event must be the first command sent.
            Assert.Equal("regTriggerEvent,song", sent[0]);
            string[] trigger = Assert.Single(sent, s => s.StartsWith("trigger,")).Split(',');
            Assert.Equal("song", trigger[1]);
            // The third field minus the start time must land near the 500 ms that frame 15
            // implies. The 450 to 650 window allows for timing slack.
            Assert.InRange(long.Parse(trigger[2]) - now, 450, 650);
        }
    }
}
