/*
 * Menu that shows or hides its tool subgroups according to the editor mode, target pose editing,
 * indication state and the current part selection. Mode events toggle the axis, handles, pivot and
 * duplicate groups and record whether Animate mode or pose setting is active. Those flags then
 * steer selection handling, which either sets pivot and child-lock visibility or, in Animate mode,
 * shows handles and axis only for selections made wholly of IK chains. Configure subscribes to
 * selection changes and OnDestroy unsubscribes.
 */
using System.Collections.Generic;
using UnityEngine;
using JalveVio.Bottango.Articulation;
using JalveVio.Ixdevia;
using JalveVio.Ixdevia.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;

namespace JalveVio.Ixdevia.UI
{

    public class ToolsPanel : BaseMenu
    {
        public ToolsHandlesGroup handlesGroup;
        public ToolsAxisGroup axisGroup;
        public ToolsPivotGroup pivotGroup;
        public ToolsDuplicate duplicateGroup;
        public ToolsChildLockGroup childLockGroup;

        /// <summary>
        /// Selection handling branches on this flag, while settingPose makes it ignore selection
        /// changes entirely.
        /// </summary>
        bool inAnimate = false;
        bool settingPose = false;

        public CanvasGroup lockGroup;
        public override void Configure()
        {
            // The pivot group starts hidden and appears on a later selection change outside
            // Animate mode once more than one item is selected.
            pivotGroup.gameObject.SetActive(false);
            StudioSelectionManager.Instance.PartSelectionSet.onSelectionChanged += OnPartSelectionChanged;
            // Child lock is offered when any selected part has at least one child part; the loop
            // returns at the first such part.
            foreach (var item in SelectionUtil.CurrentSelectionToParts())
            {
                if (PartDepot.Instance.GetAllChildParts(item).Count > 0)
                {
                    childLockGroup.gameObject.SetActive(true);
                    return;
                }
            }
            childLockGroup.gameObject.SetActive(false);
        }

        public override void OnDestroy()
        {
            if (StudioSelectionManager.Instance != null)
            {
                StudioSelectionManager.Instance.PartSelectionSet.onSelectionChanged -= OnPartSelectionChanged;
            }
        }

        public override void HandleEvent(BaseEvent baseEvent)
        {
            if (baseEvent is UIEvent_SetModeAnimate)
            {
                axisGroup.gameObject.SetActive(false);
                handlesGroup.gameObject.SetActive(false);
                pivotGroup.gameObject.SetActive(false);
                duplicateGroup.gameObject.SetActive(false);
                inAnimate = true;
                EvaluateShowHandlesForIK();
            }
            else if (baseEvent is UIEvent_SetModeConfigure || baseEvent is UIEvent_EndSetTargetPose)
            {
                axisGroup.gameObject.SetActive(true);
                handlesGroup.gameObject.SetActive(true);
                duplicateGroup.gameObject.SetActive(true);
                inAnimate = false;
                settingPose = false;
            }
            else if (baseEvent is UIEvent_SetModeMedia || baseEvent is UIEvent_SetModeHardware)
            {
                axisGroup.gameObject.SetActive(false);
                pivotGroup.gameObject.SetActive(false);
                handlesGroup.gameObject.SetActive(false);
                duplicateGroup.gameObject.SetActive(false);
                inAnimate = false;
            }
            else if (baseEvent is UIEvent_BeginSetTargetPose)
            {
                axisGroup.gameObject.SetActive(false);
                handlesGroup.gameObject.SetActive(false);
                pivotGroup.gameObject.SetActive(false);
                duplicateGroup.gameObject.SetActive(false);
                settingPose = true;
            }
            else if (baseEvent is UIEvent_BeginIndication)
            {
                lockGroup.interactable = false;
            }
            else if (baseEvent is UIEvent_EndIndication)
            {
                lockGroup.interactable = true;
            }

            // Base handling runs after this panel's own changes, for every event.
            base.HandleEvent(baseEvent);
        }

        void OnPartSelectionChanged(List<ISelectable> selectedItems, List<ISelectable> newlySelected,
            List<ISelectable> unselected)
        {
            if (settingPose) return;
            if (!inAnimate)
            {
                // For example, two selected items show the pivot group, while one item or none
                // hides it.
                pivotGroup.gameObject.SetActive(selectedItems.Count > 1);
                foreach (var item in SelectionUtil.CurrentSelectionToParts())
                {
                    if (PartDepot.Instance.GetAllChildParts(item).Count > 0)
                    {
                        childLockGroup.gameObject.SetActive(true);
                        return;
                    }
                }
                childLockGroup.gameObject.SetActive(false);
            }
            else //Animate
            {
                EvaluateShowHandlesForIK();
            }
        }

        /// <summary>
        /// An empty selection or any non-IK item hides both groups: two IK chains show them, but an
        /// IK chain plus any other selectable hides them.
        /// </summary>
        private void EvaluateShowHandlesForIK()
        {
            bool showAll = true;
            if (StudioSelectionManager.Instance.PartSelectionSet.currentSelection.Count == 0)
            {
                showAll = false;
            }
            foreach (ISelectable selected in StudioSelectionManager.Instance.PartSelectionSet.currentSelection)
            {
                if (!(selected is IKChain))
                {
                    showAll = false;
                    break;
                }
            }
            handlesGroup.gameObject.SetActive(showAll);
            axisGroup.gameObject.SetActive(showAll);
        }
    }
}
