/*
 * Tests project-level studio features in scenes built from a ProjectScene. The features covered
 * are code export for drivers, the exception panel, mode tabs, undo buttons, tool groups, camera
 * focus, the about and home menus, and the update check. Most tests start from p.Robot(), which
 * the asserts expect to give a servo and a clip named Wave. UI components are assembled on bare
 * GameObjects: private fields are set through Fields, child objects come from Fields.Child or
 * Layouts, and handlers are then called directly. TestScene.Answer supplies the path a file dialog
 * returns, and EventLog records events for later checks.
 */
using System.IO;
using System.Linq;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.Utility;
using TMPro;
using UnityEngine;
using Xunit;

namespace JalveVio.Tests
{
    public class OtherTests
    {
        /// <summary>
        /// Builds the hierarchy the export stage reads: a menu holding the config, the stage
        /// itself, and a driver row template whose name and size labels are assigned to private
        /// fields. Configure then fills the rows from that template.
        /// </summary>
        static ExportAnimationStage_Export ExportStage(GameObject root, StudioExportConfig config)
        {
            AnimationExportMenu menu = Fields.Child(root, "Export Menu").AddComponent<AnimationExportMenu>();
            menu.exportConfig = config;
            GameObject go = Fields.Child(root, "Export Stage");
            ExportAnimationStage_Export stage = go.AddComponent<ExportAnimationStage_Export>();
            GameObject template = Fields.Child(go, "Driver Cell");
            ExportAnimationStage_ExportDriverCell cell = template.AddComponent<ExportAnimationStage_ExportDriverCell>();
            Fields.Set(cell, "driverName", Fields.Child(template, "Name").AddComponent<TextMeshProUGUI>());
            Fields.Set(cell, "memSize", Fields.Child(template, "Size").AddComponent<TextMeshProUGUI>());
            Fields.Set(stage, "driverTemplate", template);
            stage.Configure(menu);
            return stage;
        }

        /// <summary>
        /// Selects every clip, derives the effectors from those clips, and starts from the first
        /// clip with that clip's own loop setting. It needs at least one clip, because it reads
        /// selectedClips[0].
        /// </summary>
        static StudioExportConfig AllClips()
        {
            StudioExportConfig config = new StudioExportConfig();
            config.selectedClips.AddRange(AnimationManager.Instance.animationClips);
            config.ReselectEffectorsForClips();
            config.startingClip = config.selectedClips[0];
            config.loop = config.startingClip.loop;
            return config;
        }

