/*
 * Covers edits to existing parts and their undo history: gizmo move, rotate and scale, duplicating
 * a subtree with its links, deleting after a confirmation modal, and renaming, recoloring and
 * hiding through registered command states. Assertions read both the part model
 * (HomeLocalPosition, HomeLocalRotation, Size) and the Unity view transforms, because the two must
 * agree after every undo and redo. Undo works last-in-first-out, so each test unwinds its edits in
 * reverse order.
 */
using System.Collections.Generic;
using BotTangoSerial;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using RTG;
using UnityEngine;
using Xunit;

namespace JalveVio.Tests
{
    public class EditTests
    {
        [Fact]
        public void GizmoMoveRotateResizeUndoRedo()
        {
            using TestScene scene = new TestScene();
            scene.NewProject();
            Part cube = scene.Spawn(new StructureCube());
            Part child = scene.Spawn(new StructureSphere(), cube, new Vector3(0, 0, 2));
            StudioSelectionManager.Instance.PartSelectionSet.SetSelection(cube);

            Gizmo move = PartsKit.GizmoOf(cube);
            Assert.True(move.BeginDrag(GizmoHandleId.PXSlider));
            // Offsets add up along X: 1 + 0.5 = 1.5.
            move.DragOffset(new Vector3(1, 0, 0), 1);
            move.DragOffset(new Vector3(0.5f, 0, 0), 0.5f);
            move.EndDrag();
            PartsKit.Near(new Vector3(1.5f, 0, 0), cube.HomeLocalPosition);
            // The child follows in world space, (1.5,0,0) + (0,0,2) = (1.5,0,2), while its own
            // home position stays (0,0,2).
            PartsKit.Near(new Vector3(1.5f, 0, 2), child.partView.transform.position);
            PartsKit.Near(new Vector3(0, 0, 2), child.HomeLocalPosition);

            ToolsManager.Instance.SetActiveTool(ToolsManager.Tool.Rotate);
            Gizmo rotate = PartsKit.GizmoOf(cube);
            // Switching tools gives the cube a different gizmo object, so the gizmo is looked up
            // again after every tool change.
            Assert.NotSame(move, rotate);
            rotate.BeginDrag(GizmoHandleId.YRotationSlider);
            rotate.DragRotation(Quaternion.Euler(0, 90, 0), 90);
            rotate.EndDrag();
            PartsKit.Near(Quaternion.Euler(0, 90, 0), cube.HomeLocalRotation);
            // A 90° turn about Y maps the child's local (0,0,2) to a world offset of (2,0,0).
            // Added to the parent's (1.5,0,0), that gives (3.5,0,0).
            PartsKit.Near(new Vector3(3.5f, 0, 0), child.partView.transform.position);

            ToolsManager.Instance.SetActiveTool(ToolsManager.Tool.Scale);
            Gizmo scale = PartsKit.GizmoOf(cube);
            scale.BeginDrag(GizmoHandleId.PXSlider);
            scale.DragScale(new Vector3(2, 1, 1));
            scale.EndDrag();
            // Scaling is recorded in the part's Size, which this assertion reads.
            PartsKit.Near(new Vector3(2, 1, 1), cube.Size);

            // Three undos run in reverse: scale, then rotation, then move. The one redo replays
            // only the move.
            PartsKit.Undo(scene);
            PartsKit.Near(Vector3.one, cube.Size);
            PartsKit.Undo(scene);
            PartsKit.Near(Quaternion.identity, cube.HomeLocalRotation);
            // With the rotation undone, the child is back at parent (1.5,0,0) + (0,0,2).
            PartsKit.Near(new Vector3(1.5f, 0, 2), child.partView.transform.position);
            PartsKit.Undo(scene);
            PartsKit.Near(Vector3.zero, cube.HomeLocalPosition);
            // Both the model and the view's localPosition return to the origin.
            PartsKit.Near(Vector3.zero, cube.partView.transform.localPosition);
            PartsKit.Redo(scene);
            PartsKit.Near(new Vector3(1.5f, 0, 0), cube.partView.transform.localPosition);
        }

