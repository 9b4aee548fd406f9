using System.Collections.Generic;
using System.Reflection;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.Transitionable;
using JalveVio.Core.UI;
using RTG;
using UnityEngine;

namespace JalveVio.Tests
{
    /// <summary>Steps the parts tests share: a new project, creating parts as the create cells do, UI cells.</summary>
    static class PartsKit
    {
        public static void NewProject(TestScene scene)
        {
            EventsManager.Instance.SendEvent(new UIEvent_NewProjectLoaded());
            scene.Frames(2);
        }

        public static T Create<T>(TestScene scene, T part, Part parent = null, Vector3 pos = default) where T : Part
        {
            PartSpawnArguments args = new PartSpawnArguments { part = part, parent = parent, isNew = true, localPos = pos, localRot = Quaternion.identity };
            PartSpawner.Instance.SpawnNew(new List<PartSpawnArguments> { args }, false, part);
            scene.Frames(1);
            return part;
        }

        /// <summary>Unity's approximate equality, as the code compares poses.</summary>
        public static void Near(Vector3 expected, Vector3 actual)
        {
            Xunit.Assert.True(expected == actual, expected + " != " + actual);
        }

        public static void Near(Quaternion expected, Quaternion actual)
        {
            Xunit.Assert.True(expected == actual, expected + " != " + actual);
        }

        public static List<Part> Selected()
        {
            return SelectionUtil.CurrentSelectionToParts();
        }

        public static void Undo(TestScene scene)
        {
            StudioUndo.Instance.Undo();
            scene.Frames(1);
        }

        public static void Redo(TestScene scene)
        {
            StudioUndo.Instance.Redo();
            scene.Frames(1);
        }

        /// <summary>The enabled transform gizmo PartView shows on the selected part for the active tool.</summary>
        public static Gizmo GizmoOf(Part part)
        {
            foreach (Gizmo gizmo in RTGizmosEngine.Get.Gizmos)
            {
                ObjectTransformGizmo t = gizmo.GetFirstBehaviourOfType<ObjectTransformGizmo>();
                if (gizmo.IsEnabled && t != null && t.TargetObject == part.partView.gameObject)
                {
                    return gizmo;
                }
            }
            return null;
        }

        /// <summary>A component on a new object, its fields set before Awake as a prefab's are.</summary>
        public static T Ui<T>(params object[] fields) where T : Component
        {
            GameObject go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            T c = go.AddComponent<T>();
            for (int i = 0; i < fields.Length; i += 2)
            {
                Set(c, (string)fields[i], fields[i + 1]);
            }
            go.SetActive(true);
            return c;
        }

        public static void Set(object target, string name, object value)
        {
            for (System.Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f != null)
                {
                    f.SetValue(target, value);
                    return;
                }
            }
            throw new MissingFieldException(name);
        }

        public static T Get<T>(object target, string name)
        {
            for (System.Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f != null)
                {
                    return (T)f.GetValue(target);
                }
            }
            throw new MissingFieldException(name);
        }

        public static TransitionableObject Transition()
        {
            return new GameObject("Transition").AddComponent<ConvenientTransitionableObject>();
        }

        public static JalveVioButton Button()
        {
            return new GameObject("Button").AddComponent<JalveVioButton>();
        }

        /// <summary>The hierarchy panel in its plainest form: its tree, a row template, the create button.</summary>
        public static HierarchyPanel Hierarchy()
        {
            HierarchyPanel panel = Ui<HierarchyPanel>();
            panel.treeView = panel.gameObject.AddComponent<TonicTreeView>();
            panel.viewTemplate = new GameObject("Row").AddComponent<TonicTreeViewItemView>();
            panel.createButton = Button();
            panel.createButtonTransition = Transition();
            panel.Configure();
            return panel;
        }

        public static TonicTreeViewItem Row(HierarchyPanel panel, Part part)
        {
            return panel.treeView.GetItem(new HierarchyCellItemData(part));
        }
    }

    /// <summary>Records the events sent while it is registered.</summary>
    class EventLog : IEventResponder
    {
        public readonly List<BaseEvent> events = new List<BaseEvent>();

        public EventLog()
        {
            EventsManager.Instance.RegisterResponder(this);
        }

        public void HandleEvent(BaseEvent baseEvent)
        {
            events.Add(baseEvent);
        }

        public T Last<T>() where T : BaseEvent
        {
            return (T)events.FindLast(e => e is T);
        }
    }

    class MissingFieldException : System.Exception
    {
        public MissingFieldException(string name) : base(name)
        {
        }
    }
}