        [Fact]
        public void ExportWritesHeaderCodeAndReadmeForTheDriverAndAsksBeforeOverwriting()
        {
            using ProjectScene p = new ProjectScene();
            p.Robot();
            StudioExportConfig config = AllClips();
            Assert.Same(p.servo, config.selectedEffectors.Single());
            ExportAnimationStage_Export stage = ExportStage(p.scene.root, config);
            // Only labels active in the hierarchy are kept, which leaves the name and size of the
            // single driver row.
            TextMeshProUGUI[] row = stage.GetComponentsInChildren<TextMeshProUGUI>().Where(t => t.gameObject.activeInHierarchy).ToArray();
            Assert.Equal("Default Driver", row[0].text);
            Assert.EndsWith(" bytes", row[1].text);

            EventLog rec = new EventLog();
            string folder = p.scene.PathTo("export");
            Directory.CreateDirectory(folder);
            TestScene.Answer(folder);
            // Export writes the header, the code file and the usage notes into the answered
            // folder, records the config as last exported, and hides the export modal once.
            stage.Export();
            string h = File.ReadAllText(Path.Combine(folder, "GeneratedCommandStreams.h"));
            string cpp = File.ReadAllText(Path.Combine(folder, "GeneratedCommandStreams.cpp"));
            Assert.Contains("extern const CommandStream stream_Wave_loop;", h);
            Assert.Contains("// 0: Wave", cpp);
            Assert.Contains("const bool loopAnimation = false;", cpp);
            Assert.Contains("const CommandStream stream_Wave = { STREAM_WAVE_CHAR_STREAM, 2000 };", cpp);
            // The setup stream and the Wave stream are each a single C string literal on its own
            // line, so splitting on quotes gives the literal's text at index 1.
            string setup = cpp.Split('\n').Single(l => l.StartsWith("const char SETUP_CHAR_STREAM[]"));
            string wave = cpp.Split('\n').Single(l => l.StartsWith("const char STREAM_WAVE_CHAR_STREAM[]"));
            Assert.Contains(p.servo.GetSerialIdentifier(), setup);
            Assert.StartsWith("regPinServo,", setup.Split('"')[1]);
            Assert.StartsWith("curve," + p.servo.GetSerialIdentifier() + ",", wave.Split('"')[1]);
            // Each literal holds one escaped \n, so each stream carries exactly one command.
            Assert.Equal(1, setup.Split("\\n").Length - 1);
            Assert.Equal(1, wave.Split("\\n").Length - 1);
            // The size shown in the row counts the characters of every const char literal as
            // written in the file, escape sequences included.
            int size = cpp.Split('\n').Where(l => l.StartsWith("const char ")).Sum(l => l.Split('"')[1].Length);
            Assert.Equal(size + " bytes", row[1].text);
            Assert.True(File.Exists(Path.Combine(folder, "HowToUseThisCode.txt")));
            Assert.NotNull(ProjectDefaults.Instance.defaults.lastExportedConfig);
            Assert.Single(rec.events.OfType<UIEvent_HideExportModal>());

            // When a file already exists in the folder, Export leaves it alone and asks first. The
            // confirm action then writes output identical to the first export.
            File.WriteAllText(Path.Combine(folder, "GeneratedCommandStreams.cpp"), "old");
            TestScene.Answer(folder);
            stage.Export();
            Assert.Equal("old", File.ReadAllText(Path.Combine(folder, "GeneratedCommandStreams.cpp")));
            rec.Last<UIEvent_ShowGenericModal>().modalData.onButtonRightAction();
            Assert.Equal(cpp, File.ReadAllText(Path.Combine(folder, "GeneratedCommandStreams.cpp")));

            // Cancelling the folder browser closes it too.
            TestScene.Answer("");
            stage.Export();
            // Two frames let the browser's close event arrive before the open and close counts are
            // compared.
            p.scene.Frames(2);
            Assert.Equal(rec.Count<UIEvent_FileBrowswerOpened>(), rec.Count<UIEvent_FileBrowswerClosed>());
        }

        [Fact]
        public void ExportStreamNamesAreUniqueAndDurationsKeepTheClipLength()
        {
            using ProjectScene p = new ProjectScene();
            p.Robot();
            // Each clip is built with a first argument of 30, and the asserted durations match
            // frames divided by 30 per second: 75 gives 2500 ms, 105 gives 3500 and 30 gives 1000.
            foreach (var (name, frames) in new[] { ("Wave", 75), ("Wa ve!", 105), ("Wave1", 30) })
            {
                AnimationManager.Instance.AddAnimationClip(new BotAnimationClip(30, frames, name));
            }
            StudioExport.ExportResult result = StudioExport.Build(AllClips());
            // Names are stripped of spaces and punctuation and numbered on collision with names
            // already taken. The project's Wave keeps stream_Wave, the new Wave becomes Wave1, Wa
            // ve! strips to Wave and gets Wave2, and Wave1 becomes Wave11. Every stream also has a
            // _loop twin.
            Assert.Equal(new[] { "stream_Wave", "stream_Wave_loop", "stream_Wave1", "stream_Wave1_loop", "stream_Wave2", "stream_Wave2_loop", "stream_Wave11", "stream_Wave11_loop" },
                result.hFile.Split('\n').Where(l => l.StartsWith("extern const CommandStream stream")).Select(l => l.Split(' ')[3].TrimEnd(';')));
            string cpp = result.cppFiles.Single().cppFile;
            Assert.Contains("const CommandStream stream_Wave1 = { STREAM_WAVE1_CHAR_STREAM, 2500 };", cpp);
            Assert.Contains("const CommandStream stream_Wave2 = { STREAM_WAVE2_CHAR_STREAM, 3500 };", cpp);
            Assert.Contains("const CommandStream stream_Wave11 = { STREAM_WAVE11_CHAR_STREAM, 1000 };", cpp);
            // The index switch and the index comments keep the clip order, and the comments keep
            // the clip's original name.
            Assert.Contains("case 2:\n            return loopStream ? &stream_Wave2_loop : &stream_Wave2;", cpp);
            Assert.Contains("// 2: Wa ve!", cpp);
        }