        [Fact]
        public void DuplicateSelectionWithChildrenUndoRedo()
        {
            using TestScene scene = new TestScene();
            scene.NewProject();
            Part cube = scene.Spawn(new StructureCube(), null, new Vector3(1, 0, 0));
            Servo servo = scene.Spawn(new Servo(), cube);
            scene.Spawn(new OnOffEventCaster(), cube);
            ArticulationJoint joint = scene.Spawn(new ArticulationJoint(), cube);
            new MotorJointLink(joint, servo).RegisterWithJointAndMotor();
            StudioSelectionManager.Instance.PartSelectionSet.SetSelection(cube);
            // PartsKit.Ui sets duplicateButton before Awake runs, as a prefab would.
            ToolsDuplicate tools = PartsKit.Ui<ToolsDuplicate>("duplicateButton", new GameObject().AddComponent<UnityEngine.UI.Button>());
            scene.Frames(1);

            tools.HandleDuplicate();
            scene.Frames(1);
            Part copy = Assert.Single(PartsKit.Selected());
            // The copy takes the original's name with " Copy" appended.
            Assert.Equal("Cube Structure Copy", copy.Name);
            // The copy goes after the original at top level, at the same local (1,0,0) with no
            // offset.
            Assert.Equal(new List<Part> { cube, copy }, PartDepot.Instance.GetTopLevelParts());
            PartsKit.Near(new Vector3(1, 0, 0), copy.partView.transform.localPosition);
            // Children are copied in their original order (servo, event caster, joint), so indexes
            // 0 to 2 pick them.
            Servo servoCopy = Assert.IsType<Servo>(PartDepot.Instance.GetAllChildParts(copy)[0]);
            EffectorPart eventCopy = Assert.IsType<OnOffEventCaster>(PartDepot.Instance.GetAllChildParts(copy)[1]);
            Assert.NotSame(servo, servoCopy);
            ArticulationJoint jointCopy = Assert.IsType<ArticulationJoint>(PartDepot.Instance.GetAllChildParts(copy)[2]);
            // The joint-motor link is rebuilt between the copies in both directions rather than
            // pointing at the original servo.
            Assert.Same(servoCopy, jointCopy.motorLink.motor);
            Assert.Same(jointCopy.motorLink, Assert.Single(servoCopy.jointLinks));
            SerialController driver = SerialCommsManager.Instance.GetDefaultController();
            Assert.Contains(servoCopy, SerialCommsManager.Instance.controllerMetaData[driver].Effectors);

            PartsKit.Undo(scene);
            Assert.Equal(new List<Part> { cube }, PartDepot.Instance.GetTopLevelParts());
            // Four parts remain (cube, servo, caster, joint), so undo removes all four copies
            // together.
            Assert.Equal(4, PartDepot.Instance.GetAllParts().Count);
            Assert.DoesNotContain(servoCopy, SerialCommsManager.Instance.controllerMetaData[driver].Effectors);
            Assert.Equal(new List<Part> { cube }, PartsKit.Selected());
            PartsKit.Redo(scene);
            // Eight parts after redo: the four originals plus the four copies.
            Assert.Equal(8, PartDepot.Instance.GetAllParts().Count);
            Assert.Equal(new List<Part> { copy }, PartsKit.Selected());
            Assert.Contains(servoCopy, SerialCommsManager.Instance.controllerMetaData[driver].Effectors);
            Assert.Contains(eventCopy, SerialCommsManager.Instance.controllerMetaData[driver].Effectors);

            // A duplicated IK chain points at the copied parts and leaves the original's as they were.
            StructureSphere tip = scene.Spawn(new StructureSphere(), joint);
            IKChain ik = scene.Spawn(new IKChain());
            ik.rootJoint = joint;
            ik.TipPoint = tip;
            // Selecting the chain together with the cube duplicates both in one step.
            StudioSelectionManager.Instance.PartSelectionSet.SetSelection(new List<ISelectable> { cube, ik });
            tools.HandleDuplicate();
            scene.Frames(1);
            Assert.Same(joint, ik.rootJoint);
            Assert.Same(tip, ik.TipPoint);
            // The copy is found as the one IK chain that is not the original.
            IKChain ikCopy = PartDepot.Instance.GetParts<IKChain>().Find(c => c != ik);
            // The copy's root joint and tip point at the duplicated parts, not the originals.
            Assert.NotSame(joint, ikCopy.rootJoint);
            Assert.NotSame(tip, ikCopy.TipPoint);
        }

