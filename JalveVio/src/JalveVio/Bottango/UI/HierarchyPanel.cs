/*
 * Keeps a tree view of parts in step with the scene's part hierarchy in both directions. Events
 * from EventsManager (part created, destroyed, reparented or reindexed, and mode changes) add,
 * remove or move tree items. Edits made in the tree, such as selection and drag reordering, are
 * applied to part transforms and recorded as undo command states. Tree items are found by building
 * a fresh HierarchyCellItemData for a part and asking the tree for it. Solo mode clears the tree
 * and sets rebuildOnModeChange, so the next Animate, Configure or Media mode rebuilds every item
 * from PartDepot.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using JalveVio.Core.Transitionable;
using UnityEngine;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Handles all Hierarchy Panel UI events and input handling.
    /// </summary>
    public class HierarchyPanel : ActivatableBaseMenu, ITreeViewViewProvider
    {        
        /// <summary>
        /// A Reference to the TonicTreeView object that displays the hierarchy.
        /// </summary>
        public TonicTreeView treeView;

        /// <summary>
        /// The template HierarchyCellItemView for item cells, which gets cloned as new cells are created.
        /// </summary>
        public TonicTreeViewItemView viewTemplate;

        /// <summary>
        /// Called when the user clicks the create part view in the hierarchy, opening the create tab.
        /// </summary>
        public JalveVioButton createButton;
        /// <summary>
        /// The TransitionalObject that shows/hides the create button.
        /// </summary>
        public TransitionableObject createButtonTransition;
        
        /// <summary>
        /// Parts that are valid for drag-and-drop part-adapting.
        /// </summary>
        private List<Part> validIndicatedParts;

        /// <summary>
        /// Whether we need to rebuild the tree when returning from Solo mode.
        /// </summary>
        private bool rebuildOnModeChange;

        /// <summary>
        /// Used to ignore hierarchy calls when doing some heavier auto-handling.
        /// </summary>
        private bool ignoreReparentEvents = false;

        /// <summary>
        /// Sets up this object to display and accept input from the user.
        /// </summary>
        public override void Configure()
        {
            base.Configure();

            // Passing this panel as the view provider makes the tree call CreateViewForItem for
            // each new cell. The shared part selection set ties tree selection to the rest of the
            // studio.
            treeView.Configure(this, StudioSelectionManager.Instance.PartSelectionSet);
            treeView.onSelectionChanged += OnTreeViewSelectionChanged;
            treeView.onHierarchyChanged += OnTreeViewHierarchyChanged;
            treeView.onInvalidDragStarted += OnInvalidDragStarted;
            // The template stays hidden so it never shows as a cell itself; only its clones are
            // displayed.
            viewTemplate.gameObject.SetActive(false);
            StudioSelectionManager.Instance.PartSelectionSet.onSelectionChanged += HandlePartSelectionChanged;
        }

        public override void OnDestroy()
        {
            // Handlers are removed only if Configure ran, because Configure is where they were
            // attached.
            if(configured)
            {
                treeView.onSelectionChanged -= OnTreeViewSelectionChanged;
                treeView.onHierarchyChanged -= OnTreeViewHierarchyChanged;
                treeView.onInvalidDragStarted -= OnInvalidDragStarted;

                // The selection manager may already be gone during teardown, so it is checked
                // before unsubscribing.
                if (StudioSelectionManager.Instance != null)
                {
                    StudioSelectionManager.Instance.PartSelectionSet.onSelectionChanged -= HandlePartSelectionChanged;
                }
            }
        }

        /// <summary>
        /// When the selection changes elsewhere, this expands the direct parent item of each
        /// selected part so the selected cells can be seen. Top-level parts have no parent item and
        /// add nothing.
        /// </summary>
        private void HandlePartSelectionChanged(List<ISelectable> selectedItems, List<ISelectable> newlySelected, List<ISelectable> unselected)
        {
            List<Part> parts = SelectionUtil.CurrentSelectionToParts();

            List<TonicTreeViewItem> expandItems = new List<TonicTreeViewItem>();

            foreach(Part part in parts)
            {
                TonicTreeViewItem item = treeView.GetItem(new HierarchyCellItemData(part));
                TonicTreeViewItem parentItem = treeView.GetItemParent(item);
                if(parentItem!=null)
                {
                    expandItems.Add(parentItem);
                }
            }

            treeView.ExpandItems(expandItems);
        }

        /// <summary>
        /// Maps the old and new tree selections to parts, dropping any selectable that isn't a
        /// Part, and records one undo state for the change. For example, clicking B while A was
        /// selected records old [A] and new [B].
        /// </summary>
        private void OnTreeViewSelectionChanged(List<TonicTreeViewItem> newSelection, List<TonicTreeViewItem> oldSelection)
        {
            List<Part> oldSelectionParts = new List<Part>();
            foreach (TonicTreeViewItem oldItem in oldSelection)
            {
                ISelectable selectable = oldItem.data.GetSelectable();
                if (selectable is Part part)
                {
                    oldSelectionParts.Add(part);
                }
            }

            List<Part> newSelectionParts = new List<Part>();
            foreach (TonicTreeViewItem newItem in newSelection)
            {
                ISelectable selectable = newItem.data.GetSelectable();
                if (selectable is Part part)
                {
                    newSelectionParts.Add(part);
                }
            }

            PartSelectionCommandState stateToRecord = new PartSelectionCommandState(oldSelectionParts, newSelectionParts);
            StudioUndo.Instance.RegisterCommandState(stateToRecord);
        }

        /// <summary>
        /// Applies drag-and-drop tree changes to the scene. Each moved part and all its descendants
        /// are gathered once into changedParts, which later drives the physics chain check. One
        /// undo state is kept per change.
        /// </summary>
        private void OnTreeViewHierarchyChanged(List<TonicTreeView.TreeViewHierarchyChange> changes)
        {
            List<ICommandState> commandStates = new List<ICommandState>();
            List<Part> changedParts = new List<Part>();

            // While this is set, this panel's own UIEvent_PartReparented handling is skipped,
            // because the tree already shows the move.
            ignoreReparentEvents = true;
            foreach (var change in changes)
            {
                Part changedPart = (change.item.data as HierarchyCellItemData).target;

                if (!changedParts.Contains(changedPart))
                {
                    changedParts.Add(changedPart);
                }

                foreach (Part childPart in PartDepot.Instance.GetAllChildPartsRecursive(changedPart))
                {
                    if (!changedParts.Contains(childPart))
                    {
                        changedParts.Add(childPart);
                    }
                }

                // The old parent and sibling index are read before any move so the undo state can
                // restore them.
                Part oldParent = changedPart.GetParent();
                int oldSiblingIndex = changedPart.partView.transform.GetSiblingIndex();

                // A null change.newParent means the part was dropped at the top level.
                Part newParent = null;
                if (change.newParent != null)
                {
                    newParent = (change.newParent.data as HierarchyCellItemData).target;
                }

                // SetParent with worldPositionStays true keeps the part's world pose. The home
                // local position and rotation are then taken from the new local transform, so the
                // part stays where it was on screen under its new parent.
                if (oldParent != newParent)
                {
                    if (change.newParent != null)
                    {
                        changedPart.partView.transform.SetParent(newParent.partView.transform, true);
                        changedPart.partView.transform.SetSiblingIndex(change.newIndex);
                    }
                    else
                    {
                        // Top-level parts live under PartSpawner's partTopLevelParent rather than
                        // having no transform parent.
                        changedPart.partView.transform.SetParent(PartSpawner.Instance.partTopLevelParent, true);
                        changedPart.partView.transform.SetSiblingIndex(change.newIndex);
                    }

                    changedPart.SetHomeLocalPosition(changedPart.partView.transform.localPosition, false);
                    changedPart.SetHomeLocalRotation(changedPart.partView.transform.localRotation, false);
                    EventsManager.Instance.SendEvent(new UIEvent_PartReparented(changedPart, newParent));
                }
                else
                {
                    //We don't want to overwrite the Part State
                    if (changedPart.GetSiblingIndex() != change.newIndex)
                    {
                        // With the parent unchanged, only the sibling order moves, and only when
                        // it differs. Home pose is left alone.
                        changedPart.partView.transform.SetSiblingIndex(change.newIndex);
                    }
                }
                // A state is recorded for every change, including ones that only reorder siblings.
                PartHierarchyChangedCommandState commandState = new PartHierarchyChangedCommandState(changedPart, newParent, change.newIndex, oldParent, oldSiblingIndex);
                commandStates.Add(commandState);
            }


            ignoreReparentEvents = false;
            // After the moves, any changed joint whose chain's root structure is no longer among
            // its ancestors loses its node from that chain. Nodes are grouped per chain so each
            // chain gets one RemoveNodes call. For example, dragging joint J out from under
            // structure S, the root of J's chain, to the top level removes J's node.
            Dictionary<PhysicsChain, List<PhysicsChainNode>> chainNodesRemoved = new Dictionary<PhysicsChain, List<PhysicsChainNode>>();
            foreach (Part part in changedParts)
            {
                if (part is ArticulationJoint partAsJoint && partAsJoint.associatedNode != null)
                {
                    ArticulationJoint curPartAsJoint = (part as ArticulationJoint);
                    Structure chainRootParentStructure = curPartAsJoint.associatedNode.parentChain.root.rootStructure;

                    //if the node's associated physics chain root's structure is no longer its parent, remove it
                    if (!PartDepot.Instance.GetAllParentsInAscendingOrderOfPart(curPartAsJoint).Contains(chainRootParentStructure))
                    {
                        if (!chainNodesRemoved.ContainsKey(curPartAsJoint.associatedNode.parentChain))
                        {
                            chainNodesRemoved.Add(curPartAsJoint.associatedNode.parentChain, new List<PhysicsChainNode>());
                        }
                        chainNodesRemoved[curPartAsJoint.associatedNode.parentChain].Add(curPartAsJoint.associatedNode);
                    }
                }
            }

            foreach (PhysicsChain chain in chainNodesRemoved.Keys)
            {
                chain.RemoveNodes(chainNodesRemoved[chain]);
            }


            // A single compound undo state holds every per-part move together with the removed
            // chain nodes, so both are undone as one step.
            StudioUndo.Instance.RegisterCommandState(new PartsHierarchyChangedCommandState(commandStates, chainNodesRemoved));

        }

        /// <summary>
        /// Handler for interactions with the create button.
        /// </summary>
        public void HandleCreateClicked()
        {
            // The panel only broadcasts the click; opening the create tab is left to whatever
            // handles this event.
            EventsManager.Instance.SendEvent(new UIEvent_PartCreateButtonClicked());
        }

        /// <summary>
        /// Responds to events other classes have sent to the EventsManager.
        /// </summary>
        /// <param name="baseEvent">The event to respond to.</param>
        public override void HandleEvent(BaseEvent baseEvent)
        {
            if(baseEvent is UIEvent_PartCreated partCreatedEvent)
            {
                // A new part is inserted at its reported sibling index. When it has a parent, that
                // parent is expanded so the new cell can be seen.
                HierarchyCellItemData itemToAdd = new HierarchyCellItemData(partCreatedEvent.part);

                HierarchyCellItemData parentData = null;
                if(partCreatedEvent.parent != null)
                {
                    parentData = new HierarchyCellItemData(partCreatedEvent.parent);
                }

                treeView.AddItem(itemToAdd, parentData, partCreatedEvent.siblingIndex);

                if(partCreatedEvent.parent != null)
                {
                    treeView.ExpandItems(new List<TonicTreeViewItem> { treeView.GetItem(new HierarchyCellItemData(partCreatedEvent.parent))});
                }
            }
            else if (baseEvent is UIEvent_PartsDestroyed partsDestroyedEvent)
            {
                // Parts with no item in the tree are skipped, and the rest are removed in one
                // batch.
                List<TonicTreeViewItem> itemsToRemove = new List<TonicTreeViewItem>();
                foreach (var part in partsDestroyedEvent.parts)
                {
                    ITreeViewItemData itemTemp = new HierarchyCellItemData(part);
                    TonicTreeViewItem item = treeView.GetItem(itemTemp);
                    if (item != null)
                    {
                        itemsToRemove.Add(item);
                    }
                }
                treeView.RemoveItems(itemsToRemove);
            }
            else if (baseEvent is UIEvent_ShowTabCreate)
            {
                // The create button stays disabled while the create tab is open. It is re-enabled
                // when the tab hides or when tab content fill is spawned or despawned.
                createButton.desiredInteractableState = false;
            }
            else if (baseEvent is UIEvent_HideTabCreate || baseEvent is UIEvent_TabContentFillSpawned || baseEvent is UIEvent_TabContentFillDeSpawned)
            {
                createButton.desiredInteractableState = true;
            }
            else if (baseEvent is UIEvent_BeginIndication)
            {
                // During drag-and-drop part adapting, tree dragging and the create button are
                // turned off. They come back on at UIEvent_EndIndication.
                treeView.SetCanDrag(false);
                createButton.desiredInteractableState = false;
            }
            else if (baseEvent is UIEvent_EndIndication)
            {
                treeView.SetCanDrag(true);
                createButton.desiredInteractableState = true;
            }
            else if (baseEvent is UIEvent_SetModeAnimate)
            {
                // Animate mode hides the create button and forbids tree dragging. If the tree was
                // cleared for Solo, it is rebuilt here first.
                createButtonTransition.Hide();
                if (rebuildOnModeChange)
                {
                    RebuildForAllParts();
                    rebuildOnModeChange = false;
                }
                treeView.SetCanDrag(false);
            }
            else if (baseEvent is UIEvent_SetModeConfigure)
            {
                // Configure mode is the mode that shows the create button and allows tree
                // dragging.
                createButtonTransition.Show();
                if (rebuildOnModeChange)
                {
                    RebuildForAllParts();
                    rebuildOnModeChange = false;
                }
                treeView.SetCanDrag(true);
            }
            else if (baseEvent is UIEvent_SetModeMedia)
            {
                if (rebuildOnModeChange)
                {
                    RebuildForAllParts();
                    rebuildOnModeChange = false;
                }
            }
            else if (baseEvent is UIEvent_SetModeModelSolo)
            {
                // Solo mode empties the tree and marks it for rebuild when another mode is
                // entered.
                treeView.ClearAllItems();
                createButtonTransition.Hide();
                rebuildOnModeChange = true;
                treeView.SetCanDrag(false);
            }
            else if (baseEvent is UIEvent_ClearForFileOpening)
            {
                // Opening a file clears the tree without setting the rebuild flag, since the parts
                // of the opened file arrive through their own events.
                treeView.ClearAllItems();
            }
            else if (baseEvent is UIEvent_PartReparented reparentEvent)
            {
                // Reparents from elsewhere move the tree item and expand the new parent. They are
                // ignored while OnTreeViewHierarchyChanged is applying the tree's own moves.
                if (!ignoreReparentEvents)
                {
                    TonicTreeViewItem itemToReparent = treeView.GetItem(new HierarchyCellItemData(reparentEvent.part));
                    TonicTreeViewItem itemNewParent = treeView.GetItem(new HierarchyCellItemData(reparentEvent.newParent));

                    treeView.ReparentItem(itemToReparent, itemNewParent, false);
                    if (itemNewParent != null)
                    {
                        treeView.ExpandItems(new List<TonicTreeViewItem>() { itemNewParent });
                    }
                }
            }
            else if (baseEvent is UIEvent_PartIndexChanged indexEvent)
            {
                // Keeps the tree's sibling order matching an index change made outside the tree.
                TonicTreeViewItem itemToIndex = treeView.GetItem(new HierarchyCellItemData(indexEvent.part));
                treeView.ChangeItemIndex(itemToIndex, indexEvent.newIndex, false);
            }

            // Base handling runs after the panel-specific cases for every event.
            base.HandleEvent(baseEvent);
        }

        /// <summary>
        /// Creates a new instance of the item ('cell') view for a part in the hierarchy.
        /// </summary>
        /// <param name="item">The data to associate with the new view.</param>
        /// <returns>A new instance of the view for the a part in the hierarchy.</returns>
        public TonicTreeViewItemView CreateViewForItem(ITreeViewItemData item)
        {
            // The template is activated only for the copy, so the clone starts active while the
            // template itself stays hidden.
            viewTemplate.gameObject.SetActive(true);
            GameObject newView = GameObject.Instantiate(viewTemplate.gameObject);
            viewTemplate.gameObject.SetActive(false);
            TonicTreeViewItemView itemView = newView.GetComponent<TonicTreeViewItemView>();

            return itemView;
        }

        private void RebuildForAllParts()
        {
            // For each top-level part, the part itself is added first and then each child part
            // from PartHolder.
            List<Part> topLevelParts = PartDepot.Instance.GetTopLevelParts();

            foreach (Part part in topLevelParts)
            {
                RebuildPart(part);

                PartHolder holder = new PartHolder(part);
                List<Part> childrenParts = holder.GetAllChildParts();

                foreach (Part childPart in childrenParts)
                {
                    RebuildPart(childPart);
                }
            }
        }

        private void RebuildPart(Part part)
        {
            // The parent and sibling index both come from PartDepot, so the rebuilt tree matches
            // the stored hierarchy.
            HierarchyCellItemData itemToAdd = new HierarchyCellItemData(part);
            HierarchyCellItemData parentData = null;
            Part maybeParent = PartDepot.Instance.GetPartParent(part);
            if (maybeParent != null)
            {
                parentData = new HierarchyCellItemData(maybeParent);
            }
            treeView.AddItem(itemToAdd, parentData, PartDepot.Instance.GetPartSiblingIndex(part));
        }

        private void OnInvalidDragStarted()
        {
            // Only the first locked part found gets the locked-edit feedback, even if several
            // selected parts are locked.
            List<Part> selectedParts = SelectionUtil.CurrentSelectionToParts();
            foreach (Part part in selectedParts)
            {
                if (part.Locked)
                {
                    part.partView.HandleLockedEditAttempted();
                    return;
                }
            }
        }
    }
}
