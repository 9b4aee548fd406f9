/*
 * A scene part loaded from a custom model file. Each part points to a point inside that model
 * through mediaPath and ModelInternalPath, and it asks the model's media (through
 * CustomModelManager) whether that point is the root or a collapse point. The root point can never
 * be locked. Duplicates copy the media path and the material setting on top of the base part's
 * fields.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

public class CustomModel : Structure
{
    public MediaPath mediaPath;

    public bool useImportedMaterial;

    /// <summary>
    /// The root point always reports unlocked, whatever value is stored.
    /// </summary>
    public override bool Locked 
    { 
        get 
        {
            if (isRoot) 
            {
                return false;
            }

            return _locked; 
        } 
        set 
        {
            _locked = value; 
        } 
    }

    /// <summary>
    /// False when no media is loaded for this path.
    /// </summary>
    public bool isRoot 
    { 
        get 
        {
            var customModel = CustomModelManager.Instance.GetCustomModelMediaForPath(mediaPath);
            if (customModel == null) 
            {
                return false;
            }

            return customModel.PointIsRoot(ModelInternalPath); 
        } 
    }
    public bool isCollapsePoint 
    { 
        get 
        {
            var customModel = CustomModelManager.Instance.GetCustomModelMediaForPath(mediaPath);
            if (customModel == null)
            {
                return false;
            }

            return customModel.PointIsCollapsePoint(ModelInternalPath);
        } 
    }


    /// <summary>
    /// A part with an empty name takes its name from its point in the model.
    /// </summary>
    public override void AttachView(GameObject instantiatedView, PartSpawnArguments arguments)
    {
        partView = instantiatedView.AddComponent<CustomModelView>();

        if (Name == string.Empty) 
        {
            Name = ModelInternalPath.GetName();
        }

        base.AttachView(instantiatedView, arguments);
    }

    public override void InitAsNew(Vector3 startingHomeLocalPos, Quaternion startingHomeLocalRot)
    {
        base.InitAsNew(startingHomeLocalPos, startingHomeLocalRot);
        // Default tint for new parts; it is set together with using the model's own material.
        Color = new Color(0, 0.77254903f, 0.3764706f);
        useImportedMaterial = true;
    }

    public override Part CreateDuplicate()
    {
        return new CustomModel();
    }

    public override void DeepCopyFieldsOntoPart(Part clone, bool rename)
    {
        base.DeepCopyFieldsOntoPart(clone, rename);
        var customModelClone = clone as CustomModel;
        customModelClone.mediaPath = mediaPath;
        customModelClone.useImportedMaterial = useImportedMaterial;
    }
}
