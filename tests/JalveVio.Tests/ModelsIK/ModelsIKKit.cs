/*
 * Shared helpers that the tests reach through using static. Spawn and Joint create new parts
 * through PartSpawner at a local position with identity rotation. Import writes a file under the
 * scene and loads it through the media menu. Turn drives the rotate gizmo, and Playhead moves the
 * playtime through an event; each then runs frames so the results can be observed.
 */
using System.Collections.Generic;
using System.IO;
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
        /// <summary>
        /// The default OBJ holds two named objects, Base and Arm, each a single triangle, with
        /// Arm's vertices lying between y 2 and y 3.
        /// </summary>
        public const string Obj = "o Base\nv 0 0 0\nv 1 0 0\nv 0 1 0\nf 1 2 3\no Arm\nv 0 2 0\nv 1 2 0\nv 0 3 0\nf 4 5 6\n";

        public static T Spawn<T>(T p, Part parent, Vector3 pos) where T : Part
        {
            PartSpawnArguments a = new PartSpawnArguments { isNew = true, part = p, parent = parent, localPos = pos, localRot = Quaternion.identity };
            PartSpawner.Instance.SpawnNew(new List<PartSpawnArguments> { a }, false, p, false);
            return p;
        }

        public static ArticulationJoint Joint(Part parent, Vector3 pos)
        {
            ArticulationJoint j = Spawn(new ArticulationJoint(), parent, pos);
            // Joints from this helper always turn about Z.
            j.axis = ArticulationJoint.AxisType.RotZ;
            return j;
        }

        /// <summary>Imports the OBJ through the media menu and waits until it is loaded.</summary>
        public static CustomModelMedia Import(TestScene scene, EventLog rec, string name, string text = Obj)
        {
            string path = scene.PathTo(name);
            File.WriteAllText(path, text);
            GameObject go = new GameObject("Media Menu");
            go.SetActive(false);
            MediaMenu menu = go.AddComponent<MediaMenu>();
            // The log is cleared here so the wait and the caller's checks see only this load. The
            // wait stops on load end or an error modal, or after five frames, and one more frame
            // runs before the lookup.
            rec.events.Clear();
            TestScene.Answer(path);
            menu.AddCustomModel();
            scene.FramesUntil(() => rec.Has<UIEvent_CustomModelLoadEnded>() || rec.Has<UIEvent_ShowGenericModal>(), 5);
            scene.Frames(1);
            // List.Find gives null when no media has the written path, which is how a failed
            // import shows up to callers.
            return CustomModelManager.Instance.customModelMedias.Find(m => m.mediaPath.GetPath(true) == path);
        }

        /// <summary>Selects the joint and turns it with its offset handle (Rotate tool).</summary>
        public static void Turn(TestScene scene, ArticulationJoint j, float degrees)
        {
            ToolsManager.Instance.SetActiveTool(ToolsManager.Tool.Rotate);
            StudioSelectionManager.Instance.PartSelectionSet.SetSelection(j);
            scene.Frames(1);
            Gizmo g = TestScene.GizmoOf<JointOffsetGizmo>(b => b.joint == j);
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
