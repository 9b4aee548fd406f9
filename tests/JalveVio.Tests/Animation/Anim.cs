/*
 * Builds a fresh project with one spawned servo in Animate mode, then exposes the animation
 * singletons and an event log to the tests. The constructor's steps run in order: new project,
 * spawn, mode switch, one frame, and only then the event log. The helpers move the playhead and
 * wait for the resulting motion, key a motor through the same jog event the UI sends, and build
 * inactive UI components whose fields are filled by reflection. Dispose tears the scene down, so
 * every test holds an instance in a using declaration.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;

namespace JalveVio.Tests
{
    /// <summary>A new project with one servo, in Animate mode; what the animation tests start from.</summary>
    public class Anim : IDisposable
    {
        public readonly TestScene scene = new TestScene();
        /// <summary>
        /// Taken from a new EventLog after setup; tests search it for event types they expect a
        /// step to have raised.
        /// </summary>
        public readonly List<BaseEvent> events;
        public readonly Servo servo;
        /// <summary>
        /// These properties read the singletons on every access, so clip follows whichever clip is
        /// selected now, for example a clip just added with AddAnimationClip.
        /// </summary>
        public AnimationManager am => AnimationManager.Instance;
        public BotAnimationClip clip => am.selectedAnimationClip;
        public StudioUndo undo => StudioUndo.Instance;
        public StudioSelectionManager sel => StudioSelectionManager.Instance;

        public Anim()
        {
            scene.NewProject();
            servo = scene.Spawn(new Servo());
            EventsDispatcherManager.Instance.SetMode(EventsDispatcherManager.Mode.Animate);
            scene.Frames(1);
            // Created last, so the log starts after the spawn, the mode switch and the setup
            // frame.
            events = new EventLog().events;
        }

        public static void Send(BaseEvent e)
        {
            EventsManager.Instance.SendEvent(e);
        }

        public void Go(int frame)
        {
            // The int frame becomes the requested playtime.
            Send(new UIEvent_AttemptSetPlaytime(frame));
            // Runs frames until MovementManager has no sequence in progress, with 5 passed as
            // FramesUntil's second argument, so the motor's motion from the playtime change is
            // over before the next step.
            scene.FramesUntil(() => MovementManager.Instance.inProgressSequence == null, 5);
        }

        /// <summary>Poses the motor at the frame, as a jog in Animate mode does.</summary>
        public MovementKeyframe Key(Motor motor, int frame, float value)
        {
            // The jog keys at the playhead, so the playhead is moved to the target frame first.
            Go(frame);
            Send(new UIEvent_KeyframeEligableJogBegan(new List<IAnimatableDriverTarget> { new MovementDriverTarget(motor.GetAnimatableDriver(), value) }));
            // Reads back the key the jog made at that frame; the cast throws if that key is not a
            // MovementKeyframe.
            return (MovementKeyframe)Track(motor).GetKeyframeFromFrame(frame);
        }

        public BotAnimationTrack Track(IAnimatable a)
        {
            return clip.GetAnimationTrackForAnimatable(a);
        }

        public static List<int> Frames(BotAnimationTrack track)
        {
            return track.keyframes.ConvertAll(k => k.Frame);
        }

        public void Select(params BotKeyframe[] keys)
        {
            // Passing no keys hands an empty list to SetSelection.
            sel.KeyframeSelectionSet.SetSelection(new List<ISelectable>(keys));
        }

        /// <summary>A toolbar as its layout holds it: inactive, with the buttons its calls touch.</summary>
        public AnimationToolsPanel Tools()
        {
            // Arguments are field-name and value pairs; the tracks view is itself built by Make
            // with its own tree view child.
            return Make<AnimationToolsPanel>("pasteButton", typeof(JalveVioButton), "deleteMarkersButton", typeof(JalveVioButton),
                "animationTracksView", Make<AnimationTracksView>("treeView", typeof(TonicTreeView)));
        }

        /// <summary>A component on an inactive object; a Type value becomes a child component of that type.</summary>
        public static T Make<T>(params object[] fields) where T : Component
        {
            GameObject go = new GameObject(typeof(T).Name);
            // The object is deactivated before AddComponent, so Unity does not run the component's
            // Awake or OnEnable while its fields are still unset.
            go.SetActive(false);
            T c = go.AddComponent<T>();
            // fields alternates name and value, so an odd count throws on the missing value.
            for (int i = 0; i < fields.Length; i += 2)
            {
                object v = fields[i + 1];
                if (v is Type t)
                {
                    // The child takes the field's name and a RectTransform, and SetParent with
                    // false keeps its local values under the new parent.
                    GameObject child = new GameObject((string)fields[i], typeof(RectTransform));
                    child.transform.SetParent(go.transform, false);
                    // A GameObject type stores the child itself; any other type stores a new
                    // component of that type on the child.
                    v = t == typeof(GameObject) ? child : child.AddComponent(t);
                }
                // Values that are not Type objects, such as an existing component, are stored as
                // given.
                Fields.Set(c, (string)fields[i], v);
            }
            return c;
        }

        public static object Call(object o, string method, params object[] args)
        {
            // Finds an instance method of that name, public or not; a missing name throws on the
            // null result, and the return value is null for void methods.
            return o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(o, args);
        }

        public void Dispose()
        {
            scene.Dispose();
        }
    }
}
