/*
 * Tests the rules that limit edits: child lock keeps children's world pose while their parent
 * moves, locked parts refuse transforms, drags, insert and duplicate, deleting a joint unlinks
 * motors, physics chains and IK, and selection undo works outside edit mode. Drag selects a part,
 * takes the gizmo for the active tool and runs one drag step between BeginDrag and EndDrag. The
 * undo stack size is read through a private field to prove that refused actions record nothing.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using RTG;
using UnityEngine;
using Xunit;

namespace JalveVio.Tests
{
    public class RuleTests
    {
        /// <summary>
        /// Always begins on the +X slider handle, whatever the active tool. The step argument
        /// decides whether it moves or rotates.
        /// </summary>
        static void Drag(Part part, System.Action<Gizmo> step)
        {
            StudioSelectionManager.Instance.PartSelectionSet.SetSelection(part);
            Gizmo gizmo = PartsKit.GizmoOf(part);
            gizmo.BeginDrag(GizmoHandleId.PXSlider);
            step(gizmo);
            gizmo.EndDrag();
        }

        [Fact]
        public void ChildLockKeepsChildrenWorldPoseAndUndoesThemWithParent()
        {
            using TestScene scene = new TestScene();
            scene.NewProject();
            Part parent = scene.Spawn(new StructureCube());
            Part child = scene.Spawn(new StructureSphere(), parent, new Vector3(0, 0, 2));
            Part grandchild = scene.Spawn(new EmptyPoint(), child, new Vector3(1, 0, 0));
            ToolsManager.Instance.SetChildLock(true);

            Drag(parent, g => g.DragOffset(new Vector3(3, 0, 0), 3));
            PartsKit.Near(new Vector3(3, 0, 0), parent.HomeLocalPosition);
            PartsKit.Near(new Vector3(0, 0, 2), child.partView.transform.position);
            // Child lock offsets the parent's move: (0,0,2) − (3,0,0) = (−3,0,2), so the child
            // stays at world (0,0,2).
            PartsKit.Near(new Vector3(-3, 0, 2), child.HomeLocalPosition);
            // The grandchild keeps its local (1,0,0) under the unmoved child, so its world
            // position is (1,0,2).
            PartsKit.Near(new Vector3(1, 0, 2), grandchild.partView.transform.position);
            ToolsManager.Instance.SetActiveTool(ToolsManager.Tool.Rotate);
            Drag(parent, g => g.DragRotation(Quaternion.Euler(0, 90, 0), 90));
            PartsKit.Near(new Vector3(0, 0, 2), child.partView.transform.position);
            PartsKit.Near(Quaternion.identity, child.partView.transform.rotation);
            // The child's local rotation offsets the parent's 90° turn, so the child's world
            // rotation stays identity.
            PartsKit.Near(Quaternion.Euler(0, -90, 0), child.HomeLocalRotation);

            // Each undo restores the child's compensation together with the parent's change, as
            // one step per drag.
            PartsKit.Undo(scene);
            PartsKit.Near(Quaternion.identity, child.HomeLocalRotation);
            PartsKit.Undo(scene);
            PartsKit.Near(Vector3.zero, parent.HomeLocalPosition);
            PartsKit.Near(new Vector3(0, 0, 2), child.HomeLocalPosition);
            PartsKit.Near(new Vector3(0, 0, 2), child.partView.transform.position);

            ToolsManager.Instance.SetChildLock(false);
            ToolsManager.Instance.SetActiveTool(ToolsManager.Tool.Move);
            Drag(parent, g => g.DragOffset(new Vector3(3, 0, 0), 3));
            // With the lock off, the child moves with the parent and keeps its local (0,0,2).
            PartsKit.Near(new Vector3(3, 0, 2), child.partView.transform.position);
            PartsKit.Near(new Vector3(0, 0, 2), child.HomeLocalPosition);

            ToolsManager.Instance.SetChildLock(true);
            child.Locked = true;
            // With child lock on and the child locked, the parent's drag is refused and it stays
            // at (3,0,0).
            Drag(parent, g => g.DragOffset(new Vector3(1, 0, 0), 1));
            PartsKit.Near(new Vector3(3, 0, 0), parent.HomeLocalPosition);
            PartsKit.Near(new Vector3(3, 0, 2), child.partView.transform.position);
        }

        [Fact]
        public void LockedPartsRefuseMovesDragsInsertAndDuplicate()
        {
            using TestScene scene = new TestScene();
            scene.NewProject();
            HierarchyPanel panel = PartsKit.Hierarchy();
            ToolsDuplicate tools = PartsKit.Ui<ToolsDuplicate>("duplicateButton", new GameObject().AddComponent<UnityEngine.UI.Button>());
            CreateCellInsertJoint insert = PartsKit.Ui<CreateCellInsertJoint>("spawnButton", PartsKit.Button());
            scene.Frames(1);
            Part other = scene.Spawn(new StructureCube());
            Part locked = scene.Spawn(new StructureSphere(), null, new Vector3(1, 0, 0));
            locked.Locked = true;
            // The lock change is announced so that listeners, such as the buttons and rows, can
            // react.
            EventsManager.Instance.SendEvent(new UIEvent_PartLockChanged(locked));
            StudioSelectionManager.Instance.PartSelectionSet.SetSelection(other);
            // The undo count is taken here to show that none of the refused actions below records
            // anything.
            int undoCount = Fields.Get<Stack<ICommandState>>(StudioUndo.Instance, "undoStack").Count;

            Drag(locked, g => g.DragOffset(new Vector3(2, 0, 0), 2));
            ToolsManager.Instance.SetActiveTool(ToolsManager.Tool.Rotate);
            Drag(locked, g => g.DragRotation(Quaternion.Euler(0, 90, 0), 90));
            // Neither drag changed the model or the view.
            PartsKit.Near(new Vector3(1, 0, 0), locked.HomeLocalPosition);
            PartsKit.Near(new Vector3(1, 0, 0), locked.partView.transform.localPosition);
            PartsKit.Near(Quaternion.identity, locked.HomeLocalRotation);

            // Drag has made the locked part the selection, so duplicate and insert are disabled,
            // and DoCreate adds no joint.
            Assert.False(tools.duplicateButton.interactable);
            Assert.False(Fields.Get<JalveVio.Core.UI.JalveVioButton>(insert, "spawnButton").desiredInteractableState);
            insert.DoCreate(false);
            Assert.Empty(PartDepot.Instance.GetParts<ArticulationJoint>());

            TonicTreeViewItemView row = PartsKit.Row(panel, locked).view;
            row.OnPointerClick(null);
            row.OnBeginDrag(null);
            // A row drag released at screen origin leaves the top-level order unchanged.
            row.OnEndDrag(new UnityEngine.EventSystems.PointerEventData(null) { position = Vector2.zero });
            Assert.Equal(new List<Part> { other, locked }, PartDepot.Instance.GetTopLevelParts());
            Assert.Equal(undoCount, Fields.Get<Stack<ICommandState>>(StudioUndo.Instance, "undoStack").Count);
        }

        [Fact]
        public void DeleteUnlinksMotorPhysicsAndIKAndUndoRelinks()
        {
            using TestScene scene = new TestScene();
            scene.NewProject();
            StructureCube root = scene.Spawn(new StructureCube());
            ArticulationJoint joint = scene.Spawn(new ArticulationJoint(), root);
            StructureSphere tip = scene.Spawn(new StructureSphere(), joint);
            Servo servo = scene.Spawn(new Servo());
            MotorJointLink link = new MotorJointLink(joint, servo);
            link.RegisterWithJointAndMotor();
            // The chain is built with the joint as its only node and announced by event.
            PhysicsChain chain = new PhysicsChain(root, new List<ArticulationJoint> { joint });
            EventsManager.Instance.SendEvent(new UIEvent_PhysicsChainCreated(chain));
            IKChain ik = scene.Spawn(new IKChain());
            ik.rootJoint = joint;
            ik.TipPoint = tip;

            // Deleting the joint also removes its child tip.
            PartDepot.Instance.DeleteParts(new List<Part> { joint }, true);
            scene.Frames(1);
            // Only the root, servo and IK chain remain, with links, chain nodes and IK references
            // cleared.
            Assert.Equal(new List<Part> { root, servo, ik }, PartDepot.Instance.GetAllParts());
            Assert.Empty(servo.jointLinks);
            Assert.Null(joint.motorLink);
            Assert.Empty(chain.nodes);
            Assert.Null(ik.rootJoint);
            Assert.Null(ik.TipPoint);

            // Undo restores the same link object on both ends, the chain node and the IK
            // references.
            PartsKit.Undo(scene);
            Assert.Same(joint, tip.GetParent());
            Assert.Equal(new List<MotorJointLink> { link }, servo.jointLinks);
            Assert.Same(link, joint.motorLink);
            Assert.Same(joint, Assert.Single(chain.nodes).nodeJoint);
            Assert.Same(joint, ik.rootJoint);
            Assert.Same(tip, ik.TipPoint);
            PartsKit.Redo(scene);
            Assert.Empty(servo.jointLinks);
            Assert.Empty(chain.nodes);
        }

        [Fact]
        public void SelectionUndoRestoresEarlierSelectionInAnyModeWithoutDirtying()
        {
            using TestScene scene = new TestScene();
            scene.NewProject();
            HierarchyPanel panel = PartsKit.Hierarchy();
            Part a = scene.Spawn(new StructureCube());
            Part b = scene.Spawn(new StructureSphere());
            int count = Fields.Get<Stack<ICommandState>>(StudioUndo.Instance, "undoStack").Count;
            EventLog log = new EventLog();

            // The same two rows in a different order add only one undo entry, as count + 1 shows.
            panel.treeView.SetSelection(new List<TonicTreeViewItem> { PartsKit.Row(panel, a), PartsKit.Row(panel, b) });
            panel.treeView.SetSelection(new List<TonicTreeViewItem> { PartsKit.Row(panel, b), PartsKit.Row(panel, a) });
            Assert.Equal(count + 1, Fields.Get<Stack<ICommandState>>(StudioUndo.Instance, "undoStack").Count);
            // The undo stack change event reports effectsWriteStatus as false for a selection
            // change.
            Assert.False(log.Last<UIEvent_UndoStackChanged>().effectsWriteStatus);

            // Switching to animate mode first shows that selection undo still works there.
            EventsManager.Instance.SendEvent(new UIEvent_SetModeAnimate());
            scene.Frames(1);
            PartsKit.Undo(scene);
            // Undo restores b, the selection spawning left, in both the part selection and the
            // tree.
            Assert.Equal(new List<Part> { b }, PartsKit.Selected());
            Assert.Equal(new List<TonicTreeViewItem> { PartsKit.Row(panel, b) }, panel.treeView.selectedItems);
            // After this single undo, no further undo is available.
            Assert.False(StudioUndo.Instance.UndoAvailable);
        }
    }
}
