using DG.Tweening;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Represents a Bottango Articulation Part in a hierarchy.
    /// Used by the TonicTreeView implementation.
    /// </summary>
    public class HierarchyCellItemView : TonicTreeViewExpandableItemView, IEventResponder, ISelectableView, IIndicatableView
    {
        /// <summary>
        /// The background image for this item ('cell') in the hierarchy.
        /// </summary>
        public Image cellImage;

        /// <summary>
        /// The text label that shows the item's name.
        /// </summary>
        public TextMeshProUGUI itemNameLabel;

        /// <summary>
        /// The image containing the 'flash' effect used whenever this item becomes indicated during drag-and-drop part-adaptation.
        /// </summary>
        public Image indicationFX;

        /// <summary>
        /// The parent GameObject containing the motor status 'light'.
        /// </summary>
        public GameObject motorStatusIndicatorParent;

        /// <summary>
        /// The motor status 'light' indicator.
        /// Must be on a child or same object as <seealso cref="motorStatusIndicatorParent"/>.
        /// </summary>
        public EffectorStatusIndicator motorStatusIndicator;
        

        /// <summary>
        /// The image shown when a part is locked, for all modes other than Solo.
        /// </summary>
        public GameObject lockedImage;

        /// <summary>
        /// The text color to use for unlocked parts.
        /// </summary>
        public Color normalTextColor;

        /// <summary>
        /// The text color to use for locked parts.
        /// </summary>
        public Color lockedTextColor;
        /// <summary>
        /// The text color to use for parts that haven't been created as structures.
        /// </summary>
        public Color subJointTextColor;

        public GameObject subJointIcon;

        public SerializedIconProvider iconProvider;

        /// <summary>
        /// Whether the indicatable 'flash' animation is currently running.
        /// </summary>
        private bool indicationInProgress;
        /// <summary>
        /// The DoTween tweener used to animate the indicatable 'flash' animation.
        /// </summary>
        private static Tweener indicationTweener;
        /// <summary>
        /// The color of the indicatable 'flash' animation during its most recent frame.
        /// </summary>
        private static Color indicationColor;


        /// <summary>
        /// The ArticulationPart that this View is for.
        /// </summary>
        private Part target;

        /// <summary>
        /// Configures this item for the data it's supposed to display.
        /// </summary>
        /// <param name="item">The item to configure with.</param>
        public override void Configure(TonicTreeViewItem item)
        {
            base.Configure(item);
            // The data is cast with "as", so an item whose data is not a HierarchyCellItemData
            // fails here with a null reference rather than an invalid cast.
            target = (item.data as HierarchyCellItemData).target;

            // Registering for events before SetInfo lets this cell react to part, chain, lock and
            // visibility events from the moment it is configured.
            EventsManager.Instance.RegisterResponder(this, true);
            SetInfo();

            // The view is registered against its part so the selection set can reach this cell;
            // HandleDestroy must undo both this registration and the handler added below.
            StudioSelectionManager.Instance.PartSelectionSet.RegisterSelectableView(target, this);
            StudioSelectionManager.Instance.PartSelectionSet.onSingleItemSelectionChanged += OnSingleItemSelectionChanged;
        }

        public override void HandleDestroy()
        {
            // Both managers are null-checked because either one may already be torn down when the
            // cell is destroyed.
            base.HandleDestroy();
            if (EventsManager.Instance != null)
            {
                EventsManager.Instance.RegisterResponder(this, false);
            }

            if (StudioSelectionManager.Instance != null)
            {
                StudioSelectionManager.Instance.PartSelectionSet.DeregisterSelectableView(this);
                StudioSelectionManager.Instance.PartSelectionSet.onSingleItemSelectionChanged -= OnSingleItemSelectionChanged;
            }
        }

        /// <summary>
        /// Rebuilds every visual cue from the part's current state. The order matters because later
        /// steps overwrite what earlier ones set: the lock branch resets the label color chosen by
        /// the joint branch, and visibility runs last so it sets only the alpha.
        /// </summary>
        public void SetInfo()
        {
            itemNameLabel.text = target.Name;
            // The status light starts hidden and is turned back on only for motors and event
            // casters, so a reused cell never keeps a stale light.
            motorStatusIndicatorParent.SetActive(false);

            iconProvider.SetIcon(cellImage, target);

            if (target is Motor motor)
            {
                motorStatusIndicatorParent.SetActive(true);
                motorStatusIndicator.Configure(target as Motor);
            }

            if (target is ArticulationJoint articulationJoint)
            {
                if (TargetShouldShowSubjointView())
                {
                    itemNameLabel.color = subJointTextColor;
                    subJointIcon.gameObject.SetActive(true);
                }
                else
                {
                    subJointIcon.gameObject.SetActive(false);
                    itemNameLabel.color = normalTextColor;
                }
            }

            if(target is EventCaster eventCaster)
            {
                motorStatusIndicatorParent.SetActive(true);
                motorStatusIndicator.Configure(target as EventCaster);
            }

            if (target is IKChain ikChain)
            {
                // The IK animation lock shows the icon only in Animate mode. The general Locked
                // check below shows the icon when locked and otherwise keeps this IK result.
                lockedImage.SetActive(ikChain.animLocked && EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate);           
            }

            // Locks are ignored in Solo mode. An unlocked joint still falls back to the sub-joint
            // color.
            if (target.Locked && EventsDispatcherManager.Instance.GetCurrentMode() != EventsDispatcherManager.Mode.ModelSolo)
            {
                lockedImage.SetActive(true);
                itemNameLabel.color = lockedTextColor;
            }
            else
            {
                lockedImage.SetActive(target is IKChain animLockChain && animLockChain.animLocked && EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate);
                itemNameLabel.color = normalTextColor;
                if (TargetShouldShowSubjointView())
                {
                    itemNameLabel.color = subJointTextColor;
                }
            }

            UpdateTextVisibility();
        }

        /// <summary>
        /// The flash tween is shared and animates only the static indicationColor, so each cell
        /// that is flashing copies that color every frame.
        /// </summary>
        void Update()
        {
            if (indicationInProgress)
            {
                indicationFX.color = indicationColor;
            }
        }

        /// <summary>
        /// Keeps the RGB that SetInfo chose and changes only the alpha: 0.25 for a hidden part and
        /// 1 for a visible one.
        /// </summary>
        void UpdateTextVisibility()
        {
            if (!target.partView.ShouldBeVisible())
            {
                itemNameLabel.color = new Color(itemNameLabel.color.r, itemNameLabel.color.g, itemNameLabel.color.b, .25f);
                return;
            }


            itemNameLabel.color = new Color(itemNameLabel.color.r, itemNameLabel.color.g, itemNameLabel.color.b, 1);
        }

        public void HandleEvent(BaseEvent baseEvent)
        {
            if (baseEvent is UIEvent_PartChangedForHierarchy changedEvent)
            {
                if (changedEvent.part == target)
                {
                    SetInfo();
                }
            }
            else if (baseEvent is UIEvent_PhysicsChainCreated updatedEvent)
            {
                // A new chain can affect its root structure and any of its node joints, since
                // either may now need the sub-joint styling.
                if (updatedEvent.chain.root.rootStructure == target)
                {
                    SetInfo();
                    return;
                }

                foreach (PhysicsChainNode node in updatedEvent.chain.nodes)
                {
                    if (node.nodeJoint == target)
                    {
                        SetInfo();
                    }
                }
            }
            else if (baseEvent is UIEvent_IKLockChanged ikLockChanged)
            {

                if (ikLockChanged.iKChain != target)
                {
                    return;
                }
                // Applies the same rule as SetInfo: the lock icon shows only in Animate mode.
                lockedImage.SetActive((target as IKChain).animLocked && EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate);
            }
            else if (baseEvent is UIEvent_SetModeConfigure)
            {
                if (target is IKChain)
                {
                    // Configure mode never shows the IK animation lock.
                    lockedImage.SetActive(false);
                }
            }
            else if (baseEvent is UIEvent_SetModeAnimate)
            {
                if (target is IKChain)
                {
                    lockedImage.SetActive((target as IKChain).animLocked);
                }
            }
            else if (baseEvent is UIEvent_PartVisibilityChanged)
            {
                UpdateTextVisibility();
            }
            else if (baseEvent is UIEvent_UndoStackChanged undoneChange)
            {
                // Entries pushed only to run if necessary are skipped. A visibility change on any
                // ancestor also changes this part's effective visibility, so ancestors are checked
                // as well.
                if(StudioUndo.CommandStateIsOrContainsType<PartVisibilityChangedCommandState>(undoneChange.commandState) && undoneChange.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Register)
                {
                    foreach(PartVisibilityChangedCommandState partVisibilityCommand in StudioUndo.GetCommandStates<PartVisibilityChangedCommandState>(undoneChange.commandState))
                    {
                        if (partVisibilityCommand.target == target
                             || PartDepot.Instance.GetAllParentsInAscendingOrderOfPart(target).Contains(partVisibilityCommand.target))
                        {
                            UpdateTextVisibility();
                        }
                    }
                    
                }
            }

        }

        #region Indication Management

        /// <summary>
        /// Visually indicates that this this is currently selected in some way.
        /// </summary>
        public void SetViewSelected()
        {
        }

        /// <summary>
        /// Visually indicates that this this is currently not selected in some way.
        /// </summary>
        public void SetViewUnselected()
        {
        }

        /// <summary>
        /// Visually indicates that this part is currently an invalid target for drag-and-drop part-adapting.
        /// </summary>
        public void SetInvalidIndicatable()
        {
            // An invalid drop target is only dimmed through the selectable styling, with no flash.
            SetSelectable(false);
        }

        /// <summary>
        /// Visually indicates that this part is currently a valid target for drag-and-drop part-adapting,
        /// and is being pointed at.
        /// </summary>
        public void SetValidIndicatable()
        {
            // The cell's own flash starts at alpha 0.2. Update then replaces it with the shared
            // tween color while the indication is running.
            indicationFX.color = new Color(indicationFX.color.r, indicationFX.color.g, indicationFX.color.b, 0.2f);
            indicationInProgress = true;
            // Only one tweener exists for all cells. The first cell to be indicated seeds it with
            // its own color, and it loops between that color and alpha 0.75 every 0.75 s.
            if (indicationTweener == null)
            {
                indicationColor = indicationFX.color;
                Color targetColor = indicationFX.color;
                targetColor.a = 0.75f;
                indicationTweener = DOTween.To(() => indicationColor, x => indicationColor = x, targetColor, 0.75f).SetEase(Ease.InOutQuad).SetLoops(-1, LoopType.Yoyo);
            }
            SetSelectable(true);
        }

        /// <summary>
        /// Updates the UI for a item in the tree view to reflect whether it is currently selectable or not.
        /// </summary>
        /// <param name="selectable">Whether the view should be styled as selectable or unselectable.</param>
        protected override void UpdateViewSelectable(bool selectable)
        {
            // Unselectable dims the label to alpha 0.3. UpdateTextVisibility then runs and resets
            // the alpha to 0.25 or 1 by visibility, replacing the value set here.
            if (selectable)
            {
                Color newColor = itemNameLabel.color;
                newColor.a = 1;
                itemNameLabel.color = newColor;
            }
            else
            {
                Color newColor = itemNameLabel.color;
                newColor.a = 0.3f;
                itemNameLabel.color = newColor;
            }

            UpdateTextVisibility();
        }

        /// <summary>
        /// Visually indicates that this part is no longer a valid target for drag-and-drop part-adapting,
        /// and cleans up all visual effects used to indicate such.
        /// </summary>
        /// <param name="isIndicated">Whether this part is still currently being pointed at.</param>
        public void ClearIndicatable(bool isIndicated)
        {
            // Clearing any one cell kills the shared tween, which stops the flash on every
            // indicated cell.
            if (indicationTweener != null)
            {
#pragma warning disable CS0618
                indicationTweener.Kill(false);
#pragma warning restore CS0618
            }
            indicationTweener = null;
            indicationInProgress = false;

            if (isIndicated)
            {
                indicationFX.color = new Color(indicationFX.color.r, indicationFX.color.g, indicationFX.color.b, 0);
                // A pointed-at target blinks: four 0.1 s yoyo fades from 0 to 1 and back, then the
                // cell is forced clear.
                indicationFX.DOFade(1, 0.1f).SetEase(Ease.InOutQuad).SetLoops(4, LoopType.Yoyo).OnComplete(() =>
                {
                    indicationFX.color = new Color(indicationFX.color.r, indicationFX.color.g, indicationFX.color.b, 0);
                });
            }
            else
            {
                indicationFX.DOFade(0, 0.1f).SetEase(Ease.InQuad);
            }
            UpdateViewSelectable(true);
            SetSelectable(true);
        }
        #endregion

        #region MultiSelection Implementation
        public GameObject GetGameObject()
        {
            return this.gameObject;
        }
        public ISelectable GetSelectable()
        {
            return target;
        }
        #endregion

        private void OnSingleItemSelectionChanged(ISelectable selectable)
        {
            // Only joints depend on the selection, because the sub-joint view is shown when the
            // single selected structure's chain contains this joint.
            if (target is ArticulationJoint)
            {
                if (TargetShouldShowSubjointView())
                {
                    itemNameLabel.color = subJointTextColor;
                    subJointIcon.gameObject.SetActive(true);
                }
                else
                {
                    subJointIcon.gameObject.SetActive(false);
                    itemNameLabel.color = normalTextColor;
                }

                UpdateTextVisibility();
            }
        }

        private bool TargetShouldShowSubjointView()
        {
            if (target is ArticulationJoint)
            {
                //show "unmade subjoint view" icon if child node is selected and this is childnode's jointparent
                ISelectable maybeSingleSelectedItem = StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected();
                // Needs exactly one selected item, which must be a Structure that has a chain
                // root; any other selection leaves the normal view.
                if (maybeSingleSelectedItem != null && maybeSingleSelectedItem is Structure structSelect && structSelect.associatedChainRoot != null)
                {
                    foreach (PhysicsChainNode node in structSelect.associatedChainRoot.parentChain.nodes)
                    {
                        if (node.nodeJoint == target)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }

}
