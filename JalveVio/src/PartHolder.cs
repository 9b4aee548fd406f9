/*
 * Records a part's place in the view hierarchy: its parent part, its sibling index, and a tree of
 * holders for the child parts under its view transform. Constructing from a part walks that
 * transform hierarchy recursively through PartDepot lookups. ConvertToClone duplicates every part
 * in the tree in place and returns a map from each original part to its copy.
 */
using System.Collections.Generic;
using UnityEngine;
using JalveVio.Bottango.Articulation;

public class PartHolder
{
    public Part part;
    public Part parent;
    public int siblingIndex;
    public List<PartHolder> children = new List<PartHolder>();

    public PartHolder()
    {

    }
    /// <summary>
    /// parent is whatever the depot returns for the parent GameObject. Child lookups below show
    /// that the depot can return null.
    /// </summary>
    public PartHolder(Part part)
    {
        this.part = part;
        parent = PartDepot.Instance.GetPart(part.partView.transform.parent.gameObject);
        siblingIndex = part.partView.transform.GetSiblingIndex();
        children = GetAllChildPartHoldersImmediate();
    }
    /// <summary>
    /// Produces a depth-first pre-order list. For children A (with child A1) and B, the result is
    /// [A, A1, B].
    /// </summary>
    public List<Part> GetAllChildParts()
    {
        var allChildren = new List<Part>();
        for (int i = 0; i < children.Count; i++)
        {
            allChildren.Add(children[i].part);
            allChildren.AddRange(children[i].GetAllChildParts());
        }
        return allChildren;
    }

    /// <summary>
    /// Builds fresh holders from each child's part rather than reusing the stored ones, so each
    /// reflects the current hierarchy. The order is the same pre-order as GetAllChildParts.
    /// </summary>
    public List<PartHolder> GetAllChildHoldersRecursive()
    {
        var allChildren = new List<PartHolder>();
        for (int i = 0; i < children.Count; i++)
        {
            allChildren.Add(new PartHolder(children[i].part));
            allChildren.AddRange(children[i].GetAllChildHoldersRecursive());
        }
        return allChildren;
    }
    /// <summary>
    /// Transform children with no part are skipped, and their descendants are not searched.
    /// </summary>
    private List<PartHolder> GetAllChildPartHoldersImmediate()
    {
        List<PartHolder> children = new List<PartHolder>();
        for (int i = 0; i < part.partView.gameObject.transform.childCount; i++)
        {
            Part childPart = PartDepot.Instance.GetPart(part.partView.transform.GetChild(i).gameObject);

            if (childPart != null)
            {
                PartHolder element = new PartHolder(childPart);
                children.Add(element);
            }
        }

        return children;
    }

    /// <summary>
    /// Mutates this holder: part is replaced by its duplicate after the original's fields are
    /// copied onto it. Children are cloned with the new copy as parent and with rename false, so
    /// only the top call's rename applies.
    /// </summary>
    public Dictionary<Part, Part> ConvertToClone(Part newParent, bool rename)
    {
        Dictionary<Part, Part> partCloneMapRecursiveDown = new Dictionary<Part, Part>();

        Part originalPart = part;
        part = part.CreateDuplicate();
        originalPart.DeepCopyFieldsOntoPart(part, rename);


        // The increment applies at every level, and it places each copy one slot after the
        // recorded position.
        siblingIndex++;
        // A null newParent keeps the recorded parent, which is what the top-level call relies on.
        if (newParent != null)
            parent = newParent;

        partCloneMapRecursiveDown.Add(originalPart, part);

        foreach (PartHolder child in children)
        {
            Dictionary<Part, Part> partMap = child.ConvertToClone(part, false);
            foreach (Part key in partMap.Keys)
                partCloneMapRecursiveDown.Add(key, partMap[key]);
        }

        return partCloneMapRecursiveDown;
    }
}
