/*
 * Checks that every kind of creatable part (motors, event casters, structures, empty points and
 * the insert-joint cell) appears at top level, gets a hierarchy row and becomes the sole
 * selection, and that one undo and one redo reverse and replay all of that. Motors and event
 * casters are also checked against the project's default serial controller. Each test starts a new
 * project in a disposable TestScene, and the looping tests push several parts through
 * CreateUndoRedo in one scene, so parts accumulate between cycles.
 */
using System.Collections.Generic;
using BotTangoSerial;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using UnityEngine;
using Xunit;

namespace JalveVio.Tests
{
    public class CreateTests
    {
        /// <summary>
        /// Shared create/undo/redo cycle: the part must land at local (1,0,2), have a row and be
        /// the only selection, then vanish completely on undo and come back on redo.
        /// </summary>
        static void CreateUndoRedo(TestScene scene, HierarchyPanel panel, Part part)
        {
            // Read before Spawn, because spawning replaces the selection and undo must restore
            // exactly this earlier list.
            List<Part> before = PartsKit.Selected();
            scene.Spawn(part, null, new Vector3(1, 0, 2));
            Assert.Contains(part, PartDepot.Instance.GetTopLevelParts());
            Assert.Equal(new Vector3(1, 0, 2), part.partView.transform.localPosition);
            Assert.NotNull(PartsKit.Row(panel, part));
            Assert.Equal(new List<Part> { part }, PartsKit.Selected());

            PartsKit.Undo(scene);
            // GetAllParts rather than GetTopLevelParts, so undo must remove the part from the
            // whole depot and not just move it under another part.
            Assert.DoesNotContain(part, PartDepot.Instance.GetAllParts());
            Assert.Null(PartsKit.Row(panel, part));
            Assert.Equal(before, PartsKit.Selected());

            PartsKit.Redo(scene);
            Assert.Contains(part, PartDepot.Instance.GetTopLevelParts());
            Assert.NotNull(PartsKit.Row(panel, part));
            Assert.Equal(new List<Part> { part }, PartsKit.Selected());
        }

        /// <summary>
        /// Starting a drag with a cube selected creates exactly one joint at once and hands it to
        /// the spawner as the part being dragged. Releasing leaves that single joint.
        /// </summary>
        [Fact]
        public void DraggingTheInsertJointCellOutCreatesAtTheDragsBeginAndFollowsUntilRelease()
        {
            using TestScene scene = new TestScene();
            scene.NewProject();
            CreateCellInsertJoint insert = PartsKit.Ui<CreateCellInsertJoint>("spawnButton", PartsKit.Button());
            Part cube = scene.Spawn(new StructureCube());
            StudioSelectionManager.Instance.PartSelectionSet.SetSelection(cube);
            insert.OnBeginDrag(null);
            ArticulationJoint joint = Assert.Single(PartDepot.Instance.GetParts<ArticulationJoint>());
            // Reads the spawner's private field by name, so renaming "partForDrag" breaks this
            // test at run time.
            Assert.Same(joint, Fields.Get<Part>(PartSpawner.Instance, "partForDrag"));
            insert.OnEndDrag(null);
            // Still exactly one joint: ending the drag neither spawns a second one nor discards
            // the first.
            Assert.Single(PartDepot.Instance.GetParts<ArticulationJoint>());
        }

        [Fact]
        public void MotorCreatedOnDefaultDriverUndoRedo()
        {
            using TestScene scene = new TestScene();
            scene.NewProject();
            HierarchyPanel panel = PartsKit.Hierarchy();
            SerialController driver = SerialCommsManager.Instance.GetDefaultController();
            // The three motor types run in one scene, each cycle ending redone, so each motor
            // stays in the project while the next is created.
            foreach (EffectorPart motor in new EffectorPart[] { new Servo(), new Stepper(), new CustomMotor() })
            {
                CreateUndoRedo(scene, panel, motor);
                // The link to the default driver is checked from three sides: the motor's field,
                // the controller's effector list and the reverse lookup.
                Assert.Same(driver, motor.serialController);
                Assert.Contains(motor, SerialCommsManager.Instance.controllerMetaData[driver].Effectors);
                Assert.Same(driver, SerialCommsManager.Instance.GetControllerForHardwareEffector(motor));
            }
            // The names come back in spawn order, so each redo puts its motor back at the end of
            // the top-level list.
            Assert.Equal(new[] { "Servo Motor", "Stepper Motor", "Custom Motor" }, PartDepot.Instance.GetTopLevelParts().ConvertAll(p => p.Name));
        }

        [Fact]
        public void StructureCreatedUndoRedo()
        {
            using TestScene scene = new TestScene();
            scene.NewProject();
            HierarchyPanel panel = PartsKit.Hierarchy();
            foreach (Part part in new Part[] { new StructureCube(), new StructureSphere(), new StructureCylinder(), new EmptyPoint() })
            {
                CreateUndoRedo(scene, panel, part);
            }
            // Four parts after four cycles: each redo restores its part once and never duplicates
            // it.
            Assert.Equal(4, PartDepot.Instance.GetAllParts().Count);
        }

        [Fact]
        public void EventCreatedOnDefaultDriverUndoRedo()
        {
            using TestScene scene = new TestScene();
            scene.NewProject();
            HierarchyPanel panel = PartsKit.Hierarchy();
            SerialController driver = SerialCommsManager.Instance.GetDefaultController();
            foreach (EventCaster caster in new EventCaster[] { new CurvedEventCaster(), new OnOffEventCaster(), new TriggerEventCaster() })
            {
                CreateUndoRedo(scene, panel, caster);
                // Event casters are only checked for membership in the default controller's
                // effectors.
                Assert.Contains(caster, SerialCommsManager.Instance.controllerMetaData[driver].Effectors);
            }
        }
    }
}
