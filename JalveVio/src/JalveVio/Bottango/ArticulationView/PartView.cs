/*
 * Base view for a part in the scene. Awake reads the depot and highlight and registers for events;
 * Configure must then bind the Part, set the layer, name, home pose and colour, and register the
 * view with the part selection set. Selection turns on the outline, moves the object to the
 * priority layer and shows a transform handle; indication swaps this for a green outline or
 * disabled colliders until it is cleared. Handles are RTG gizmos made lazily per tool and reused,
 * and each drag is snapshotted at its start and compared at its end to form one undo step.
 */
using System.Collections.Generic;
using HighlightPlus;
using RTG;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

namespace JalveVio.Bottango.ArticulationView
{
    /// <summary>
    /// The scene view of a Part, added to a clone of the part view prefab (which carries the
    /// PartSerializationDepot). It shows the selection outline and indication state, keeps colliders
    /// for picking, offers a transform handle for the active tool, and records the handle's drags
    /// as undo steps.
    /// </summary>
    public abstract class PartView : MonoBehaviour, IEventResponder, ISelectableView, IIndicatableView
    {
        /// <summary>
        /// Null until Configure runs, so Start, ShowHandle and HandleEvent check it first.
        /// </summary>
        public Part part { get; protected set; }

        /// <summary>
        /// Colliders used to pick the part; subclasses set them.
        /// </summary>
        public List<Collider> partColliders = new List<Collider>();

        /// <summary>
        /// UpdateVisibility toggles this child's active state, not this object's own.
        /// </summary>
        protected internal GameObject modelParent;
        protected PartSerializationDepot partSerializationDepot;
        protected HighlightEffect highlight;
        protected List<MeshRenderer> meshRenderers = new List<MeshRenderer>();
        /// <summary>
        /// Kept apart from the highlight state because indication changes the highlight;
        /// ClearIndicatable restores the highlight from this flag.
        /// </summary>
        protected bool isSelected = false;

        /// <summary>
        /// Every gizmo created for this view; OnDestroy disables them all.
        /// </summary>
        protected List<Gizmo> allCreatedGizmos = new List<Gizmo>();
        /// <summary>
        /// Links each gizmo to its transform behaviour so the active one can be refreshed and have
        /// its space set.
        /// </summary>
        protected Dictionary<Gizmo, ObjectTransformGizmo> gizmosToTransformGizmo = new Dictionary<Gizmo, ObjectTransformGizmo>();
        /// <summary>
        /// A gizmo a subclass created disabled; ShowHandle enables whichever gizmo it shows.
        /// </summary>
        protected Gizmo enableHackGizmo;
        /// <summary>
        /// The gizmo currently enabled, or null; HideHandle disables it and clears it.
        /// </summary>
        protected Gizmo activeGizmo;

        /// <summary>
        /// One gizmo per tool, created on first use and reused after that.
        /// </summary>
        private readonly Dictionary<ToolsManager.Tool, Gizmo> toolGizmos = new Dictionary<ToolsManager.Tool, Gizmo>();
        /// <summary>
        /// Undo snapshots taken when a drag begins; null outside a drag.
        /// </summary>
        private List<ICommandState> dragStates;

        /// <summary>
        /// Runs on AddComponent, so subclasses can use the depot and modelParent before Configure.
        /// </summary>
        protected virtual void Awake()
        {
            // The depot must be on this object, and modelParent is read from it.
            partSerializationDepot = GetComponent<PartSerializationDepot>();
            modelParent = partSerializationDepot.modelParent;

            // A HighlightEffect already on the prefab is reused; otherwise one is added.
            highlight = GetComponent<HighlightEffect>();
            if (highlight == null)
            {
                highlight = gameObject.AddComponent<HighlightEffect>();
            }

            EventsManager.Instance.RegisterResponder(this, true);
        }

        /// <summary>
        /// A part restored hidden is hidden once its view is fully built.
        /// </summary>
        protected virtual void Start()
        {
            if (part != null)
            {
                UpdateVisibility();
            }
        }