        [Fact]
        public void AnErrorShowsTheExceptionPanelWhichCopiesAndExportsTheUnsavedWork()
        {
            using ProjectScene p = new ProjectScene();
            ExceptionPanelSpawner spawner = Layouts.Exceptions(p.scene.root);
            p.scene.NewProject();
            p.scene.Spawn(new Servo()).Name = "Unsaved";
            p.Frames(110);
            // While warnings are suppressed, a logged error leaves the panel hidden.
            EventsManager.Instance.SendEvent(new UIEvent_SupressExceptionWarnings(true));
            Debug.LogError("hidden");
            Assert.False(spawner.IsShown);
            EventsManager.Instance.SendEvent(new UIEvent_SupressExceptionWarnings(false));

            // An exception thrown from a next-frame callback brings up the panel, whose text holds
            // the exception type, the message and the app version.
            DelayedCallManager.Instance.NextFrameCall(() => throw new System.InvalidOperationException("Boom"));
            p.Frames(2);
            ExceptionPanel panel = (ExceptionPanel)spawner.GetClone();
            string text = Fields.Get<TMP_InputField>(panel, "stackTraceText").text;
            Assert.Contains("InvalidOperationException: Boom", text);
            Assert.Contains("Version: " + Application.version, text, System.StringComparison.OrdinalIgnoreCase);
            // Copy puts that same text on the system clipboard.
            panel.Copy();
            Assert.Equal(text, GUIUtility.systemCopyBuffer);
            Assert.True(Fields.Get<GameObject>(panel, "autosaveSection").activeSelf);
            Assert.True(Fields.Get<GameObject>(panel, "saveButton").activeSelf);

            string path = p.scene.PathTo("Crash_autosave.btngo");
            TestScene.Answer(path);
            // The autosave export writes the project, including the servo named Unsaved, to the
            // answered path and shows that path in the panel.
            panel.ExportAutoSave();
            Assert.Contains("\"Unsaved\"", File.ReadAllText(path));
            Assert.Contains(path, Fields.Get<TextMeshProUGUI>(panel, "savePathText").text);
            // A part added after the crash is missing from a later export, so the panel exports
            // the work as it stood when the panel opened.
            p.scene.Spawn(new Servo()).Name = "After Crash";
            p.Frames(110);
            TestScene.Answer(p.scene.PathTo("Later_autosave.btngo"));
            panel.ExportAutoSave();
            Assert.DoesNotContain("After Crash", File.ReadAllText(p.scene.PathTo("Later_autosave.btngo")));
            // Quitting from the panel leaves the exported file in place.
            panel.OnQuit();
            Assert.True(File.Exists(p.scene.PathTo("Later_autosave.btngo")));
        }

        [Fact]
        public void ModeTabsSwitchModeToolUndoDomainAndJogToThePlayheadInAnimate()
        {
            using ProjectScene p = new ProjectScene();
            p.Robot();
            ModeTabs tabs = Layouts.Tabs(p.scene.root);
                        // Rotate is active before the switch, so the checks below show Animate
                        // forcing View and leaving Animate bringing Rotate back.
                        ToolsManager.Instance.SetActiveTool(ToolsManager.Tool.Rotate);
            float home = TestScene.Movement(p.servo);
            // The servo starts away from 0.8, so reaching 0.8 in Animate shows that the jog to the
            // playhead took place.
            Assert.NotEqual(0.8f, home, 3);

            // Entering Animate sets the mode, the View tool and the Animate undo domain, blocks
            // deletion, and turns the active tab white.
            tabs.HandleClick(Layouts.Tab(tabs, ModeTabs.ModeType.Animate));
            Assert.Equal(EventsDispatcherManager.Mode.Animate, EventsDispatcherManager.Instance.GetCurrentMode());
            Assert.Equal((ToolsManager.Tool.View, CommandStateDomain.Animate), (ToolsManager.Instance.activeTool, StudioUndo.Instance.currentDomain));
            Assert.True(DeleteBlockerHack.Instance.blockDelete);
            Assert.True(p.scene.FramesUntil(() => System.Math.Abs(TestScene.Movement(p.servo) - 0.8f) < 0.001f));
            Assert.Equal(Color.white, Layouts.Tab(tabs, ModeTabs.ModeType.Animate).text.color);

            // Each remaining tab maps to its own mode and undo domain. After every switch that tab
            // is white and the Animate tab is grey.
            var steps = new[] { (ModeTabs.ModeType.Audio, EventsDispatcherManager.Mode.Media, CommandStateDomain.Audio), (ModeTabs.ModeType.Driver, EventsDispatcherManager.Mode.Hardware, CommandStateDomain.Driver), (ModeTabs.ModeType.Configure, EventsDispatcherManager.Mode.Configure, CommandStateDomain.Configure) };
            foreach (var (tab, mode, domain) in steps)
            {
                tabs.HandleClick(Layouts.Tab(tabs, tab));
                Assert.Equal((mode, domain), (EventsDispatcherManager.Instance.GetCurrentMode(), StudioUndo.Instance.currentDomain));
                Assert.Equal(Color.white, Layouts.Tab(tabs, tab).text.color);
                Assert.Equal(Color.gray, Layouts.Tab(tabs, ModeTabs.ModeType.Animate).text.color);
            }
            Assert.Equal(ToolsManager.Tool.Rotate, ToolsManager.Instance.activeTool);
        }

