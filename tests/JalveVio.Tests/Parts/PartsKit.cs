using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Transitionable;
using JalveVio.Core.UI;
using RTG;
using UnityEngine;

namespace JalveVio.Tests
{
    /// <summary>Steps the parts tests share: poses, undo, gizmos, UI cells.</summary>
    static class PartsKit
    {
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
            return TestScene.GizmoOf<ObjectTransformGizmo>(t => t.TargetObject == part.partView.gameObject);
        }

        /// <summary>A component on a new object, its fields set before Awake as a prefab's are.</summary>
        public static T Ui<T>(params object[] fields) where T : Component
        {
            GameObject go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            T c = go.AddComponent<T>();
            for (int i = 0; i < fields.Length; i += 2)
            {
                Fields.Set(c, (string)fields[i], fields[i + 1]);
            }
            go.SetActive(true);
            return c;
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
}