        protected virtual void OnDestroy()
        {
            // The active handle is hidden and every created gizmo is disabled, so none stays
            // enabled after the view is gone.
            HideHandle();
            foreach (Gizmo gizmo in allCreatedGizmos)
            {
                gizmo.SetEnabled(false);
            }

            // Either manager can be null here; that deregistration is then skipped.
            if (EventsManager.Instance != null)
            {
                EventsManager.Instance.RegisterResponder(this, false);
            }
            if (StudioSelectionManager.Instance != null)
            {
                StudioSelectionManager.Instance.PartSelectionSet.DeregisterSelectableView(this);
            }
        }

        /// <summary>
        /// Relies on Awake having run first, since it uses partSerializationDepot and highlight.
        /// </summary>
        public virtual void Configure(PartSpawnArguments arguments)
        {
            part = arguments.part;

            gameObject.layer = partSerializationDepot.normalLayer;
            highlight.profile = partSerializationDepot.highlightProfile;
            highlight.highlighted = false;

            UpdateName();
            // RefreshActiveGizmo inside this call does nothing until a handle has been shown.
            ResetViewTransformToHomeTransform();
            UpdateColor();

            StudioSelectionManager.Instance.PartSelectionSet.RegisterSelectableView(part, this);
        }

        public void UpdateName()
        {
            if (part != null)
            {
                gameObject.name = part.Name;
            }
        }

        public virtual void ResetViewTransformToHomeTransform()
        {
            transform.localPosition = part.HomeLocalPosition;
            transform.localRotation = part.HomeLocalRotation;
            RefreshActiveGizmo();
        }

        /// <summary>
        /// The distance factor the camera uses when zooming to this part.
        /// </summary>
        public virtual float GetZoomScale()
        {
            // Returns the largest size component; for example, size (0.2, 1.5, 0.4) gives 1.5.
            return Mathf.Max(part.Size.x, Mathf.Max(part.Size.y, part.Size.z));
        }

        /// <summary>
        /// How many of the size fields (x, y, z) the inspector offers.
        /// </summary>
        public virtual int GetNumberOfSizeFields()
        {
            // Subclasses can return fewer; returning zero also removes the Scale handle in
            // GetDesiredGizmo.
            return 3;
        }

        public virtual bool HasUserFacingColor()
        {
            return true;
        }

        public virtual bool CanBeSelectedWhileAnimating()
        {
            return false;
        }

        public virtual void UpdateColor()
        {
            // The outline is the part colour moved a quarter of the way toward white; pure red (1,
            // 0, 0) gives (1, 0.25, 0.25).
            highlight.outlineColor = Color.Lerp(part.Color, Color.white, 0.25f);
            if (HasUserFacingColor())
            {
                foreach (MeshRenderer meshRenderer in meshRenderers)
                {
                    if (meshRenderer != null)
                    {
                        // Reading .material gives each renderer its own material instance, so this
                        // colour does not reach other objects that share the asset.
                        meshRenderer.material.SetColor("_Color", part.Color);
                    }
                }
            }
            // Pushes the outline colour change to the highlight's materials.
            highlight.UpdateMaterialProperties();
        }

        public virtual void UpdateViewSize()
        {
            RefreshActiveGizmo();
        }

        /// <summary>
        /// Hidden when the part or any parent part is hidden.
        /// </summary>
        public bool ShouldBeVisible()
        {
            // Checks parent views recursively up the hierarchy; a parent without a view ends the
            // walk as visible.
            if (!part.Visible)
            {
                return false;
            }
            Part parent = PartDepot.Instance.GetPartParent(part);
            return parent == null || parent.partView == null || parent.partView.ShouldBeVisible();
        }

        private void UpdateVisibility()
        {
            bool visible = ShouldBeVisible();
            // Colliders follow the model, so a hidden part cannot be picked.
            modelParent.SetActive(visible);
            foreach (Collider collider in partColliders)
            {
                collider.enabled = visible;
            }
        }

        public void HandleLockedEditAttempted()
        {
            Debug.Log("Part \"" + part.Name + "\" is locked and cannot be edited.");
        }

        #region Selection and indication

        public GameObject GetGameObject()
        {
            return gameObject;
        }

        public ISelectable GetSelectable()
        {
            return part;
        }

        public virtual void SetViewSelected()
        {
            isSelected = true;
            highlight.highlighted = true;
            gameObject.layer = partSerializationDepot.priorityLayer;
            // ShowHandle picks the gizmo for the current mode and tool, and it may show none.
            ShowHandle();
        }

