/*
 * Builds a tree from a flat list of model paths. Each point takes the nearest ancestor in the list
 * as its parent, and each point's children are ordered by their baked sibling index.
 * GetPathsInOrder then flattens the tree depth-first, each parent before its children, starting at
 * the root.
 */
using System.Collections.Generic;
using System.Linq;

public class ModelPathHierarchy
{
    ModelPathHierarchyPoint rootPoint;
    List<ModelPathHierarchyPoint> allPoints = new List<ModelPathHierarchyPoint>();

    public ModelPathHierarchy(ModelInternalPath rootPath, List<ModelInternalPath> otherPaths) 
    {
        otherPaths = otherPaths.Distinct().ToList();
        rootPoint = new ModelPathHierarchyPoint(rootPath);

        rootPoint = new ModelPathHierarchyPoint(rootPath);
        allPoints.Add(rootPoint);
        foreach (ModelInternalPath path in otherPaths) 
        {
            // Paths equal to the root path by value are skipped so the root appears once.
            if (path != rootPath)
            {
                allPoints.Add(new ModelPathHierarchyPoint(path));
            }
        }

        // Compares every pair of points. For each point, the first ancestor found is adopted, and
        // a later one replaces it only if it lies below the current parent. The final parent is
        // therefore the deepest ancestor. Example: for Root/A/B, Root is adopted first, then
        // Root/A replaces it.
        foreach(ModelPathHierarchyPoint point in allPoints) 
        {
            foreach (ModelPathHierarchyPoint potentialParent in allPoints) 
            {
                if (potentialParent != point)
                {
                    if (ModelInternalPath.PathIsChild(potentialParent.path, point.path)) 
                    {
                        if (point.parent == null)
                        {
                            point.parent = potentialParent;
                            potentialParent.children.Add(point);
                        }
                        else if (ModelInternalPath.PathIsChild(point.parent.path, potentialParent.path))
                        {
                            point.parent.children.Remove(point);
                            point.parent = potentialParent;
                            potentialParent.children.Add(point);
                        }
                    }
                }
            }
        }


        foreach(ModelPathHierarchyPoint point  in allPoints) 
        {
            // Children are sorted by the sibling index stored in each path's last point, not by
            // the live transform order.
            point.children = point.children.OrderBy(x => x.path.GetSiblingIndex()).ToList();
        }
    }

    /// <summary>
    /// Only points reachable from the root are returned; a path with no ancestor in the set keeps a
    /// null parent and is left out.
    /// </summary>
    public List<ModelPathHierarchyPoint> GetPathsInOrder()
    {
        List<ModelPathHierarchyPoint> orderedPaths = new List<ModelPathHierarchyPoint>();
        orderedPaths.Add(rootPoint);
        foreach (ModelPathHierarchyPoint child in rootPoint.children) 
        {
            orderedPaths.Add(child);
            orderedPaths.AddRange(child.GetChildPoints());
        }
        return orderedPaths;
    }

    public class ModelPathHierarchyPoint
    {
        public ModelInternalPath path;

        public List<ModelPathHierarchyPoint> children;
        public ModelPathHierarchyPoint parent;

        public ModelPathHierarchyPoint(ModelInternalPath path) 
        {
            this.path = path;
            children = new List<ModelPathHierarchyPoint>();
        }

        /// <summary>
        /// Recursively lists this point's descendants, each child followed by its own subtree.
        /// </summary>
        public List<ModelPathHierarchyPoint> GetChildPoints()
        {
            List<ModelPathHierarchyPoint> orderedPaths = new List<ModelPathHierarchyPoint>();
            foreach (ModelPathHierarchyPoint child in children)
            {
                orderedPaths.Add(child);
                orderedPaths.AddRange(child.GetChildPoints());
            }
            return orderedPaths;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (GetType() != obj.GetType()) return false;
            ModelPathHierarchyPoint other = obj as ModelPathHierarchyPoint;
            // Points are equal when their paths are equal by value; children.Remove in the
            // constructor relies on this.
            return path == other.path;
        }

        public static bool operator ==(ModelPathHierarchyPoint a, ModelPathHierarchyPoint b)
        {
            if (ReferenceEquals(a, b))
                return true;

            if (ReferenceEquals(a, null))
                return false;
            if (ReferenceEquals(b, null))
                return false;

            return a.path == b.path;

        }
        public static bool operator !=(ModelPathHierarchyPoint a, ModelPathHierarchyPoint b)
        {
            return !(a == b);
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
