/*
 * Stores per-model edit settings for an imported custom model, keyed by ModelInternalPath. These
 * record which nodes are collapsed, converted into parts, hidden or given pivot offsets, together
 * with the root path and scale factor. Lookups compare paths by value through the path equality
 * rules, so two separate path objects with the same point names match. The add methods skip a path
 * already present, and AddCollapse also drops collapse points nested under the new one. The lists
 * are public fields serialized with Newtonsoft, while initialized is excluded from JSON.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Xml.Linq;
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class CustomModelMedia
{
    public MediaPath mediaPath;
    public ModelInternalPath modelRootPath;

    public float scaleFactor;

    public List<ModelInternalPath> collapsePoints = new List<ModelInternalPath>();
    public List<ConversionPoint> conversionPoints = new List<ConversionPoint>();
    public List<ModelInternalPath> hiddenPoints = new List<ModelInternalPath>();
    public List<CustomModelPivotOffset> pivotOffsets = new List<CustomModelPivotOffset>();

    /// <summary>
    /// This flag is not serialized, but the parameterless constructor sets it, so any instance
    /// built through that constructor reports true.
    /// </summary>
    [JsonIgnore]
    public bool initialized = false;

    public CustomModelMedia()
    {
        initialized = true;
    }

    /// <summary>
    /// Replaces every list with an empty one, discarding all earlier collapse, conversion, hidden
    /// and pivot settings.
    /// </summary>
    public void Init(ModelInternalPath rootPath, float scaleFactor) 
    {
        collapsePoints = new List<ModelInternalPath>();
        conversionPoints = new List<ConversionPoint>();
        hiddenPoints = new List<ModelInternalPath>();
        pivotOffsets = new List<CustomModelPivotOffset>();
        this.modelRootPath = rootPath;
        this.scaleFactor = scaleFactor;
        initialized = true;
    }

    /// <summary>
    /// The check is strict. With collapse point Root/Arm, the path Root/Arm/Hand is collapsed, but
    /// Root/Arm itself is not, because PathIsChild needs a longer path.
    /// </summary>
    public bool PointIsCollapsed(ModelInternalPath point) 
    {
        foreach(ModelInternalPath collapsePoint in collapsePoints) 
        {
            if (ModelInternalPath.PathIsChild(collapsePoint, point)) 
            {
                return true;
            }
         }
        return false;
    }

    public bool PointIsCollapsePoint(ModelInternalPath point) 
    {
        // List.Contains uses the overridden Equals, which compares point names in order rather
        // than references.
        return collapsePoints.Contains(point);
    }

    public bool PointIsRoot(ModelInternalPath point) 
    {
        return point == modelRootPath;
    }

    public bool PointIsVisible(ModelInternalPath point) 
    {
        foreach (ModelInternalPath hiddenPoint in hiddenPoints)
        {
            if (hiddenPoint == point) 
            {
                return false;
            }
        }
        return true;
    }

    public void AddHiddenPoint(ModelInternalPath point)
    {
        if (!hiddenPoints.Contains(point)) 
        {
            hiddenPoints.Add(point);
        }
    }

    public void RemoveHiddenPoint(ModelInternalPath point)
    {
        if (hiddenPoints.Contains(point))
        {
            hiddenPoints.Remove(point);
        }
    }

    public bool PointIsConverted(ModelInternalPath path) 
    {
        foreach (ConversionPoint conversion in conversionPoints) 
        {
            if (conversion.path == path) 
            {
                return true;
            }
        }
        return false;
    }


    public ConversionPoint GetConversionPointForPath(ModelInternalPath path) 
    {
        foreach (ConversionPoint point in conversionPoints)
        {
            if (point.path == path)
            {
                return point;
            }
        }
        return null;
    }

    /// <summary>
    /// Example: with Root/Arm/Hand already collapsed, adding Root/Arm removes Root/Arm/Hand and
    /// stores Root/Arm. Only the outermost collapse point is kept in that branch.
    /// </summary>
    public void AddCollapse(ModelInternalPath path)
    {
        if (!collapsePoints.Contains(path))
        {
            List<ModelInternalPath> removePaths = new List<ModelInternalPath>();
            foreach (ModelInternalPath a in collapsePoints) 
            {
                if (ModelInternalPath.PathIsChild(path, a)) 
                {
                    removePaths.Add(a);
                }
            }
            foreach (ModelInternalPath a in removePaths)
            {
                RemoveCollapse(a);
            }
            collapsePoints.Add(path);
        }
    }

    public void RemoveCollapse(ModelInternalPath path)
    {
        if (collapsePoints.Contains(path))
        {
            collapsePoints.Remove(path);
        }
    }

    /// <summary>
    /// The first conversion stored for a path wins; a later conversion for the same path is
    /// ignored, even if it is a different subclass.
    /// </summary>
    public void AddConversion(ConversionPoint conversion) 
    {
        foreach (ConversionPoint a in conversionPoints)
        {
            if (a.path == conversion.path) 
            {
                return;
            }
        }
        conversionPoints.Add(conversion);
    }

    public CustomModelPivotOffset GetPivotOffsetForPoint(ModelInternalPath point) 
    {
        foreach (CustomModelPivotOffset offset in pivotOffsets) 
        {
            if (offset.path == point) 
            {
                return offset;
            }
        }
        return null;
    }

    /// <summary>
    /// An all-zero offset (zero position and identity rotation) counts as no offset and deletes any
    /// entry for the point. Any other value creates an entry or updates the existing one.
    /// </summary>
    public void SetPivotOffsetForPoint(ModelInternalPath point, Vector3 position, Quaternion rotation) 
    {
        CustomModelPivotOffset existingPivotOffset = GetPivotOffsetForPoint(point);
        if (position == Vector3.zero && rotation == Quaternion.identity) 
        {
            if (existingPivotOffset != null) 
            {
                pivotOffsets.Remove(existingPivotOffset);
            }
            return;
        }

        if (existingPivotOffset == null)
        {
            existingPivotOffset = new CustomModelPivotOffset(point, position, rotation);
            pivotOffsets.Add(existingPivotOffset);

        }

        // For an existing entry this updates the object in place, so references obtained earlier
        // through GetPivotOffsetForPoint see the new values.
        existingPivotOffset.positionOffset = position;
        existingPivotOffset.rotationOffset = rotation;
    }

    public void RemoveConversion(ModelInternalPath path)
    {
        ConversionPoint conversionPointForPath = null;
        foreach (ConversionPoint point in conversionPoints)
        {
            if(point.path == path)
            {
                conversionPointForPath = point;
                break;
            }
        }

        if (conversionPointForPath != null)
        {
            conversionPoints.Remove(conversionPointForPath);
        }
    }

    /// <summary>
    /// Each subclass decides which kind of Part the node at path becomes when it is converted.
    /// </summary>
    public abstract class ConversionPoint 
    {
        public ModelInternalPath path;
        public abstract Part GetNewPart();
    }

    public class JointConversionPoint : ConversionPoint
    {
        public override Part GetNewPart()
        {
            // Builds a new ArticulationJoint bound to this conversion's model path.
            return new ArticulationJoint()
            {
                ModelInternalPath = path,  
            };
        }
    }
}
