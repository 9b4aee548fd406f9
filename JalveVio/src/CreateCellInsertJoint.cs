/*
 * Enables a create button only when the current selection can take an inserted joint, and on
 * create spawns a new articulation joint that adopts the selected parts as children. A selection
 * qualifies when it has at least one top-level part, none of them locked, and all share the same
 * parent. SetView applies this rule to the button on every selection change. DoCreate reads the
 * selection again and rechecks the rule before spawning, logging a warning and doing nothing if it
 * fails.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.UI;
using UnityEngine;

public class CreateCellInsertJoint : CreateCell
{
    [SerializeField] private JalveVioButton spawnButton;

    private void Awake()
    {
        // Subscribing here and calling SetView at once sets the button state before any selection
        // change arrives; OnDestroy removes the handler.
        StudioSelectionManager.Instance.PartSelectionSet.onSelectionChanged += OnSelectionChanged;
        SetView();
    }

    private void OnDestroy()
    {
        // The selection manager may already be gone during teardown, so the unsubscribe is skipped
        // then.
        if (StudioSelectionManager.Instance != null)
        {
            StudioSelectionManager.Instance.PartSelectionSet.onSelectionChanged -= OnSelectionChanged;
        }
    }

    private void OnSelectionChanged(List<ISelectable> selectedItems, List<ISelectable> newlySelected, List<ISelectable> unselected)
    {
        SetView();
    }

    private void SetView()
    {
        List<Part> selectedParts = PartDepot.Instance.GetAllTopLevelPartsFromListOfParts(SelectionUtil.CurrentSelectionToParts());

        if (selectedParts.Count == 0)
        {
            SetDisabled();
            return;
        }

        // parentSet marks the first part separately, because a null parent cannot tell the first
        // iteration apart from a shared null parent.
        Part parent = null;
        bool parentSet = false;
        foreach (var part in selectedParts)
        {
            if (part.Locked)
            {
                SetDisabled();
                return;
            }
            Part currentParent = PartDepot.Instance.GetPartParent(part);
            if (!parentSet)
            {
                parent = currentParent;
                parentSet = true;
            }
            else if (parent != currentParent)
            {
                SetDisabled();
                return;
            }
        }
        SetEnabled();
    }

    private void SetDisabled()
    {
        spawnButton.desiredInteractableState = false;
    }

    private void SetEnabled()
    {
        spawnButton.desiredInteractableState = true;
    }

    public override void DoCreate(bool draggedOut)
    {
        List<Part> parts = PartDepot.Instance.GetAllTopLevelPartsFromListOfParts(SelectionUtil.CurrentSelectionToParts());
        if (parts.Count == 0)
        {
            return;
        }

        List<Vector3> newPositions = new List<Vector3>();
        Part parent = null;
        bool parentSet = false;

        foreach (var part in parts)
        {
            if (part.Locked)
            {
                Debug.LogWarning("Invalid selection for joint insert");
                return;
            }
            Part currentParent = PartDepot.Instance.GetPartParent(part);
            if (!parentSet)
            {
                parent = currentParent;
                parentSet = true;
            }
            else if (parent != currentParent)
            {
                Debug.LogWarning("Invalid selection for joint insert");
                return;
            }
            newPositions.Add(part.HomeLocalPosition);
        }

        // The joint is placed at the mean home local position of the parts. For example, parts at
        // (0,0,0) and (2,0,4) put it at (1,0,2). newPositions cannot be empty here because
        // parts.Count was checked above.
        Vector3 averagePos = Vector3.zero;
        foreach (var pos in newPositions)
        {
            averagePos += pos;
        }
        averagePos /= newPositions.Count;

        Quaternion desiredRot;
        // A single part's home rotation is kept so the joint lines up with it; several parts get
        // the identity rotation.
        if (parts.Count == 1)
        {
            desiredRot = parts[0].HomeLocalRotation;
        }
        else
        {
            desiredRot = Quaternion.identity;
        }

        Part newPart = new ArticulationJoint();
        PartSpawnArguments spawnArguments = new PartSpawnArguments();
        spawnArguments.isNew = true;
        spawnArguments.part = newPart;
        spawnArguments.localPos = averagePos;
        spawnArguments.localRot = desiredRot;
        spawnArguments.parent = parent;
        spawnArguments.childrenToReparent = parts;
        // The joint is requested at the first part's sibling index, so it takes that part's place
        // among its siblings.
        spawnArguments.desiredIndex = parts[0].partView.transform.GetSiblingIndex();

        var spawner = PartSpawner.Instance;
        spawner.SpawnNew(new List<PartSpawnArguments> { spawnArguments }, draggedOut, newPart, true);
    }
}
