/*
 * Builds the animate panel's tool bar and ruler from bare GameObjects over a fresh project, for
 * the playback and audio tests. The constructor wires private fields with Fields.Set while the UI
 * is inactive, then activates it and runs one frame. Anim and Player are static shortcuts to the
 * AnimationManager singleton and its player, which tests also use directly. Key, Settle, Until,
 * Curve and At let tests edit keys, wait out motion, let real time pass, read a curve and aim
 * pointer events at the ruler.
 */
using System;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static JalveVio.Tests.Fields;

namespace JalveVio.Tests
{
    /// <summary>
    /// The animate panel's tool bar and ruler in their plainest form, over a new project, with the
    /// parts the playback tests drive.
    /// </summary>
    class PlayRig
    {
        public readonly TestScene scene;
        public readonly AnimationToolsPanel tools;
        public readonly AnimationPanel panel;
        public readonly TimeStampView ruler;
        public readonly TimeStampClickHandler rulerClicks;
        public readonly WorkAreaEnd areaStart, areaEnd;
        /// <summary>
        /// The icons and the handle selector are exposed so tests can check which ones the tools
        /// panel shows.
        /// </summary>
        public readonly GameObject playIcon, pauseIcon, handleSelector;

        public static AnimationManager Anim { get { return AnimationManager.Instance; } }
        public static AnimationPlayer Player { get { return AnimationManager.Instance.animationPlayer; } }

        public PlayRig(TestScene scene)
        {
            this.scene = scene;
            // Each rig starts from a new project, so earlier tests leave no clips or keys behind.
            scene.NewProject();
            // Serial output is switched off. The hardware test re-enables live mode on its own
            // effector.
            SerialCommsManager.Instance.SetLive(false);
            EventsDispatcherManager.Instance.SetMode(EventsDispatcherManager.Mode.Animate);
            GameObject ui = Child(scene.root, "Animate Panel", true);
            // Kept inactive until every field below is set, so the components wake up with their
            // references in place.
            ui.SetActive(false);
            panel = ui.AddComponent<AnimationPanel>();

            GameObject toolsObject = Child(ui, "Tools", true);
            tools = toolsObject.AddComponent<AnimationToolsPanel>();
            playIcon = Child(toolsObject, "Play");
            pauseIcon = Child(toolsObject, "Pause");
            handleSelector = Child(toolsObject, "Handles");
            Set(tools, "playIcon", playIcon);
            Set(tools, "pauseIcon", pauseIcon);
            Set(tools, "animationPanel", panel);
            Set(tools, "handleSelector", handleSelector.AddComponent<AnimationKeyframeHandleSelector>());
            Set(tools, "axisDragLockSelector", Child(toolsObject, "Axis Lock").AddComponent<AnimationKeyframeAxisDragLockSelector>());
            Set(tools, "graphYSlider", Child(toolsObject, "Graph Y"));
            Set(tools, "scaleGraphYButton", Child(toolsObject, "Scale Y"));
            Set(tools, "ikLockParent", Child(toolsObject, "IK Lock"));
            Set(tools, "retargetParent", Child(toolsObject, "Retarget"));
            foreach (string button in new[] { "copyButton", "pasteButton", "deleteMarkersButton" })
            {
                Set(tools, button, Child(toolsObject, button, true).AddComponent<JalveVioButton>());
            }
            Set(tools, "viewSelection", Child(toolsObject, "View Selection", true).transform);
            foreach (string toggle in new[] { "dopeToggle", "graphToggle", "simToggle" })
            {
                Set(tools, toggle, Child(toolsObject, toggle, true).AddComponent<JalveVioToggle>());
            }
            // The tracks view is inactive when its tree view is set.
            GameObject tracks = Child(toolsObject, "Tracks");
            tracks.SetActive(false);
            AnimationTracksView tracksView = tracks.AddComponent<AnimationTracksView>();
            Set(tracksView, "treeView", tracks.AddComponent<TonicTreeView>());
            Set(tools, "animationTracksView", tracksView);

            GameObject rulerObject = Child(ui, "Ruler", true);
            ruler = rulerObject.AddComponent<TimeStampView>();
            RectTransform viewPort = (RectTransform)Child(rulerObject, "Viewport", true).transform;
            // A 600 by 20 viewport gives the ruler a real width, which frame-to-position
            // conversions and pointer positions depend on.
            viewPort.sizeDelta = new Vector2(600, 20);
            RectTransform content = (RectTransform)Child(viewPort.gameObject, "Content", true).transform;
            Set(ruler, "viewPort", viewPort);
            Set(ruler, "scrollContent", content);
            Set(ruler, "spawnParent", content);
            Set(ruler, "scrollRect", rulerObject.AddComponent<ScrollRect>());
            Set(ruler, "workArea", Child(content.gameObject, "Work Area", true).AddComponent<WorkArea>());
            Set(ruler, "markersParent", Child(content.gameObject, "Markers", true));
            Set(ruler, "graphOffsetSpacer", Child(content.gameObject, "Graph Offset", true));
            // Each timestamp template gets a marker wired to its own LayoutElement before the
            // ruler takes it.
            foreach (string template in new[] { "template0", "templateStandard", "templateFinal", "templateSpacer", "dummySpacer" })
            {
                GameObject t = Child(content.gameObject, template, true);
                Set(t.AddComponent<TimeStampMarker>(), "layoutElement", t.AddComponent<LayoutElement>());
                Set(ruler, template, t);
            }
            rulerClicks = Child(rulerObject, "Clicks", true).AddComponent<TimeStampClickHandler>();
            Set(rulerClicks, "timeStampView", ruler);
            // The handles are made after ruler and rulerClicks are set, because Handle copies both
            // into each handle.
            areaStart = Handle(rulerObject, false);
            areaEnd = Handle(rulerObject, true);

            Set(panel, "timeStampView", ruler);
            ui.SetActive(true);
            // One frame lets the newly active components run before any test acts.
            scene.Frames(1);
        }

