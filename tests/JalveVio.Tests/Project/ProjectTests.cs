/*
 * Drives whole project lifecycles through the app's own handlers and events: new, save, save-as,
 * open from the dialog and the recent list, the bundled example, close with unsaved changes, round
 * trip, autosave, and bad files. Each test builds a ProjectScene, adds the layouts it needs, and
 * runs frames so queued work completes before it checks the managers and the files in the temp
 * folder. File dialogs are answered in advance with TestScene.Answer, where an empty answer
 * cancels. Snapshot turns project state into text, so a save-then-open round trip can be checked
 * by string equality.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BotTangoSerial;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using Xunit;

namespace JalveVio.Tests
{
    public class ProjectTests
    {
        [Fact]
        public void NewProjectFromHomeHidesHomeAndStartsEmptyWithDefaultClipAndLiveDriver()
        {
            using ProjectScene p = new ProjectScene();
            MenuSpawner_Home home = Layouts.Home(p.scene.root);
            home.Show();
            p.Frames(1);
            ((HomeMenu)home.GetClone()).NewProject();
            p.Frames(2);
            Assert.False(home.IsShown);
            Assert.Empty(PartDepot.Instance.GetAllParts());
            BotAnimationClip clip = Assert.Single(AnimationManager.Instance.animationClips);
            // Comparing tuples checks the default clip's name, fps and length in a single assert.
            Assert.Equal(("Default Animation", 30, 300), (clip.name, clip.FPS, clip.durationInFrames));
            SerialController driver = Assert.Single(SerialCommsManager.Instance.GetAllControllers());
            Assert.Equal("Default Driver", SerialCommsManager.Instance.controllerMetaData[driver].Name);
            Assert.True(SerialCommsManager.Instance.live);
        }

        [Fact]
        public void SaveWritesTheProjectAndSaveAsMovesToANewFileWithItsOwnAutosave()
        {
            using ProjectScene p = new ProjectScene();
            p.Robot();
            ToolsFile file = Layouts.File(p.scene.root);
            // Robot has made changes and there is no file yet, so the unsaved marker is showing
            // before any save.
            Assert.True(Fields.Get<GameObject>(file, "saveUnsavedWorkImage").activeSelf);
            EventLog rec = new EventLog();
            string first = p.scene.PathTo("Robot.btngo");
            // The answer is queued before the click because the project has no path yet, so the
            // save asks the dialog for one.
            TestScene.Answer(first);
            file.HandleSaveClicked();
            Assert.Equal("Robot", Fields.Get<TMPro.TextMeshProUGUI>(file, "fileName").text);
            Assert.True(Fields.Get<GameObject>(file, "saveImage").activeSelf);
            string text = File.ReadAllText(first);
            Assert.Contains("\"saveVersion\": \"6\"", text);
            Assert.Contains("\"$type\": \"ProjectHolder, Assembly-CSharp\"", text);
            // These checks pin down the on-disk format: the save version and the type-annotated
            // JSON, including generic Color collections.
            Assert.Contains("[[UnityEngine.Color, UnityEngine.CoreModule]], mscorlib", text);
            Assert.Equal("Robot", rec.Last<UIEvent_FileSaved>().fileName);
            Assert.False(StudioSaveLoad.UnsavedChanged);
            Assert.Equal(first, StudioSaveLoad.GetRecentProjects().recentItems[0]);

            string second = p.scene.PathTo("Robot 2.btngo");
            TestScene.Answer(second);
            // SerializeProject(true) asks for a new path even though one exists, and returns true
            // once the file is written.
            Assert.True(StudioSaveLoad.SerializeProject(true));
            Assert.Equal(second, StudioSaveLoad.FilePath);
            Assert.True(File.Exists(second));
            // The autosave path comes from the new file name: "Robot 2.btngo" becomes "Robot
            // 2_autosave.btngo" in the same folder.
            Assert.Equal(p.scene.PathTo("Robot 2_autosave.btngo"), StudioSaveLoad.GetAutoSavePath());
            Assert.True(File.Exists(StudioSaveLoad.GetAutoSavePath()));
            // The newer file moves to the front of the recent list, ahead of the first one.
            Assert.Equal(new[] { second, first }, StudioSaveLoad.GetRecentProjects().recentItems);

            // An empty answer acts as Cancel, so save-as returns false and the current path stays
            // as it was.
            TestScene.Answer("");
            Assert.False(StudioSaveLoad.SerializeProject(true));
            Assert.Equal(second, StudioSaveLoad.FilePath);
        }

        [Fact]
        public void OpenThroughTheDialogAndTheRecentListThenClearRecents()
        {
            using ProjectScene p = new ProjectScene();
            string path = p.Robot().scene.PathTo("Robot.btngo");
            TestScene.Answer(path);
            StudioSaveLoad.SerializeProject(false);
            // Clearing after the save leaves an empty project, so the open below has a visible
            // effect.
            StudioSaveLoad.ClearProject();
            MenuSpawner_Home home = Layouts.Home(p.scene.root);
            EventsManager.Instance.SendEvent(new UIEvent_ShowHome());
            p.Frames(1);
            Assert.Empty(PartDepot.Instance.GetAllParts());

            EventLog rec = new EventLog();
            TestScene.Answer(path);
            ((HomeMenu)home.GetClone()).OpenProject();
            p.Frames(2);
            Assert.Equal("Robot", rec.Last<UIEvent_FileOpened>().fileName);
            Assert.Equal(path, StudioSaveLoad.FilePath);
            // The parts come back in the order they were spawned, under their default names.
            Assert.Equal(new[] { "Servo Motor", "Joint" }, PartDepot.Instance.GetAllParts().Select(x => x.Name));
            Assert.False(home.IsShown);

            StudioSaveLoad.ClearProject();
            EventsManager.Instance.SendEvent(new UIEvent_ShowHome());
            p.Frames(1);
            HomeMenu menu = (HomeMenu)home.GetClone();
            Assert.True(menu.hasRecentParent.activeSelf);
            // The recent cell template is skipped, so exactly one real cell must remain for the
            // single recent file.
            HomeMenuRecentCell cell = menu.GetComponentsInChildren<HomeMenuRecentCell>().Single(c => c.gameObject != menu.recentCellTemplate);
            Assert.Equal("Robot", cell.nameText.text);
            // After the recents are cleared, the cell built before still exists and can open its
            // file; opening it adds the path back as the only recent.
            menu.ClearRecents();
            Assert.Empty(StudioSaveLoad.GetRecentProjects().recentItems);
            Assert.True(menu.noRecentParent.activeSelf);
            cell.HandleOpen();
            p.Frames(2);
            Assert.Equal(2, PartDepot.Instance.GetAllParts().Count);
            Assert.Equal(2, rec.events.Count(e => e is UIEvent_FileOpened));
            Assert.Equal(new[] { path }, StudioSaveLoad.GetRecentProjects().recentItems);
        }

        [Fact]
        public void TheBundledExampleOpensAsAnUnsavedProject()
        {
            using ProjectScene p = new ProjectScene();
            MenuSpawner_Home home = Layouts.Home(p.scene.root);
            home.Show();
            p.Frames(1);
            ((HomeMenu)home.GetClone()).OpenExample();
            p.Frames(2);
            Assert.False(home.IsShown);
            Part servo = PartDepot.Instance.GetTopLevelParts().Single();
            Assert.IsType<Servo>(servo);
            Assert.IsType<ArticulationJoint>(PartDepot.Instance.GetAllChildParts(servo).Single());
            BotAnimationClip clip = AnimationManager.Instance.animationClips.Single();
            Assert.Equal(("Wave", 2, 4), (clip.name, clip.animationTracks.Count, clip.GetAllKeyframes().Count));
            Assert.Same(servo, SerialCommsManager.Instance.controllerMetaData.Values.Single().Effectors.Single());
            // The example opens without a file path and is not added to the recent list, so a
            // later save has to ask for a path.
            Assert.False(StudioSaveLoad.FilePathExists);
            Assert.Empty(StudioSaveLoad.GetRecentProjects().recentItems);
        }

        [Fact]
        public void CloseAsksAboutUnsavedChangesThenSavesOrDropsAndShowsHome()
        {
            using ProjectScene p = new ProjectScene();
            p.Robot();
            ModeTabs tabs = Layouts.Tabs(p.scene.root);
            MenuSpawner_Home home = Layouts.Home(p.scene.root);
            EventLog rec = new EventLog();
            Assert.True(StudioSaveLoad.UnsavedChanged);

            // With unsaved changes, closing posts a Save / Don't Save modal instead of closing
            // right away.
            tabs.HandleClose();
            GenericModalData ask = rec.Last<UIEvent_ShowGenericModal>().modalData;
            Assert.Equal(("Save", "Don't Save"), (ask.buttonRightText, ask.buttonLeftText));
            TestScene.Answer("");
            // Save with a cancelled dialog posts no new modal and keeps both parts, so the project
            // stays open.
            ask.onButtonRightAction();
            Assert.Same(ask, rec.Last<UIEvent_ShowGenericModal>().modalData);
            Assert.Equal(2, PartDepot.Instance.GetAllParts().Count);

            string path = p.scene.PathTo("Closed.btngo");
            TestScene.Answer(path);
            // Save with a path writes the file, clears the project, shows home, and lists "Closed"
            // as a recent.
            ask.onButtonRightAction();
            p.Frames(1);
            Assert.True(File.Exists(path));
            Assert.Empty(PartDepot.Instance.GetAllParts());
            Assert.False(StudioSaveLoad.FilePathExists);
            Assert.True(home.IsShown);
            HomeMenu menu = (HomeMenu)home.GetClone();
            Assert.Equal("Closed", menu.GetComponentsInChildren<HomeMenuRecentCell>().Single(c => c.gameObject != menu.recentCellTemplate).nameText.text);

            StudioSaveLoad.DeserializeProjectFromPath(path);
            p.Frames(2);
            // The new part creates an unsaved change, so the next close asks again.
            p.scene.Spawn(new Servo()).Name = "Dropped";
            int modals = rec.events.Count(e => e is UIEvent_ShowGenericModal);
            tabs.HandleClose();
            // Don't Save clears the project without writing: the file keeps the joint and never
            // gets the dropped part.
            rec.Last<UIEvent_ShowGenericModal>().modalData.onButtonLeftAction();
            p.Frames(1);
            Assert.Equal(modals + 1, rec.events.Count(e => e is UIEvent_ShowGenericModal));
            Assert.Empty(PartDepot.Instance.GetAllParts());
            Assert.Contains("\"Joint\"", File.ReadAllText(path));
            Assert.DoesNotContain("Dropped", File.ReadAllText(path));
            Assert.True(home.IsShown);
        }

        /// <summary>
        /// Writes one text line per part (type, name, parent name, home position, color), per clip
        /// and each of its tracks as frame=movement keys, per driver, per audio effector, and one
        /// for project defaults. A part with no parent prints an empty parent name.
        /// </summary>
        static string Snapshot()
        {
            List<string> lines = new List<string>();
            foreach (Part part in PartDepot.Instance.GetAllParts())
            {
                lines.Add($"part {part.GetType().Name} {part.Name} under {PartDepot.Instance.GetPartParent(part)?.Name} at {part.HomeLocalPosition} {part.Color}");
            }
            foreach (BotAnimationClip clip in AnimationManager.Instance.animationClips)
            {
                lines.Add($"clip {clip.name} {clip.FPS} {clip.durationInFrames} {clip.loop}");
                foreach (BotAnimationTrack track in clip.animationTracks)
                {
                    lines.Add($" track {(track.animatable as Part)?.Name}: " + string.Join(" ", track.GetAllKeyframes().Select(k => k.Frame + "=" + ((MovementKeyframe)k).Movement)));
                }
            }
            foreach (SerialControllerMetaData d in SerialCommsManager.Instance.controllerMetaData.Values)
            {
                lines.Add($"driver {d.Name} {d.LiveOnLaunch} {d.BaudRate}: " + string.Join(",", d.Effectors.Select(e => (e as Part)?.Name)));
            }
            foreach (BotAudioEffector a in AudioManager.Instance.audioEffectors)
            {
                lines.Add($"audio {a.mediaPath.local} {a.mediaPath.GetPath(true)} {a.userSetIdentifier} {a.audioClip?.length}");
            }
            ProjectDefaults.Defaults defaults = ProjectDefaults.Instance.defaults;
            lines.Add($"defaults {defaults.apiPort} {defaults.liveOnLaunch} {string.Join(",", defaults.colorPresets)}");
            return string.Join("\n", lines);
        }

        [Fact]
        public void SaveThenOpenGivesBackTheSameProject()
        {
            using ProjectScene p = new ProjectScene();
            p.Robot();
            string path = p.scene.PathTo("Round.btngo");
            TestScene.Answer(path);
            StudioSaveLoad.SerializeProject(false);
            // The changes after the first save add a looping clip, an audio file, a second driver
            // that is not live on launch, and changed defaults, so the round trip covers each of
            // them.
            AnimationManager.Instance.AddAnimationClip(new BotAnimationClip(60, 90, "Idle") { loop = true });
            AudioManager.Instance.AddMediaFromPath(new MediaPath(p.scene.Wav("beep.wav", 0.25f)));
            // Audio is added over several frames, so the test waits for the effector (up to the
            // default ten seconds).
            Assert.True(p.scene.FramesUntil(() => AudioManager.Instance.audioEffectors.Count == 1));
            SerialCommsManager.Instance.controllerMetaData[SerialCommsManager.Instance.CreateController("Head Board")].LiveOnLaunch = false;
            ProjectDefaults.Instance.defaults.apiPort = 59300;
            ProjectDefaults.Instance.defaults.colorPresets.Add(Color.red);
            string before = Snapshot();
            // The audio line shows the media path marked local, resolved to the file in the temp
            // folder.
            Assert.Contains("audio True " + p.scene.PathTo("beep.wav"), before);
            StudioSaveLoad.SerializeProject(false);

            StudioSaveLoad.ClearProject();
            // The clear must change the snapshot; otherwise the equality after reopening would
            // prove nothing.
            Assert.NotEqual(before, Snapshot());
            StudioSaveLoad.DeserializeProjectFromPath(path);
            // The audio clip loads again after opening, and its length is part of the snapshot, so
            // the test waits for it before comparing.
            Assert.True(p.scene.FramesUntil(() => AudioManager.Instance.audioEffectors.FirstOrDefault()?.audioClip != null));
            Assert.Equal(before, Snapshot());
        }

        [Fact]
        public void AutosaveWritesBesideTheFileEveryTwoSecondsAndACleanQuitRemovesIt()
        {
            using ProjectScene p = new ProjectScene();
            string path = p.Robot().scene.PathTo("Robot.btngo");
            TestScene.Answer(path);
            StudioSaveLoad.SerializeProject(false);
            string auto = p.scene.PathTo("Robot_autosave.btngo");
            p.scene.Spawn(new Servo()).Name = "Extra";
            // 110 frames of 0.02 s make 2.2 s, which is past the two-second autosave interval
            // named in the test.
            p.Frames(110);
            Assert.Contains("Extra", File.ReadAllText(auto));
            // Autosave writes only the side file; the saved project keeps its old contents.
            Assert.DoesNotContain("Extra", File.ReadAllText(path));

            AnimationManager.Instance.AddAnimationClip(new BotAnimationClip(30, 600, "Long"));
            EventsDispatcherManager.Instance.SetMode(EventsDispatcherManager.Mode.Animate);
            AnimationManager.Instance.animationPlayer.StartPlay();
            // Waits up to 30 seconds for playback to start.
            Assert.True(p.scene.FramesUntil(() => AnimationManager.Instance.animationPlayer.Playing, 30));
            p.joint.Name = "While Playing";
            // The "Long" clip lasts 600 frames at 30 fps, which is 20 s, so it is still playing
            // after 2.2 s and the autosave is held back.
            p.Frames(110);
            Assert.True(AnimationManager.Instance.animationPlayer.Playing);
            Assert.DoesNotContain("While Playing", File.ReadAllText(auto));
            AnimationManager.Instance.animationPlayer.StopPlay();
            // Once playback stops, the next interval writes the rename made while playing.
            p.Frames(110);
            Assert.Contains("While Playing", File.ReadAllText(auto));

            // A clean quit deletes the autosave file and leaves the saved project in place.
            JalveVioHost.Program.Quit();
            p.Frames(1);
            Assert.True(EngineLoop.QuitRequested);
            Assert.False(File.Exists(auto));
            Assert.True(File.Exists(path));
        }

        [Fact]
        public void AMissingOrUnreadableFileShowsAModalAndKeepsTheOpenProject()
        {
            using ProjectScene p = new ProjectScene();
            string path = p.Robot().scene.PathTo("Robot.btngo");
            TestScene.Answer(path);
            StudioSaveLoad.SerializeProject(false);
            EventLog rec = new EventLog();
            string bad = p.scene.PathTo("bad.btngo");
            // Two bad inputs: text that is not JSON, and a real save with the joint's "Name" key
            // renamed to "Nme".
            foreach (string text in new[] { "not json", File.ReadAllText(path).Replace("\"Name\": \"Joint\"", "\"Nme\": \"Joint\"") })
            {
                File.WriteAllText(bad, text);
                StudioSaveLoad.DeserializeProjectFromPath(bad);
                p.Frames(2);
                Assert.StartsWith("Invalid File", rec.Last<UIEvent_ShowGenericModal>().modalData.titleText);
                Assert.Equal(path, StudioSaveLoad.FilePath);
                // A failed open keeps the open project, with the same path and both parts still
                // present.
                Assert.Equal(2, PartDepot.Instance.GetAllParts().Count);
            }
            Assert.Empty(rec.events.OfType<UIEvent_FileOpened>());
            // A missing file posts its modal without any frames running, and the recent list keeps
            // only the good file.
            StudioSaveLoad.DeserializeProjectFromPath(p.scene.PathTo("gone.btngo"));
            Assert.Equal("File Missing", rec.Last<UIEvent_ShowGenericModal>().modalData.titleText);
            Assert.Equal(new[] { path }, StudioSaveLoad.GetRecentProjects().recentItems);
        }
    }
}
