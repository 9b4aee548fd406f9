using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using RTG;
using UnityEngine;

namespace JalveVio.Tests
{
    /// <summary>Shared steps for the model, IK, physics and pose tests.</summary>
    static class Kit
    {
        public const string Obj = "o Base\nv 0 0 0\nv 1 0 0\nv 0 1 0\nf 1 2 3\no Arm\nv 0 2 0\nv 1 2 0\nv 0 3 0\nf 4 5 6\n";

        public class Rec : IEventResponder
        {
            public readonly List<BaseEvent> events = new List<BaseEvent>();
            public Rec() { EventsManager.Instance.RegisterResponder(this); }
            public void HandleEvent(BaseEvent e) { events.Add(e); }
            public bool Has<T>() => events.Exists(e => e is T);
            public T Last<T>() where T : BaseEvent => (T)events.FindLast(e => e is T);
        }

        public static T Spawn<T>(T p, Part parent, Vector3 pos) where T : Part
        {
            PartSpawnArguments a = new PartSpawnArguments { isNew = true, part = p, parent = parent, localPos = pos, localRot = Quaternion.identity };
            PartSpawner.Instance.SpawnNew(new List<PartSpawnArguments> { a }, false, p, false);
            return p;
        }

        public static ArticulationJoint Joint(Part parent, Vector3 pos)
        {
            ArticulationJoint j = Spawn(new ArticulationJoint(), parent, pos);
            j.axis = ArticulationJoint.AxisType.RotZ;
            return j;
        }

        public static float Mv(IAnimatable a) => (a.GetAnimatableDriver().GetCurrentTarget() as MovementDriverTarget).targetMovement;

        /// <summary>Picks a file in the (console) file dialog, then runs the action.</summary>
        public static void Choose(string path, Action action)
        {
            Console.SetIn(new StringReader(path + "\n"));
            action();
        }

        /// <summary>Imports the OBJ through the media menu and waits until it is loaded.</summary>
        public static CustomModelMedia Import(TestScene scene, Rec rec, string name, string text = Obj)
        {
            string path = scene.PathTo(name);
            File.WriteAllText(path, text);
            GameObject go = new GameObject("Media Menu");
            go.SetActive(false);
            MediaMenu menu = go.AddComponent<MediaMenu>();
            rec.events.Clear();
            Choose(path, menu.AddCustomModel);
            scene.FramesUntil(() => rec.Has<UIEvent_CustomModelLoadEnded>() || rec.Has<UIEvent_ShowGenericModal>(), 5);
            scene.Frames(1);
            return CustomModelManager.Instance.customModelMedias.Find(m => m.mediaPath.GetPath(true) == path);
        }

        /// <summary>An inspector cell with the plainest objects in its unset scene references.</summary>
        public static T Cell<T>() where T : Component
        {
            GameObject go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            T c = go.AddComponent<T>();
            Fill(c);
            go.SetActive(true);
            return c;
        }

        static void Fill(Component c)
        {
            Assembly own = c.GetType().Assembly;
            for (Type t = c.GetType(); t != null && t.Assembly == own; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    bool scene = f.IsPublic || f.GetCustomAttribute<SerializeField>() != null;
                    if (!scene || f.GetValue(c) != null)
                    {
                        continue;
                    }
                    GameObject child = new GameObject(f.Name);
                    child.transform.SetParent(c.transform, false);
                    if (f.FieldType == typeof(GameObject))
                    {
                        f.SetValue(c, child);
                    }
                    else if (f.FieldType == typeof(List<GameObject>))
                    {
                        f.SetValue(c, new List<GameObject>());
                    }
                    else if (typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract)
                    {
                        Component k = child.AddComponent(f.FieldType);
                        if (f.FieldType.Assembly == own)
                        {
                            Fill(k);
                        }
                        f.SetValue(c, k);
                    }
                }
            }
        }

        public static Gizmo GizmoOf<T>(Func<T, bool> match) where T : GizmoBehaviour
        {
            foreach (Gizmo g in RTGizmosEngine.Get.Gizmos)
            {
                T b = g.GetFirstBehaviourOfType<T>();
                if (g.IsEnabled && b != null && match(b))
                {
                    return g;
                }
            }
            return null;
        }

        /// <summary>Selects the joint and turns it with its offset handle (Rotate tool).</summary>
        public static void Turn(TestScene scene, ArticulationJoint j, float degrees)
        {
            ToolsManager.Instance.SetActiveTool(ToolsManager.Tool.Rotate);
            StudioSelectionManager.Instance.PartSelectionSet.SetSelection(j);
            scene.Frames(1);
            Gizmo g = GizmoOf<JointOffsetGizmo>(b => b.joint == j);
            g.BeginDrag(0);
            g.DragRotation(Quaternion.identity, degrees);
            g.EndDrag();
            scene.Frames(1);
        }

        public static void Playhead(TestScene scene, int frame)
        {
            EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime(frame));
            scene.Frames(5);
        }
    }
}
