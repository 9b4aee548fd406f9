/*
 * Builds a tree that mirrors a GameObject hierarchy: each holder's constructor creates holders for
 * all of its child objects, so building the root builds the whole tree at once. Each holder's path
 * is its parent's path points followed by its own name and sibling index. The root's path has its
 * name with index 0. For example, a root named Body whose second child is Arm gives Arm the path
 * (Body, 0), (Arm, 1). Lookups go through the tree in depth-first order.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomModelHolder
{
    public CustomModelHolder parent;
    public int siblingIndex;
    public List<CustomModelHolder> children;
    public GameObject associatedGameobject;
    public ModelInternalPath modelInternalPath;

    public CustomModelHolder(CustomModelHolder parent, int siblingIndex, GameObject modelSection) 
    {
        this.parent = parent;
        this.siblingIndex = siblingIndex;
        this.associatedGameobject = modelSection;

        if (parent == null) 
        {
            // The root gets a path with one point, with sibling index 0.
            this.modelInternalPath = new ModelInternalPath(new List<ModelInternalPath.ModelPathPoint> { new ModelInternalPath.ModelPathPoint(modelSection.name, 0) });
        }
        else
        {
            ModelInternalPath path = new ModelInternalPath();

            path.pathPoints = new List<ModelInternalPath.ModelPathPoint>();

            // The parent's path points are copied into a new list, so the child's path has its own
            // list.
            path.pathPoints.AddRange(parent.modelInternalPath.pathPoints);
            path.pathPoints.Add(new ModelInternalPath.ModelPathPoint(modelSection.name, siblingIndex));

            this.modelInternalPath = path;
        }

        // Must be set before GetAllChildren, which reads it to find the object whose children are
        // walked.
        parentForRecursiveChildSearch = this;

        this.children = GetAllChildren();
    }

    CustomModelHolder parentForRecursiveChildSearch;
    /// <summary>
    /// One holder per direct child transform, in sibling order; each one recursively builds its own
    /// subtree.
    /// </summary>
    private List<CustomModelHolder> GetAllChildren() 
    {
        List<CustomModelHolder> all = new List<CustomModelHolder>();

        for ( int siblingIndex = 0; siblingIndex < parentForRecursiveChildSearch.associatedGameobject.transform.childCount; siblingIndex++ )
        {
            var childGameObject = parentForRecursiveChildSearch.associatedGameobject.transform.GetChild(siblingIndex).gameObject;
            var child = new CustomModelHolder(parentForRecursiveChildSearch, siblingIndex, childGameObject);

            all.Add(child);
        }

        return all;
    }

    /// <summary>
    /// Pre-order list of all descendants, not including this holder: each child is followed by its
    /// whole subtree before the next sibling.
    /// </summary>
    public List<CustomModelHolder> GetAllChildrenRecursiveAsOrderedList() 
    {
        List<CustomModelHolder> all = new List<CustomModelHolder>();

        for (int i = 0; i < children.Count; i++) 
        {
            all.Add(children[i]);
            all.AddRange(children[i].GetAllChildrenRecursiveAsOrderedList());
        }


        return all;
    }

    /// <summary>
    /// Checks this holder first, then its descendants in pre-order, using ModelInternalPath's ==
    /// comparison. The full list is rebuilt on every call. Returns null when there is no match.
    /// </summary>
    public CustomModelHolder GetInternalCustomModelHolderForPath(ModelInternalPath path) 
    {
        if (modelInternalPath == path)
        {
            return this;
        }

        foreach (var holder in GetAllChildrenRecursiveAsOrderedList()) 
        {
            if (holder.modelInternalPath == path) 
            {
                return holder;
            }
        }
       
        return null;
    }
}