        WorkAreaEnd Handle(GameObject parent, bool isMax)
        {
            // isMax picks both the name and the end the handle drags: true for the work area's
            // end, false for its start.
            WorkAreaEnd handle = Child(parent, isMax ? "Area End" : "Area Start", true).AddComponent<WorkAreaEnd>();
            Set(handle, "isMax", isMax);
            Set(handle, "timeStampView", ruler);
            Set(handle, "container", rulerClicks.transform);
            return handle;
        }

        /// <summary>Moves the playhead to the frame and keys the servo there, as an edit jog does.</summary>
        public void Key(Servo servo, int frame, float movement)
        {
            EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime(frame));
            Anim.HandleKeyframableJog(new MovementDriverTarget(servo.GetAnimatableDriver(), movement));
            // Waits out the jog's motion so the servo holds the keyed value when Key returns.
            Settle();
        }

        public void Settle()
        {
            // Waits up to five seconds for the movement sequence to clear. The result is ignored,
            // so a sequence still running after that goes unreported here.
            scene.FramesUntil(() => MovementManager.Instance.inProgressSequence == null, 5);
        }

        /// <summary>Runs frames with real time passing between them until the condition holds.</summary>
        public bool Until(Func<bool> condition, float seconds = 5, Action eachFrame = null)
        {
            return scene.FramesUntil(() =>
            {
                // Each frame sleeps about 15 ms so real time passes, which time-driven playback
                // and audio need to advance.
                System.Threading.Thread.Sleep(15);
                // eachFrame runs before the condition, so tests can check state on every frame of
                // the wait.
                eachFrame?.Invoke();
                return condition();
            }, seconds);
        }

        /// <summary>The curve's value for the servo's track at the playtime.</summary>
        public static float Curve(Servo servo, float playtime)
        {
            BotAnimationTrack track = Anim.selectedAnimationClip.GetAnimationTrackForAnimatable(servo);
            // Assumes the servo has a track in the selected clip and that its driver target is a
            // MovementDriverTarget.
            return ((MovementDriverTarget)track.GetDriverTarget(playtime)).targetMovement;
        }

        /// <summary>A pointer event at a screen x on the ruler (whose left edge is at x 0).</summary>
        public static PointerEventData At(float x)
        {
            // y is fixed at 0. Only x matters to the ruler's handlers, with the ruler's left edge
            // at x 0.
            return new PointerEventData(EventSystem.current) { position = new Vector2(x, 0) };
        }
    }
}
