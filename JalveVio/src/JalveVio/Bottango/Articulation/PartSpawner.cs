/*
 * Creates part views in the scene, either for new parts or for restored ones. New parts go through
 * SpawnNew, which instantiates the view prefab for each argument, attaches it, reparents requested
 * children under it and registers one undo entry for creation, selection and hierarchy changes.
 * Restored parts are rebuilt recursively from PartHolder trees by undo and duplication. While
 * drag-follow is on, Update moves the new top-level part across a horizontal plane under the
 * cursor until the left button is released. Two events are handled: ending the tab inspector ends
 * spawning, and opening a file notifies every registered part.
 */
using System.Collections.Generic;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// Used to spawn new parts of certain types
    /// </summary>
    public class PartSpawner : MonoBehaviour, IEventResponder
    {
        #region Singleton

        static PartSpawner _instance;

        /// <returns>This manager instance</returns>
        public static PartSpawner Instance
        {
            get
            {
                // The scene is searched only when no instance is cached; a destroyed instance also
                // compares equal to null here.
                if (_instance == null)
                {
                    _instance = FindObjectOfType<PartSpawner>();
                }

                return _instance;
            }
        }

        #endregion

        public GameObject viewPrefab;
        public Camera sceneCamera;
        public CameraControl cameraControl;
        /// <summary>
        /// Set by each SpawnNew call. Together with dragPointOrigin, the point that fixes the
        /// height of the drag plane, it controls whether Update moves the new part.
        /// </summary>
        bool followMouseDrag = true;
        Vector3 dragPointOrigin = Vector3.zero;

        public Transform partTopLevelParent;

        private void Start()
        {
            EventsManager.Instance.RegisterResponder(this, true);
        }

        private void OnDestroy()
        {
            // Unregistering is skipped when no events manager instance is available.
            if (EventsManager.Instance != null)
            {
                EventsManager.Instance.RegisterResponder(this, false);
            }
        }

        /// <summary>
        /// Part currently following the mouse. It is cleared on left mouse button release.
        /// </summary>
        Part partForDrag;

        /// <summary>
        /// Arguments are processed in list order, so any part named as a parent must already have a
        /// view, and parents must come before their children. topLevelPart must be one of the
        /// arguments, because that is where the creation state is made.
        /// </summary>
        public void SpawnNew(List<PartSpawnArguments> arguments, bool followDrag, Part topLevelPart, bool selectNew = true)
        {
            EventsManager.Instance.SendEvent(new UIEvent_BeginSpawnPart());

            Part topLevelPartParent = null;
            var oldSelection = SelectionUtil.CurrentSelectionToParts();

            List<ICommandState> allCommandStates = new List<ICommandState>();
            List<PartHierarchyChangedCommandState> reparentStates = new List<PartHierarchyChangedCommandState>();
            PartCreatedCommandState creationState = null;
            foreach (var argument in arguments)
            {
                // A parentless part goes under partTopLevelParent. The local transform is then
                // reset so the view starts at its parent's origin.
                var newGameObject = Instantiate(viewPrefab, argument.parent == null ? partTopLevelParent : argument.parent.partView.transform);
                newGameObject.transform.localPosition = Vector3.zero;
                newGameObject.transform.localRotation = Quaternion.identity;
                newGameObject.transform.localScale = Vector3.one;

                // With no desired index, the new view stays last, where Instantiate places a new
                // child.
                if (argument.desiredIndex != null)
                {
                    newGameObject.transform.SetSiblingIndex(argument.desiredIndex.Value);
                }

                argument.part.InitAsNew(argument.localPos, argument.localRot);

                argument.part.AttachView(newGameObject, argument);

                if (argument.part == topLevelPart)
                {
                    topLevelPartParent = argument.parent;

                    creationState = new PartCreatedCommandState(topLevelPart);
                    allCommandStates.Add(creationState);
                }

                EventsManager.Instance.SendEvent(new UIEvent_PartCreated(argument.part, argument.parent, newGameObject.transform.GetSiblingIndex()));

                // The old index and parent are read before ReparentPart and the new index after
                // it, so the undo state holds both ends of the move.
                foreach (var child in argument.childrenToReparent)
                {
                    var oldIndex = PartDepot.Instance.GetPartSiblingIndex(child);
                    var oldParent = PartDepot.Instance.GetPartParent(child);
                    PartDepot.Instance.ReparentPart(child, argument.part);
                    reparentStates.Add(new PartHierarchyChangedCommandState(child, argument.part, PartDepot.Instance.GetPartSiblingIndex(child), oldParent, oldIndex));
                }
            }

            // With several arguments, the children are spawned after the creation state was made,
            // so its part holder is rebuilt to include them.
            if(arguments.Count > 1)
            {
                creationState.RebuildPartholder();
            }

            if (selectNew)
            {
                StudioSelectionManager.Instance.PartSelectionSet.SetSelection(topLevelPart);
                CameraControl.Instance.SetZoom();
            }

            // Recorded even when selectNew is false, in which case the old and new selections are
            // the same.
            var selectionState = new PartSelectionCommandState(oldSelection, SelectionUtil.CurrentSelectionToParts());
            allCommandStates.Add(selectionState);

            // When children were moved under the new part, a single insert state wraps creation,
            // selection and reparenting; otherwise a plain "Part Created" group is registered.
            if (reparentStates.Count > 0)
            {
                allCommandStates.AddRange(reparentStates);
                StudioUndo.Instance.RegisterCommandState(new PartInsertedCommandState(creationState, selectionState, reparentStates, allCommandStates));
            }
            else
            {
                StudioUndo.Instance.RegisterCommandState(new MultipleCommandWrapper(allCommandStates, "Part Created"));
            }


            followMouseDrag = followDrag;
            if (followMouseDrag)
            {
                partForDrag = topLevelPart;

				// A top-level part drags on a plane through the camera target; a child drags at
				// its parent's height.
				if (topLevelPartParent == null)
                {
                    dragPointOrigin = CameraControl.Instance.GetTarget().position;
                }
                else
                {
                    dragPointOrigin = topLevelPartParent.partView.transform.position;
                }

            }
        }

        public void Restore(Part part, Part parent, int siblingIndex)
        {
            // Unlike SpawnNew, the view is placed at the saved sibling index and the part is
            // registered with PartDepot, since deletion removed it from the registry.
            Transform refTransform = parent == null ? partTopLevelParent : parent.partView.transform;
            var newGameObject = Instantiate(viewPrefab, refTransform);
            newGameObject.transform.SetSiblingIndex(siblingIndex);

            PartSpawnArguments arguments = new PartSpawnArguments();
            arguments.isNew = false;
            arguments.part = part;

            part.InitAsRestored();


            part.AttachView(newGameObject, arguments);
            PartDepot.Instance.Register(part);

            EventsManager.Instance.SendEvent(new UIEvent_PartCreated(part, parent, siblingIndex));
        }

        /// <summary>
        /// Each part is restored before its children, so their parent views exist when they are
        /// instantiated. Example: holder A with child holder B creates A, then B under A's view.
        /// </summary>
        public void Restore(List<PartHolder> parts)
        {
            foreach (var part in parts)
            {
                Restore(part.part, part.parent, part.siblingIndex);
                Restore(part.children);
            }
        }

        private void Update()
        {
            if (partForDrag != null && followMouseDrag)
            {
                // The part follows the cursor each frame, and its home local position is updated
                // to match.
                if (GetPointOnDragPlane(out Vector3 point))
                {
                    partForDrag.partView.transform.position = point;
                    partForDrag.SetHomeLocalPosition(partForDrag.partView.transform.localPosition, true);
                }

                // The frame the button is released still applies the move before the drag ends.
                if (Input.GetMouseButtonUp(0))
                {
                    partForDrag = null;
                }
            }
        }

        bool GetPointOnDragPlane(out Vector3 point)
        {
            // The plane faces up through dragPointOrigin. Raycast returns false when the ray is
            // parallel to the plane or points away from it, and no move happens that frame.
            Ray ray = sceneCamera.ScreenPointToRay(Input.mousePosition);
            Plane plane = new Plane(Vector3.up, dragPointOrigin);

            if (plane.Raycast(ray, out float distance))
            {
                // get the hit point:
                point = ray.GetPoint(distance);
                return true;
            }
            point = Vector3.zero;
            return false;
        }

        public void HandleEvent(BaseEvent baseEvent)
        {
            switch (baseEvent)
            {
                case UIEvent_EndTabInspector _:
                    EventsManager.Instance.SendEvent(new UIEvent_EndSpawnPart());
                    break;
                case UIEvent_FileOpened _:
                    // Every registered part is notified after a file opens.
                    foreach (var part in PartDepot.Instance.GetAllParts())
                    {
                        part.OnProjectLoaded();
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
