using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JalveVio.Tests
{
    /// <summary>Records every event sent while registered.</summary>
    class PlayEvents : IEventResponder
    {
        public readonly List<BaseEvent> all = new List<BaseEvent>();
        public PlayEvents() { EventsManager.Instance.RegisterResponder(this); }
        public void HandleEvent(BaseEvent e) { all.Add(e); }
        public int Count<T>() { return all.FindAll(e => e is T).Count; }
        public T Last<T>() where T : BaseEvent { return (T)all.FindLast(e => e is T); }
    }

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
        public readonly GameObject playIcon, pauseIcon, handleSelector;

        public static AnimationManager Anim { get { return AnimationManager.Instance; } }
        public static AnimationPlayer Player { get { return AnimationManager.Instance.animationPlayer; } }

        public PlayRig(TestScene scene)
        {
            this.scene = scene;
            EventsManager.Instance.SendEvent(new UIEvent_NewProjectLoaded());
            SerialCommsManager.Instance.SetLive(false);
            EventsDispatcherManager.Instance.SetMode(EventsDispatcherManager.Mode.Animate);
            GameObject ui = Child(scene.root, "Animate Panel", true);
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
            GameObject tracks = Child(toolsObject, "Tracks");
            tracks.SetActive(false);
            AnimationTracksView tracksView = tracks.AddComponent<AnimationTracksView>();
            Set(tracksView, "treeView", tracks.AddComponent<TonicTreeView>());
            Set(tools, "animationTracksView", tracksView);

            GameObject rulerObject = Child(ui, "Ruler", true);
            ruler = rulerObject.AddComponent<TimeStampView>();
            RectTransform viewPort = (RectTransform)Child(rulerObject, "Viewport", true).transform;
            viewPort.sizeDelta = new Vector2(600, 20);
            RectTransform content = (RectTransform)Child(viewPort.gameObject, "Content", true).transform;
            Set(ruler, "viewPort", viewPort);
            Set(ruler, "scrollContent", content);
            Set(ruler, "spawnParent", content);
            Set(ruler, "scrollRect", rulerObject.AddComponent<ScrollRect>());
            Set(ruler, "workArea", Child(content.gameObject, "Work Area", true).AddComponent<WorkArea>());
            Set(ruler, "markersParent", Child(content.gameObject, "Markers", true));
            Set(ruler, "graphOffsetSpacer", Child(content.gameObject, "Graph Offset", true));
            foreach (string template in new[] { "template0", "templateStandard", "templateFinal", "templateSpacer", "dummySpacer" })
            {
                GameObject t = Child(content.gameObject, template, true);
                Set(t.AddComponent<TimeStampMarker>(), "layoutElement", t.AddComponent<LayoutElement>());
                Set(ruler, template, t);
            }
            rulerClicks = Child(rulerObject, "Clicks", true).AddComponent<TimeStampClickHandler>();
            Set(rulerClicks, "timeStampView", ruler);
            areaStart = Handle(rulerObject, false);
            areaEnd = Handle(rulerObject, true);

            ui.SetActive(true);
            ruler.Configure();
            ruler.Redraw();
            scene.Frames(1);
        }

        WorkAreaEnd Handle(GameObject parent, bool isMax)
        {
            WorkAreaEnd handle = Child(parent, isMax ? "Area End" : "Area Start", true).AddComponent<WorkAreaEnd>();
            Set(handle, "isMax", isMax);
            Set(handle, "timeStampView", ruler);
            Set(handle, "container", rulerClicks.transform);
            return handle;
        }

        /// <summary>A servo made as the create tab makes parts.</summary>
        public Servo AddServo()
        {
            Servo servo = new Servo();
            PartSpawnArguments arguments = new PartSpawnArguments { part = servo, isNew = true, localRot = Quaternion.identity };
            PartSpawner.Instance.SpawnNew(new List<PartSpawnArguments> { arguments }, false, servo, true);
            scene.Frames(1);
            return servo;
        }

        /// <summary>Moves the playhead to the frame and keys the servo there, as an edit jog does.</summary>
        public void Key(Servo servo, int frame, float movement)
        {
            EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime(frame));
            Anim.HandleKeyframableJog(new MovementDriverTarget(servo.GetAnimatableDriver(), movement));
            Settle();
        }

        public void Settle()
        {
            scene.FramesUntil(() => MovementManager.Instance.inProgressSequence == null, 5);
        }

        /// <summary>Runs frames with real time passing between them until the condition holds.</summary>
        public bool Until(Func<bool> condition, float seconds = 5, Action eachFrame = null)
        {
            return scene.FramesUntil(() =>
            {
                System.Threading.Thread.Sleep(15);
                eachFrame?.Invoke();
                return condition();
            }, seconds);
        }

        public static float Pose(Servo servo)
        {
            return ((MovementDriverTarget)servo.GetAnimatableDriver().GetCurrentTarget()).targetMovement;
        }

        /// <summary>The curve's value for the servo's track at the playtime.</summary>
        public static float Curve(Servo servo, float playtime)
        {
            BotAnimationTrack track = Anim.selectedAnimationClip.GetAnimationTrackForAnimatable(servo);
            return ((MovementDriverTarget)track.GetDriverTarget(playtime)).targetMovement;
        }

        /// <summary>A pointer event at a screen x on the ruler (whose left edge is at x 0).</summary>
        public static PointerEventData At(float x)
        {
            return new PointerEventData(EventSystem.current) { position = new Vector2(x, 0) };
        }

        /// <summary>Writes a mono 16-bit PCM WAV of the given length.</summary>
        public static string Wav(string path, float seconds, int rate = 8000)
        {
            int samples = (int)(seconds * rate);
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                w.Write("RIFF".ToCharArray()); w.Write(36 + samples * 2); w.Write("WAVE".ToCharArray());
                w.Write("fmt ".ToCharArray()); w.Write(16); w.Write((short)1); w.Write((short)1);
                w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
                w.Write("data".ToCharArray()); w.Write(samples * 2);
                for (int i = 0; i < samples; i++)
                {
                    w.Write((short)(Math.Sin(i * 0.1) * 8000));
                }
            }
            return path;
        }

        /// <summary>Answers the next file dialog with the path, as the user typing it.</summary>
        public static void Choose(string path)
        {
            Console.SetIn(new StringReader(path + "\n"));
        }

        public static GameObject Child(GameObject parent, string name, bool rect = false)
        {
            GameObject child = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        public static void Set(object target, string name, object value)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, flags);
                if (field != null)
                {
                    field.SetValue(target, value);
                    return;
                }
                PropertyInfo property = t.GetProperty(name, flags | BindingFlags.DeclaredOnly);
                if (property != null)
                {
                    property.SetValue(target, value);
                    return;
                }
            }
            throw new MissingMemberException(target.GetType().Name, name);
        }
    }
}