        [Fact]
        public void UndoAndRedoButtonsRevertAndReapplyAnEditOnlyInItsOwnMode()
        {
            using ProjectScene p = new ProjectScene();
            p.scene.NewProject();
            GameObject go = Fields.Child(p.scene.root, "Undo Group");
            // The object stays inactive while its buttons are assigned. Unity runs a component's
            // Awake and OnEnable on activation, so the group sees both buttons when they run.
            go.SetActive(false);
            ToolsUndoGroup group = go.AddComponent<ToolsUndoGroup>();
            group.undoButton = Fields.Child(go, "Undo").AddComponent<UnityEngine.UI.Button>();
            group.redoButton = Fields.Child(go, "Redo").AddComponent<UnityEngine.UI.Button>();
            go.SetActive(true);
            Assert.False(group.undoButton.interactable);
            Servo servo = p.scene.Spawn(new Servo());
            // Spawning a part is an undoable edit and marks the project unsaved.
            Assert.True(group.undoButton.interactable);
            Assert.True(StudioSaveLoad.UnsavedChanged);

            // Undo removes the part and its registration with the only driver. Two frames let the
            // buttons refresh, leaving only redo available.
            group.HandleUndoClicked();
            p.Frames(2);
            Assert.Empty(PartDepot.Instance.GetAllParts());
            Assert.Empty(SerialCommsManager.Instance.controllerMetaData.Values.Single().Effectors);
            Assert.Equal((false, true), (group.undoButton.interactable, group.redoButton.interactable));
            group.HandleRedoClicked();
            p.Frames(2);
            Assert.Same(servo, PartDepot.Instance.GetAllParts().Single());
            Assert.Same(servo, SerialCommsManager.Instance.controllerMetaData.Values.Single().Effectors.Single());

            // Undo history is kept per mode. In Animate the configure edit cannot be reached and
            // clicking undo changes nothing; back in Configure undo works again.
            EventsDispatcherManager.Instance.SetMode(EventsDispatcherManager.Mode.Animate);
            Assert.Equal((false, false), (StudioUndo.Instance.UndoAvailable, group.undoButton.interactable));
            group.HandleUndoClicked();
            Assert.Single(PartDepot.Instance.GetAllParts());
            EventsDispatcherManager.Instance.SetMode(EventsDispatcherManager.Mode.Configure);
            Assert.True(group.undoButton.interactable);
            group.HandleUndoClicked();
            Assert.Empty(PartDepot.Instance.GetAllParts());
        }

        /// <summary>
        /// Builds a tool group with a selector image and one toggle per name. Each name must match
        /// a field on T, because Fields.Set assigns the toggle to the field of that name. The
        /// object is inactive while it is wired, so its startup code sees every toggle.
        /// </summary>
        static T Group<T>(GameObject root, params string[] toggles) where T : JalveVio.Ixdevia.UI.ToolGroup
        {
            GameObject go = new GameObject(typeof(T).Name, typeof(RectTransform));
            go.transform.SetParent(root.transform, false);
            go.SetActive(false);
            T group = go.AddComponent<T>();
            group.selectorImage = (RectTransform)new GameObject("Selector", typeof(RectTransform)).transform;
            group.selectorImage.SetParent(go.transform, false);
            group.selectorImageCanvasGroup = group.selectorImage.gameObject.AddComponent<CanvasGroup>();
            foreach (string name in toggles)
            {
                GameObject t = new GameObject(name, typeof(RectTransform));
                t.transform.SetParent(go.transform, false);
                JalveVio.Ixdevia.UI.ToolGroupToggle toggle = t.AddComponent<JalveVio.Ixdevia.UI.ToolGroupToggle>();
                toggle.toolGroup = group;
                Fields.Set(group, name, toggle);
            }
            go.SetActive(true);
            return group;
        }