        public virtual void SetViewUnselected()
        {
            isSelected = false;
            highlight.highlighted = false;
            gameObject.layer = partSerializationDepot.normalLayer;
            HideHandle();
        }

        /// <summary>
        /// The handle is hidden and the outline overridden in green; ClearIndicatable restores
        /// both.
        /// </summary>
        public virtual void SetValidIndicatable()
        {
            HideHandle();
            highlight.highlighted = true;
            highlight.outlineColor = Color.green;
            highlight.UpdateMaterialProperties();
        }

        public virtual void SetInvalidIndicatable()
        {
            HideHandle();
            highlight.highlighted = false;
            // An invalid target loses its colliders, so it cannot be picked while the indication
            // lasts.
            foreach (Collider collider in partColliders)
            {
                collider.enabled = false;
            }
        }

        public virtual void ClearIndicatable(bool isIndicated)
        {
            foreach (Collider collider in partColliders)
            {
                // Colliders return only if the part should be visible, the same rule
                // UpdateVisibility uses.
                collider.enabled = ShouldBeVisible();
            }
            highlight.highlighted = isSelected;
            // UpdateColor resets the outline colour that SetValidIndicatable turned green.
            UpdateColor();
            if (isSelected)
            {
                ShowHandle();
            }
        }

        #endregion

        #region Handles

        /// <summary>
        /// Shows the gizmo GetDesiredGizmo picks for the current mode and tool, hiding any other.
        /// </summary>
        protected virtual void ShowHandle()
        {
            // Hiding first keeps at most one gizmo enabled at a time.
            HideHandle();
            if (part == null)
            {
                return;
            }

            Gizmo gizmo = GetDesiredGizmo();
            if (gizmo == null)
            {
                return;
            }

            activeGizmo = gizmo;
            gizmo.SetEnabled(true);
            RefreshActiveGizmo();
        }

        protected virtual void HideHandle()
        {
            if (activeGizmo != null)
            {
                activeGizmo.SetEnabled(false);
                activeGizmo = null;
            }
        }

        protected void RefreshActiveGizmo()
        {
            // Only gizmos made by GetDesiredGizmo are in the map; any other active gizmo is not
            // refreshed here.
            if (activeGizmo != null && gizmosToTransformGizmo.TryGetValue(activeGizmo, out ObjectTransformGizmo transformGizmo))
            {
                transformGizmo.RefreshPositionAndRotation();
            }
        }

        /// <summary>
        /// In Configure mode: a move, rotate or scale handle for the active tool (scale only when
        /// the part has size fields). Other modes and tools get no handle here.
        /// </summary>
        protected virtual Gizmo GetDesiredGizmo()
        {
            if (EventsDispatcherManager.Instance.GetCurrentMode() != EventsDispatcherManager.Mode.Configure)
            {
                return null;
            }

            ToolsManager.Tool tool = ToolsManager.Instance.activeTool;
            ObjectTransformGizmo.Channels channel;
            switch (tool)
            {
                case ToolsManager.Tool.Move:
                    channel = ObjectTransformGizmo.Channels.Position;
                    break;
                case ToolsManager.Tool.Rotate:
                    channel = ObjectTransformGizmo.Channels.Rotation;
                    break;
                case ToolsManager.Tool.Scale:
                    if (GetNumberOfSizeFields() == 0)
                    {
                        return null;
                    }
                    channel = ObjectTransformGizmo.Channels.Scale;
                    break;
                default:
                    return null;
            }

            // On first use for a tool, the gizmo is built, hooked and cached; later calls only
            // update its transform space.
            if (!toolGizmos.TryGetValue(tool, out Gizmo gizmo))
            {
                gizmo = RTGizmosEngine.Get.CreateGizmo();
                if (tool == ToolsManager.Tool.Move)
                {
                    gizmo.AddBehaviour<MoveGizmo>();
                }
                else if (tool == ToolsManager.Tool.Rotate)
                {
                    gizmo.AddBehaviour<RotationGizmo>();
                }

                PartTransformGizmo transformGizmo = gizmo.AddBehaviour<PartTransformGizmo>();
                transformGizmo.SetTargetObject(gameObject);
                transformGizmo.SetTargetPivotObject(gameObject);
                transformGizmo.SetTransformChannelFlags(channel);

                // These hooks bracket each drag, so the whole drag becomes one undo step.
                gizmo.PostDragBegin += OnPartDragBegin;
                gizmo.PostDragEnd += OnPartDragEnd;
                // The gizmo is created disabled; ShowHandle enables it when it becomes active.
                gizmo.SetEnabled(false);

                gizmosToTransformGizmo.Add(gizmo, transformGizmo);
                allCreatedGizmos.Add(gizmo);
                toolGizmos.Add(tool, gizmo);
            }

            // Scale always uses local space, while move and rotate follow the active space. For
            // example, Rotate with Global gives a global gizmo, and Scale with Global gives a
            // local one.
            gizmosToTransformGizmo[gizmo].SetTransformSpace(
                ToolsManager.Instance.activeSpace == ToolsManager.Space.Local || tool == ToolsManager.Tool.Scale ? GizmoSpace.Local : GizmoSpace.Global);
            return gizmo;
        }

