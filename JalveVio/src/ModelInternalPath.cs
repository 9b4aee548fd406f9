/*
 * Identifies a node in a model hierarchy as a list of points from the root down. Equality compares
 * point names in order and ignores the stored sibling indices. The helpers derive parent paths,
 * test ancestry and re-root paths, each building a new list rather than changing the source path.
 */
using System.Collections.Generic;

public class ModelInternalPath
{
    public List<ModelPathPoint> pathPoints;
    /// <summary>
    /// One step of a path: the node name plus a sibling index baked in when the path was recorded.
    /// </summary>
    public class ModelPathPoint
    {
        public string pointName;
        public int siblingIndex;
        public ModelPathPoint(string fileName, int siblingIndex) 
        { 
            this.pointName = fileName; 
            this.siblingIndex = siblingIndex;
        }
        public ModelPathPoint() { }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (GetType() != obj.GetType()) return false;
            ModelPathPoint other = obj as ModelPathPoint;
            // Only the name is compared, so points with equal names and different sibling indices
            // are equal.
            return pointName == other.pointName;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        public static bool operator ==(ModelPathPoint a, ModelPathPoint b)
        {
            if (ReferenceEquals(a, b))
                return true;

            if (ReferenceEquals(a, null))
                return false;
            if (ReferenceEquals(b, null))
                return false;

            if (a.pointName != b.pointName)
                return false;

            return true;
        }
        public static bool operator !=(ModelPathPoint a, ModelPathPoint b)
        {
            return !(a == b);
        }
    }


    /// <summary>
    /// Returns the last point's name; an empty point list throws.
    /// </summary>
    public string GetName() { return pathPoints[pathPoints.Count - 1].pointName; }

    public override string ToString()
    {
        string returnString = string.Empty;
        foreach (ModelPathPoint pathPoint in pathPoints) 
        {
            // Each name is followed by a slash, for example "Root/Arm/Hand/".
            returnString += pathPoint.pointName + "/";
        }
        return returnString;
    }

    public ModelInternalPath(List<ModelPathPoint> pathPoints) { this.pathPoints = pathPoints; }
    public ModelInternalPath() { }

    public ModelInternalPath GetParentPath()
    {
        // A root-level or empty path has no parent and yields null.
        if (pathPoints.Count <= 1)
        {
            return null;
        }
        else 
        {
            List<ModelPathPoint> parentPoints = new List<ModelPathPoint>();
            // The points are copied first so the original path's list is left unchanged.
            parentPoints.AddRange(pathPoints);
            parentPoints.RemoveAt(pathPoints.Count - 1);
            return new ModelInternalPath(parentPoints);
        }
    }

    public int GetSiblingIndex()
    {
        //instead of using the transform sibling index we bake in the value, as the user may create new joints 
        //via editing the transform hierarchy of the model (adding pivot offsets, moving nodes with offset pivots)
        //if we use the transform sibling index the loaded indices can potentially different from the saved indices, 
        //leading our nodes losing the correct context/parents, which can result in overassembly/incorrect offset pivots/etc.
        return pathPoints[pathPoints.Count - 1].siblingIndex;
    }

    /// <summary>
    /// True only for strict descendants at any depth. Root/Arm is an ancestor of
    /// Root/Arm/Hand/Finger, but Root/Arm is not an ancestor of itself or of Root/Leg.
    /// </summary>
    public static bool PathIsChild(ModelInternalPath potentialParent, ModelInternalPath potentialChild) 
    {
        if (potentialChild.pathPoints.Count <= potentialParent.pathPoints.Count)
        {
            return false;
        }

        for (int a = 0; a < potentialParent.pathPoints.Count; a++) 
        {
            if (potentialChild.pathPoints[a] != potentialParent.pathPoints[a]) 
            {
                return false;
            }
        }
        return true;
    }

    public override bool Equals(object obj)
    {
        if (ReferenceEquals(null, obj)) return false;
        if (GetType() != obj.GetType()) return false;
        ModelInternalPath other = obj as ModelInternalPath;
        // Equals and == apply the same rule: equal length and equal point names at each position.
        if (other.pathPoints.Count != pathPoints.Count) { return false; }
        for (int i = 0; i < pathPoints.Count; i++)
        {
            if (other.pathPoints[i] != this.pathPoints[i])
                return false;
        }

        return true;
    }
    public static bool operator ==(ModelInternalPath a, ModelInternalPath b)
    {
        // If both are null, or both are same instance, return true.
        if (System.Object.ReferenceEquals(a, b))
            return true;

        // If one is null, but not both, return false.
        if (((object)a == null) || ((object)b == null))
            return false;


        if (a.pathPoints.Count != b.pathPoints.Count)
        {
            return false;
        }

        for (int i = 0; i < a.pathPoints.Count; i++)
        {
            if (b.pathPoints[i] != a.pathPoints[i])
                return false;
        }

        return true;
    }
    public static bool operator !=(ModelInternalPath a, ModelInternalPath b)
    {
        return !(a == b);
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    /// <summary>
    /// Drops all but the last of newRoot's points from the front. Example: target Root/Arm/Hand
    /// with newRoot Root/Arm gives Arm/Hand. The new root's last point becomes the first.
    /// </summary>
    public static ModelInternalPath SetNewRoot(ModelInternalPath target, ModelInternalPath newRoot)
    {
        List<ModelPathPoint> newPoints = new List<ModelPathPoint>();
        newPoints.AddRange(target.pathPoints);
        newPoints.RemoveRange(0, newRoot.pathPoints.Count - 1);

        return new ModelInternalPath(newPoints);
    }

    public static ModelInternalPath MakeRoot(ModelInternalPath target) 
    {
        List<ModelPathPoint> newPoints = new List<ModelPathPoint>();
        // Keeps only the final point, so the result is a single-point path named after the target
        // node.
        newPoints.Add(target.pathPoints[^1]);

        return new ModelInternalPath(newPoints);
    }
}