        [Fact]
        public void ToolToggleClicksSetTheSelectedPartsGizmoAndChildLockKeepsChildrenInPlace()
        {
            using ProjectScene p = new ProjectScene();
            p.scene.NewProject();
            Servo servo = p.scene.Spawn(new Servo());
            ArticulationJoint joint = p.scene.Spawn(new ArticulationJoint(), servo, new Vector3(0, 0.5f, 0));
            StudioSelectionManager.Instance.PartSelectionSet.SetSelection(servo);
            var handles = Group<JalveVio.Ixdevia.UI.ToolsHandlesGroup>(p.scene.root, "viewToggle", "moveToggle", "rotateToggle", "scaleToggle");
            var pivot = Group<JalveVio.Ixdevia.UI.ToolsPivotGroup>(p.scene.root, "groupToggle", "individualToggle");
            var axis = Group<JalveVio.Ixdevia.UI.ToolsAxisGroup>(p.scene.root, "globalToggle", "localToggle");
            var childLock = Group<ToolsChildLockGroup>(p.scene.root, "childLockToggle");
            p.Frames(1);

            // The toggle clicks set the tool, space and pivot, and the selected servo's gizmo
            // becomes a rotation gizmo in local space.
            handles.rotateToggle.HandleClick();
            axis.localToggle.HandleClick();
            pivot.groupToggle.HandleClick();
            Assert.Equal((ToolsManager.Tool.Rotate, ToolsManager.Space.Local, ToolsManager.Pivot.Group), (ToolsManager.Instance.activeTool, ToolsManager.Instance.activeSpace, ToolsManager.Instance.activePivot));
            RTG.Gizmo rotate = PartsKit.GizmoOf(servo);
            Assert.NotNull(rotate.GetFirstBehaviourOfType<RTG.RotationGizmo>());
            Assert.Equal(RTG.GizmoSpace.Local, rotate.GetFirstBehaviourOfType<PartTransformGizmo>().TransformSpace);

            handles.moveToggle.HandleClick();
            // With child lock on, dragging the servo 1 along X leaves the joint where it was in
            // the world, so the joint's home local position shifts from (0, 0.5, 0) to (-1, 0.5,
            // 0).
            childLock.childLockToggle.HandleClick();
            Assert.True(ToolsManager.Instance.childLockActive);
            RTG.Gizmo move = PartsKit.GizmoOf(servo);
            // Switching to move disables the old rotation gizmo.
            Assert.False(rotate.IsEnabled);
            Vector3 jointAt = joint.partView.transform.position;
            move.BeginDrag(1);
            move.DragOffset(new Vector3(1, 0, 0), 1);
            move.EndDrag();
            Assert.Equal(new Vector3(1, 0, 0), servo.HomeLocalPosition);
            Assert.Equal(jointAt, joint.partView.transform.position);
            Assert.Equal(new Vector3(-1, 0.5f, 0), joint.HomeLocalPosition);

            // With child lock off, the joint moves with the servo and its local position stays at
            // (-1, 0.5, 0).
            childLock.childLockToggle.HandleClick();
            Assert.False(ToolsManager.Instance.childLockActive);
            move.BeginDrag(1);
            move.DragOffset(new Vector3(1, 0, 0), 1);
            move.EndDrag();
            Assert.Equal(jointAt + new Vector3(1, 0, 0), joint.partView.transform.position);
            Assert.Equal(new Vector3(-1, 0.5f, 0), joint.HomeLocalPosition);
        }