        /// <summary>
        /// Snapshots the home pose and size of this part, and of its children when child lock is on,
        /// so the drag can be undone as one step.
        /// </summary>
        private void OnPartDragBegin(Gizmo gizmo, int handleId)
        {
            // The dragged part is always included; with child lock on, all of its child parts are
            // snapshotted as well.
            List<Part> parts = new List<Part> { part };
            if (ToolsManager.Instance.childLockActive)
            {
                parts.AddRange(PartDepot.Instance.GetAllChildParts(part));
            }

            dragStates = new List<ICommandState>();
            foreach (Part target in parts)
            {
                dragStates.Add(new PartHomePositionCommandState(target));
                dragStates.Add(new PartHomeRotationCommandState(target));
            }
            // Size is recorded only for the dragged part, not for its children.
            dragStates.Add(new SizeCommandState(part));
        }

        private void OnPartDragEnd(Gizmo gizmo, int handleId)
        {
            // A drag end without a recorded start does nothing.
            if (dragStates == null)
            {
                return;
            }

            List<ICommandState> changed = new List<ICommandState>();
            foreach (ICommandState state in dragStates)
            {
                // Fills each snapshot's end value from the part's current state.
                switch (state)
                {
                    case PartHomePositionCommandState position:
                        position.endingPosition = position.target.HomeLocalPosition;
                        break;
                    case PartHomeRotationCommandState rotation:
                        rotation.endingRotation = rotation.target.HomeLocalRotation;
                        break;
                    case SizeCommandState size:
                        size.endingSize = size.target.Size;
                        break;
                }
                // Snapshots whose end matches their start are dropped; for example, a plain move
                // of one part keeps only its position state and drops rotation and size.
                if (!state.IsEquivilent())
                {
                    changed.Add(state);
                }
            }
            // Cleared before registering, so a second end event for the same drag does nothing.
            dragStates = null;

            if (changed.Count > 0)
            {
                // All changed states are registered together as one undo step named Transform.
                StudioUndo.Instance.RegisterCommandState(new MultipleCommandWrapper(changed, "Transform"));
            }
        }

        #endregion

        public virtual void HandleEvent(BaseEvent baseEvent)
        {
            // Events that arrive before Configure are ignored.
            if (part == null)
            {
                return;
            }

            switch (baseEvent)
            {
                case UIEvent_ToolChanged _:
                case UIEvent_SpaceChanged _:
                case UIEvent_SetModeConfigure _:
                case UIEvent_SetModeAnimate _:
                case UIEvent_SetModeMedia _:
                case UIEvent_SetModeHardware _:
                case UIEvent_SetModeModelSolo _:
                    // Picks the handle again for the new tool, space or mode; in a mode without a
                    // handle, ShowHandle leaves none shown.
                    if (isSelected)
                    {
                        ShowHandle();
                    }
                    break;
                case UIEvent_PartHomeLocalTransformChanged _:
                    // Keeps the handle on the part after its home transform changes elsewhere.
                    RefreshActiveGizmo();
                    break;
                case UIEvent_PartVisibilityChanged _:
                    UpdateVisibility();
                    break;
                case UIEvent_UndoStackChanged undoEvent:
                    // Visibility is re-applied only when the undo stack change involves a
                    // visibility command state.
                    if (StudioUndo.CommandStateIsOrContainsType<PartVisibilityChangedCommandState>(undoEvent.commandState))
                    {
                        UpdateVisibility();
                    }
                    break;
            }
        }
    }
}
