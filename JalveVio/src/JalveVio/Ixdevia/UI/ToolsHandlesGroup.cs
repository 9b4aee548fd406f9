/*
 * Toggle group for the view, move, rotate and scale tools. Clicks ask ToolsManager for a tool, and
 * the highlight follows UIEvent_ToolChanged through ToolChanged. The locked flag blocks clicks
 * while an offset tool is active or between begin and end indication events. Joint offset events
 * and part selection changes show or hide the move, rotate and scale toggles. When a non-visual
 * offset target hides them, the current tool is cached and View is forced; the cached tool is
 * restored on the next return to the visual target or the next selection change outside Animate
 * mode.
 */
using JalveVio.Ixdevia;
using JalveVio.Ixdevia.UI;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using UnityEngine;
using JalveVio.Core.Events;
using JalveVio.Core.UI;

namespace JalveVio.Ixdevia.UI
{
    public class ToolsHandlesGroup : ToolGroup
    {
        public ToolGroupToggle viewToggle;
        public ToolGroupToggle moveToggle;
        public ToolGroupToggle rotateToggle;
        public ToolGroupToggle scaleToggle;
        /// <summary>
        /// Blocks HandleToggleClick. It is set by ToolChanged for offset tools and by indication
        /// events, and ToolChanged clears it for any of the four plain tools, even while an
        /// indication is in progress.
        /// </summary>
        public bool locked = false;

        /// <summary>
        /// Together these remember the tool that was active when a non-visual offset target forced
        /// View; shouldSetCached makes the restore happen only once.
        /// </summary>
        bool shouldSetCached = false;
        ToolsManager.Tool cachedTool;

        protected void Start()
        {
            toggles.Add(viewToggle);
            toggles.Add(moveToggle);
            toggles.Add(rotateToggle);
            toggles.Add(scaleToggle);

            // Syncs the highlight and lock with whatever tool ToolsManager already holds, before
            // any UIEvent_ToolChanged arrives.
            ToolChanged();

            StudioSelectionManager.Instance.PartSelectionSet.onSingleItemSelectionChanged += OnSelectionChanged;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (StudioSelectionManager.Instance != null)
            {
                StudioSelectionManager.Instance.PartSelectionSet.onSingleItemSelectionChanged -= OnSelectionChanged;
            }
        }

        private void OnSelectionChanged(ISelectable selectedItem)
        {
            // Outside Animate mode, every selection change, joint or not, shows the three
            // transform toggles and restores a cached tool if one is pending.
            if (EventsDispatcherManager.Instance.GetCurrentMode() != EventsDispatcherManager.Mode.Animate)
            {
                if (selectedItem != null && selectedItem is ArticulationJoint joint)
                {
                    moveToggle.gameObject.SetActive(true);
                    rotateToggle.gameObject.SetActive(true);
                    scaleToggle.gameObject.SetActive(true);
                    if (shouldSetCached)
                    {
                        ToolsManager.Instance.SetActiveTool(cachedTool);
                        shouldSetCached = false;
                    }
                }

                moveToggle.gameObject.SetActive(true);
                rotateToggle.gameObject.SetActive(true);
                scaleToggle.gameObject.SetActive(true);
                if (shouldSetCached)
                {
                    ToolsManager.Instance.SetActiveTool(cachedTool);
                    shouldSetCached = false;
                    return;
                }

            }
            else
            {
                // In Animate mode only scale visibility changes: the toggle is hidden for an IK
                // chain selection and shown otherwise, including for an empty selection.
                if (selectedItem != null && selectedItem is IKChain chain)
                {
                    scaleToggle.gameObject.SetActive(false);
                }
                else
                {
                    scaleToggle.gameObject.SetActive(true);
                }
            }
 
        }

        private void ToolChanged()
        {
            switch (ToolsManager.Instance.activeTool)
            {
                case ToolsManager.Tool.View:
                    SetToggleActive(viewToggle);
                    locked = false;
                    break;
                case ToolsManager.Tool.Move:
                    SetToggleActive(moveToggle);
                    locked = false;
                    break;
                case ToolsManager.Tool.Rotate:
                    SetToggleActive(rotateToggle);
                    locked =  false;
                    break;
                case ToolsManager.Tool.Scale:
                    SetToggleActive(scaleToggle);
                    locked =  false;
                    break;
                // Offset tools highlight the matching plain toggle but lock the group, so a click
                // cannot switch away from them.
                case ToolsManager.Tool.OffsetMove:
                    SetToggleActive(moveToggle);
                    locked = true;
                    break;
                case ToolsManager.Tool.OffsetRotation:
                    SetToggleActive(rotateToggle);
                    locked =  true;
                    break;
                // Any other tool leaves both the highlight and the lock as they were.
                default:
                    break;
            }
        }

        public override void HandleToggleClick(ToolGroupToggle toggle)
        {
            if (locked)
            {
                return;
            }
            // The highlight is not set here; it changes only when a UIEvent_ToolChanged reaches
            // HandleEvent.
            base.HandleToggleClick(toggle);

            if (toggle == viewToggle)
            {
                ToolsManager.Instance.SetActiveTool(ToolsManager.Tool.View);
            }
            else if (toggle == moveToggle)
            {
                ToolsManager.Instance.SetActiveTool(ToolsManager.Tool.Move);
            }
            else if (toggle == rotateToggle)
            {
                ToolsManager.Instance.SetActiveTool(ToolsManager.Tool.Rotate);
            }
            else if (toggle == scaleToggle)
            {
                ToolsManager.Instance.SetActiveTool(ToolsManager.Tool.Scale);
            }
        }

        public override void HandleEvent(BaseEvent baseEvent)
        {
            if (baseEvent is JalveVio.Core.UI.UIEvent_BeginIndication)
            {
                locked = true;
            }
            else if (baseEvent is JalveVio.Core.UI.UIEvent_EndIndication)
            {
                locked = false;
            }
            else if (baseEvent is UIEvent_ToolChanged)
            {
                ToolChanged();
            }
            else if (baseEvent is UIEvent_SetModeConfigure)
            {
                scaleToggle.gameObject.SetActive(true);
            }
            else if (baseEvent is UIEvent_SetModeAnimate)
            {
                scaleToggle.gameObject.SetActive(false);
            }
            else if (baseEvent is UIEvent_JointSelectedOffsetChanged offset)
            {
                // Returning to the visual target shows the toggles again and restores the cached
                // tool once. Any other target hides them, caches the current tool and switches to
                // View.
                if (offset.jointOffsetTarget ==
                    JointOffsetTarget.JointVisual)
                {
                    moveToggle.gameObject.SetActive(true);
                    rotateToggle.gameObject.SetActive(true);
                    scaleToggle.gameObject.SetActive(true);
                    if (shouldSetCached)
                    {
                        ToolsManager.Instance.SetActiveTool(cachedTool);
                        shouldSetCached = false;
                    }
                }
                else
                {

                    moveToggle.gameObject.SetActive(false);
                    rotateToggle.gameObject.SetActive(false);
                    scaleToggle.gameObject.SetActive(false);
                    shouldSetCached = true;
                    cachedTool = ToolsManager.Instance.activeTool;
                    ToolsManager.Instance.SetActiveTool(ToolsManager.Tool.View);
                }
            }
        }

    }
}