        /// <summary>
        /// DeleteAllSelectedParts only opens a modal. Nothing is deleted until its right-hand
        /// action runs.
        /// </summary>
        [Fact]
        public void DeleteSelectedAfterConfirmUndoRedo()
        {
            using TestScene scene = new TestScene();
            scene.NewProject();
            HierarchyPanel panel = PartsKit.Hierarchy();
            Part cube = scene.Spawn(new StructureCube());
            Servo servo = scene.Spawn(new Servo(), cube);
            Part other = scene.Spawn(new EmptyPoint());
            StudioSelectionManager.Instance.PartSelectionSet.SetSelection(cube);
            SerialController driver = SerialCommsManager.Instance.GetDefaultController();
            // The log must exist before the delete to capture the modal and destroy events.
            EventLog log = new EventLog();

            PartDepot.Instance.DeleteAllSelectedParts();
            GenericModalData modal = log.Last<UIEvent_ShowGenericModal>().modalData;
            Assert.Equal("Delete Selected Part?", modal.titleText);
            // All three parts are still present while the modal waits.
            Assert.Equal(3, PartDepot.Instance.GetAllParts().Count);
            modal.onButtonRightAction();
            scene.Frames(1);
            Assert.Equal(new List<Part> { other }, PartDepot.Instance.GetAllParts());
            // The destroy event lists the selected cube and then its child servo.
            Assert.Equal(new List<Part> { cube, servo }, log.Last<UIEvent_PartsDestroyed>().parts);
            Assert.Null(PartsKit.Row(panel, servo));
            Assert.DoesNotContain(servo, SerialCommsManager.Instance.controllerMetaData[driver].Effectors);
            Assert.Empty(PartsKit.Selected());

            PartsKit.Undo(scene);
            // Undo puts the cube back before `other`, re-parents the servo, rebuilds its row,
            // re-registers it with the driver and reselects the cube.
            Assert.Equal(new List<Part> { cube, other }, PartDepot.Instance.GetTopLevelParts());
            Assert.Same(cube, servo.GetParent());
            Assert.NotNull(PartsKit.Row(panel, servo));
            Assert.Contains(servo, SerialCommsManager.Instance.controllerMetaData[driver].Effectors);
            Assert.Equal(new List<Part> { cube }, PartsKit.Selected());
            PartsKit.Redo(scene);
            Assert.Equal(new List<Part> { other }, PartDepot.Instance.GetAllParts());
        }

        [Fact]
        public void RenameRecolorHideThroughUndo()
        {
            using TestScene scene = new TestScene();
            scene.NewProject();
            Part cube = scene.Spawn(new StructureCube());
            Part child = scene.Spawn(new StructureSphere(), cube);

            // Built before the rename so it captures the old name. The new name is set on the
            // state afterwards.
            PartNameChangeCommandState name = new PartNameChangeCommandState(cube);
            cube.Name = name.newName = "Arm";
            Color oldColor = cube.Color;
            cube.Color = Color.red;
            PartColorChangeCommandState color = new PartColorChangeCommandState(cube, oldColor, Color.red);
            cube.Visible = false;
            // The edits are applied directly, and this event makes the views react to the hidden
            // cube.
            JalveVio.Core.Events.EventsManager.Instance.SendEvent(new UIEvent_PartVisibilityChanged());
            // Registering states records them without applying them. The order name, color,
            // visibility means undo reverses visibility first.
            foreach (ICommandState state in new ICommandState[] { name, color, new PartVisibilityChangedCommandState(cube, true, false) })
            {
                StudioUndo.Instance.RegisterCommandState(state);
            }
            Assert.Equal("Arm", cube.partView.gameObject.name);
            // Hiding the parent also hides the child's model, although the child's own Visible
            // flag is untouched.
            Assert.False(child.partView.ShouldBeVisible());
            Assert.False(Fields.Get<GameObject>(child.partView, "modelParent").activeSelf);

            PartsKit.Undo(scene);
            Assert.True(cube.Visible);
            Assert.True(Fields.Get<GameObject>(child.partView, "modelParent").activeSelf);
            PartsKit.Undo(scene);
            Assert.Equal(oldColor, cube.Color);
            PartsKit.Undo(scene);
            // The view's GameObject name follows the part name back to "Cube Structure".
            Assert.Equal("Cube Structure", cube.partView.gameObject.name);
            PartsKit.Redo(scene);
            PartsKit.Redo(scene);
            PartsKit.Redo(scene);
            Assert.Equal("Arm", cube.Name);
            Assert.Equal(Color.red, cube.Color);
            // Three redos reapply all three edits, and hiding switches off the cube's own
            // modelParent.
            Assert.False(Fields.Get<GameObject>(cube.partView, "modelParent").activeSelf);
        }
    }
}
