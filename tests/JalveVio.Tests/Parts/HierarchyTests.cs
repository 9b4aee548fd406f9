/*
 * Tests operations that restructure the part tree: inserting a joint above selected siblings,
 * selecting rows in the hierarchy panel, reparenting by tree drag, and reordering rows. Each
 * operation is checked in the depot's part tree and in the hierarchy view, then undone and redone.
 * Reparenting must keep a part's world pose by recomputing its home position and rotation relative
 * to the new parent.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using UnityEngine;
using Xunit;

namespace JalveVio.Tests
{
    public class HierarchyTests
    {
        /// <summary>
        /// Inserts a joint above two top-level siblings and checks placement, order, child poses
        /// and undo/redo.
        /// </summary>
        [Fact]
        public void InsertJointAboveSelectedParts()
        {
            using TestScene scene = new TestScene();
            scene.NewProject();
            Part first = scene.Spawn(new EmptyPoint());
            Part a = scene.Spawn(new StructureCube(), null, new Vector3(0, 0, 0));
            Part b = scene.Spawn(new StructureSphere(), null, new Vector3(2, 0, 4));
            StudioSelectionManager.Instance.PartSelectionSet.SetSelection(new List<ISelectable> { a, b });
            CreateCellInsertJoint cell = PartsKit.Ui<CreateCellInsertJoint>("spawnButton", PartsKit.Button());
            // The button is enabled because both selected parts share one parent (top level).
            Assert.True(Fields.Get<JalveVio.Core.UI.JalveVioButton>(cell, "spawnButton").desiredInteractableState);

            cell.DoCreate(false);
            scene.Frames(1);
            ArticulationJoint joint = Assert.Single(PartDepot.Instance.GetParts<ArticulationJoint>());
            // The joint is placed at the midpoint of a (0,0,0) and b (2,0,4), which is (1,0,2).
            PartsKit.Near(new Vector3(1, 0, 2), joint.HomeLocalPosition);
            // Index 1 is where `a`, the first selected part, stood after `first`.
            Assert.Equal(1, joint.GetSiblingIndex());
            Assert.Equal(new List<Part> { a, b }, PartDepot.Instance.GetAllChildParts(joint));
            PartsKit.Near(new Vector3(2, 0, 4), b.partView.transform.position);
            // b stays at world (2,0,4), so its local position becomes (2,0,4) − (1,0,2) = (1,0,2).
            PartsKit.Near(new Vector3(1, 0, 2), b.HomeLocalPosition);
            Assert.Equal(new List<Part> { joint }, PartsKit.Selected());

            PartsKit.Undo(scene);
            Assert.Empty(PartDepot.Instance.GetParts<ArticulationJoint>());
            // Undo restores the original order and b's top-level home position (2,0,4), and
            // reselects a and b.
            Assert.Equal(new List<Part> { first, a, b }, PartDepot.Instance.GetTopLevelParts());
            PartsKit.Near(new Vector3(2, 0, 4), b.HomeLocalPosition);
            Assert.Equal(new List<Part> { a, b }, PartsKit.Selected());

            PartsKit.Redo(scene);
            // Fetched again because the joint after redo may not be the same object.
            joint = Assert.Single(PartDepot.Instance.GetParts<ArticulationJoint>());
            Assert.Equal(new List<Part> { first, joint }, PartDepot.Instance.GetTopLevelParts());
            Assert.Equal(new List<Part> { a, b }, PartDepot.Instance.GetAllChildParts(joint));
            PartsKit.Near(new Vector3(1, 0, 2), b.HomeLocalPosition);

            // A top-level part with a part under another parent is no valid selection.
            Part c = scene.Spawn(new StructureCube(), first);
            StudioSelectionManager.Instance.PartSelectionSet.SetSelection(new List<ISelectable> { joint, c });
            // A mixed-parent selection disables the button, and DoCreate then adds no joint and
            // leaves the existing one at top level.
            Assert.False(Fields.Get<JalveVio.Core.UI.JalveVioButton>(cell, "spawnButton").desiredInteractableState);
            cell.DoCreate(false);
            scene.Frames(1);
            Assert.Single(PartDepot.Instance.GetParts<ArticulationJoint>());
            Assert.Null(PartDepot.Instance.GetPartParent(joint));
        }

        /// <summary>
        /// Row clicks and added selections each become their own undo step, and undo keeps the
        /// tree's selected items in step with the part selection.
        /// </summary>
        [Fact]
        public void SelectRowsInHierarchyUndoRestoresEarlierSelection()
        {
            using TestScene scene = new TestScene();
            scene.NewProject();
            HierarchyPanel panel = PartsKit.Hierarchy();
            Part a = scene.Spawn(new StructureCube());
            Part b = scene.Spawn(new Servo());
            Part c = scene.Spawn(new StructureSphere(), a);
            // Spawning selects the last spawned part, so c is selected at the start.
            Assert.Equal(new List<Part> { c }, PartsKit.Selected());

            PartsKit.Row(panel, b).view.OnPointerClick(null);
            Assert.Equal(new List<Part> { b }, PartsKit.Selected());
            Assert.Equal(new List<TonicTreeViewItem> { PartsKit.Row(panel, b) }, panel.treeView.selectedItems);
            panel.treeView.AddSelection(new List<TonicTreeViewItem> { PartsKit.Row(panel, a) });
            // AddSelection appends, giving the order b then a.
            Assert.Equal(new List<Part> { b, a }, PartsKit.Selected());

            // The first undo drops the added row, and the second returns to the spawn-time
            // selection of c.
            PartsKit.Undo(scene);
            Assert.Equal(new List<Part> { b }, PartsKit.Selected());
            Assert.Equal(new List<TonicTreeViewItem> { PartsKit.Row(panel, b) }, panel.treeView.selectedItems);
            PartsKit.Undo(scene);
            Assert.Equal(new List<Part> { c }, PartsKit.Selected());
            // c's row view is active even though c sits under a.
            Assert.True(PartsKit.Row(panel, c).view.gameObject.activeSelf);
            PartsKit.Redo(scene);
            PartsKit.Redo(scene);
            // After the two redos the selection reads a then b.
            Assert.Equal(new List<Part> { a, b }, PartsKit.Selected());
        }

        [Fact]
        public void ReparentInTreeKeepsWorldPoseUndoRedo()
        {
            using TestScene scene = new TestScene();
            scene.NewProject();
            HierarchyPanel panel = PartsKit.Hierarchy();
            Part parent = scene.Spawn(new StructureCube(), null, new Vector3(1, 2, 3));
            // The parent is turned 90° about Y, so reparenting must undo that turn in the child's
            // local pose.
            parent.SetHomeLocalRotation(Quaternion.Euler(0, 90, 0));
            Part child = scene.Spawn(new StructureSphere(), null, new Vector3(1, 2, 5));
            Part other = scene.Spawn(new EmptyPoint());

            panel.treeView.ReparentItem(PartsKit.Row(panel, child), PartsKit.Row(panel, parent), true);
            scene.Frames(1);
            Assert.Same(parent, child.GetParent());
            PartsKit.Near(new Vector3(1, 2, 5), child.partView.transform.position);
            // The world offset (0,0,2) from the parent, turned by −90° about Y, gives local
            // (−2,0,0). The local rotation of −90° cancels the parent's +90°.
            PartsKit.Near(new Vector3(-2, 0, 0), child.HomeLocalPosition);
            PartsKit.Near(Quaternion.Euler(0, -90, 0), child.HomeLocalRotation);
            Assert.Equal(new List<Part> { parent, other }, PartDepot.Instance.GetTopLevelParts());

            // Moves `other` to index 0 among the top-level rows, which is a separate undo step.
            panel.treeView.ChangeItemIndex(PartsKit.Row(panel, other), 0, true);
            Assert.Equal(new List<Part> { other, parent }, PartDepot.Instance.GetTopLevelParts());

            PartsKit.Undo(scene);
            Assert.Equal(new List<Part> { parent, other }, PartDepot.Instance.GetTopLevelParts());
            PartsKit.Undo(scene);
            Assert.Null(child.GetParent());
            // Back at top level, the home position equals the world position (1,2,5), and the
            // child returns to its old slot between parent and other.
            PartsKit.Near(new Vector3(1, 2, 5), child.HomeLocalPosition);
            Assert.Equal(new List<Part> { parent, child, other }, PartDepot.Instance.GetTopLevelParts());
            Assert.Null(panel.treeView.GetItemParent(PartsKit.Row(panel, child)));

            PartsKit.Redo(scene);
            Assert.Same(parent, child.GetParent());
            PartsKit.Near(new Vector3(-2, 0, 0), child.HomeLocalPosition);
            // Redo restores the tree view's parent row as well as the model's parent.
            Assert.Same(PartsKit.Row(panel, parent), panel.treeView.GetItemParent(PartsKit.Row(panel, child)));
        }
    }
}