        [Fact]
        public void CameraFocusesTheNewPartTurnsToAClickedAxisCapAndStaysStillWhenLocked()
        {
            using ProjectScene p = new ProjectScene();
            p.scene.NewProject();
            CameraControl cam = CameraControl.Instance;
            // The camera focuses the newly spawned part, so its target moves to (3, 0, 0).
            p.scene.Spawn(new Servo(), null, new Vector3(3, 0, 0));
            p.Frames(30);
            Assert.Equal(new Vector3(3, 0, 0), cam.Target.position);

            // Clicking the axis cap for a 90° X rotation turns the camera to look straight down,
            // placing it Distance above the target. Unity's == on these types compares with a
            // small tolerance.
            RTG.RTGizmosEngine.Get.GetSceneGizmoByCamera(cam.GetCamera()).ClickAxisCap(Quaternion.Euler(90, 0, 0));
            p.Frames(60);
            Assert.True(Quaternion.Euler(90, 0, 0) == cam.transform.rotation);
            Assert.True(new Vector3(3, cam.Distance, 0) == cam.transform.position);

            // While the camera is locked, a new part does not move the target; unlocking refocuses
            // on the latest part.
            cam.SetLock(true);
            p.scene.Spawn(new Servo(), null, new Vector3(-3, 0, 0));
            p.Frames(30);
            Assert.Equal(new Vector3(3, 0, 0), cam.Target.position);
            cam.SetLock(false);
            p.Frames(30);
            Assert.Equal(new Vector3(-3, 0, 0), cam.Target.position);
        }

        [Fact]
        public void AboutAndHelpLinksOpenTheirPagesAndAboutShowsTheVersion()
        {
            using ProjectScene p = new ProjectScene();
            MenuSpawner_Home home = Layouts.Home(p.scene.root);
            GameObject about = Layouts.Prefab(p.scene.root, "About Menu");
            AboutMenu aboutMenu = about.AddComponent<AboutMenu>();
            Fields.Set(aboutMenu, "versionText", Fields.Child(about, "Version").AddComponent<TextMeshProUGUI>());
            MenuSpawner_About aboutSpawner = Layouts.Spawner<MenuSpawner_About>(p.scene.root, aboutMenu);
            home.Show();
            HomeMenu menu = (HomeMenu)home.GetClone();
            // Console output is redirected to capture the [OpenURL] lines the link handlers write,
            // and it is restored in finally even if an assert fails.
            TextWriter console = System.Console.Out;
            StringWriter opened = new StringWriter();
            System.Console.SetOut(opened);
            try
            {
                menu.ShowAbout();
                AboutMenu shown = (AboutMenu)aboutSpawner.GetClone();
                // The about menu shows Application.version, and after Close plus one frame its
                // spawner reports it hidden.
                Assert.Equal(Application.version, Fields.Get<TextMeshProUGUI>(shown, "versionText").text);
                shown.OpenEULA();
                shown.OpenPrivacy();
                shown.Close();
                p.Frames(1);
                Assert.False(aboutSpawner.IsShown);
                menu.OpenDocumentation();
                menu.HandleVideoClick();
                menu.HandleDiscordClick();
            }
            finally
            {
                System.Console.SetOut(console);
            }
            // Five pages are expected, in the order the links were clicked. Substring(10) drops
            // the ten-character [OpenURL] prefix.
            Assert.Equal(new[] { "http://www.studio-app.example/eula", "http://www.studio-app.example/privacy", "http://studio-app.example/#comp-kdyrjx854", "https://www.youtube.com/watch?v=VIDEO_ID", "https://discord.gg/INVITE_CODE" },
                opened.ToString().Split('\n').Where(l => l.StartsWith("[OpenURL] ")).Select(l => l.Substring(10).Trim()));
        }

        [Fact]
        public void AFailedUpdateCheckLeavesTheVersionUnknownOnTheHomeScreen()
        {
            using ProjectScene p = new ProjectScene();
            EventLog rec = new EventLog();
            // The condition is never true, so FramesUntil runs to its limit of 1, giving the
            // update check time to end.
            p.scene.FramesUntil(() => false, 1);
            MenuSpawner_Home home = Layouts.Home(p.scene.root);
            home.Show();
            HomeMenu menu = (HomeMenu)home.GetClone();
            Assert.Equal(ProjectDefaults.VersionState.Unknown, ProjectDefaults.Instance.versionState);
            Assert.Empty(rec.events.OfType<UIEvent_VersionCheckUpdated>());
            // Only the unknown-version objects are shown, and the version line still shows the
            // app's own version.
            Assert.Equal((true, false, false), (menu.update_UnknownObjects[0].activeSelf, menu.update_CurrentObjects[0].activeSelf, menu.update_AvailableObjects[0].activeSelf));
            Assert.Equal("Version " + Application.version, menu.currentVersionText.text);
        }
    }
}
