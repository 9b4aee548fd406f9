using System;
using System.Collections.Generic;
using System.IO;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

/// <summary>
/// The registry of the project's imported 3D models. It loads them through the CustomModelSpawner,
/// hands out clones of model nodes to CustomModelViews, and turns a model into parts: one
/// CustomModel part per node that is neither collapsed into a parent nor hidden, and a joint for
/// each node converted to one. A node's pivot offset moves the part that owns its pivot while its
/// mesh stays where the model has it.
/// </summary>
public class CustomModelManager : MonoBehaviour, IMediaProvider, IEventResponder
{
    private static CustomModelManager _instance;

    public static CustomModelManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<CustomModelManager>();
            }
            return _instance;
        }
    }

    private CustomModelSpawner spawner;

    public List<CustomModelMedia> customModelMedias = new List<CustomModelMedia>();

    /// <summary>
    /// The model being edited in ModelSolo mode, if any.
    /// </summary>
    public CustomModelMedia soloedModel;

    private bool loading = false;

    private CustomModelSpawner Spawner
    {
        get
        {
            if (spawner == null)
            {
                spawner = GetComponent<CustomModelSpawner>();
            }
            return spawner;
        }
    }

    private void Awake()
    {
        EventsManager.Instance.RegisterResponder(this, true);
    }

    private void OnDestroy()
    {
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_ClearForFileOpening)
        {
            RecieveDeserializedMedia(new List<CustomModelMedia>());
        }
    }

    #region IMediaProvider

    public List<MediaPath> GetAllMedia()
    {
        List<MediaPath> paths = new List<MediaPath>();
        foreach (CustomModelMedia media in customModelMedias)
        {
            paths.Add(media.mediaPath);
        }
        return paths;
    }

    public MediaProviderValidMediaResult MediaIsValid(MediaPath mediaPath)
    {
        string fullPath = mediaPath.GetPath(true);
        if (!File.Exists(fullPath))
        {
            return new MediaProviderValidMediaResult(false, "The model file could not be found.");
        }

        string extension = mediaPath.GetExtension().ToLowerInvariant();
        if (extension != ".obj" && extension != ".fbx")
        {
            return new MediaProviderValidMediaResult(false, "Only .obj and .fbx models are supported.");
        }

        CustomModelMedia media = GetCustomModelMediaForPath(mediaPath);
        if (media != null && media.initialized && !loading && !Spawner.ModelIsLoaded(media))
        {
            return new MediaProviderValidMediaResult(false, "The model file could not be loaded.");
        }

        return new MediaProviderValidMediaResult(true, string.Empty);
    }

    /// <summary>
    /// Loads the file as a new model; once loaded its root and scale are recorded and
    /// UIEvent_CustomModelMediaAdded is sent. A file that fails to load is dropped again.
    /// </summary>
    public void AddMediaFromPath(MediaPath mediaPath)
    {
        if (GetCustomModelMediaForPath(mediaPath) != null)
        {
            EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(new GenericModalData("Model Already Exists", "A custom model already exists that has this path.")));
            return;
        }

        MediaProviderValidMediaResult validity = MediaIsValid(mediaPath);
        if (!validity.isValid)
        {
            EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(new GenericModalData("Error adding model", validity.errorString)));
            return;
        }

        CustomModelMedia media = new CustomModelMedia();
        media.mediaPath = mediaPath;
        media.initialized = false;
        customModelMedias.Add(media);

        Load(new List<CustomModelMedia> { media }, () =>
        {
            if (!Spawner.ModelIsLoaded(media))
            {
                customModelMedias.Remove(media);
                EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(new GenericModalData("Error adding model", "The model file could not be loaded.")));
                return;
            }
            EventsManager.Instance.SendEvent(new UIEvent_CustomModelMediaAdded(media));
        });
    }

    /// <summary>
    /// Points the model at another file (or reloads the same one) and rebuilds the views of its
    /// parts. A different file name renames the root point of every stored path. There is no undo
    /// step for this, so registerCommand is not used.
    /// </summary>
    public void UpdateMediaPath(MediaPath originalPath, MediaPath newPath, bool registerCommand)
    {
        CustomModelMedia media = GetCustomModelMediaForPath(originalPath);
        if (media == null)
        {
            return;
        }

        List<CustomModel> parts = GetPartsForMedia(media);
        Spawner.DisposeModel(media);

        string oldRootName = originalPath.GetName(true);
        string newRootName = newPath.GetName(true);
        if (oldRootName != newRootName)
        {
            RenameRoot(media, parts, newRootName);
        }

        media.mediaPath = newPath;
        foreach (CustomModel part in parts)
        {
            part.mediaPath = newPath;
        }

        Load(new List<CustomModelMedia> { media }, () =>
        {
            RefreshViews(parts);
            EventsManager.Instance.SendEvent(new UIEvent_MediaPathChanged(originalPath, newPath, this));
        });
    }

    /// <summary>
    /// Forgets the model; its parts stay in the scene with no mesh (their link is lost).
    /// </summary>
    public void RemoveMedia(MediaPath mediaPath)
    {
        CustomModelMedia media = GetCustomModelMediaForPath(mediaPath);
        if (media == null)
        {
            return;
        }

        List<CustomModel> parts = GetPartsForMedia(media);
        customModelMedias.Remove(media);
        Spawner.DisposeModel(media);
        if (soloedModel == media)
        {
            soloedModel = null;
        }
        RefreshViews(parts);

        EventsManager.Instance.SendEvent(new UIEvent_CustomModelMediaRemoved(media));
    }

    #endregion

    #region Loading

    public CustomModelMedia GetCustomModelMediaForPath(MediaPath mediaPath)
    {
        foreach (CustomModelMedia media in customModelMedias)
        {
            if (media.mediaPath == mediaPath)
            {
                return media;
            }
        }
        return null;
    }

    /// <summary>
    /// Takes the models of an opened project, dropping the loaded instances of the previous ones.
    /// </summary>
    public void RecieveDeserializedMedia(List<CustomModelMedia> medias)
    {
        foreach (CustomModelMedia media in customModelMedias)
        {
            Spawner.DisposeModel(media);
        }
        customModelMedias = medias ?? new List<CustomModelMedia>();
        soloedModel = null;
    }

    /// <summary>
    /// Loads every model not loaded yet, then calls onComplete (at once when there is none).
    /// </summary>
    public void LoadAllUnloadedModels(Action onComplete)
    {
        List<CustomModelMedia> unloaded = customModelMedias.FindAll(media => !Spawner.ModelIsLoaded(media));
        if (unloaded.Count == 0)
        {
            onComplete?.Invoke();
            return;
        }
        Load(unloaded, onComplete);
    }

    private void Load(List<CustomModelMedia> medias, Action onComplete)
    {
        if (loading)
        {
            EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(new GenericModalData("Model Loading", "Please wait until the current model has finished loading.")));
            return;
        }

        loading = true;
        EventsManager.Instance.SendEvent(new UIEvent_CustomModelLoadBegan(new List<CustomModelMedia>(medias)));
        Spawner.LoadModels(medias, () =>
        {
            loading = false;
            foreach (CustomModelMedia media in medias)
            {
                if (!media.initialized && Spawner.ModelIsLoaded(media))
                {
                    media.Init(Spawner.GetTopLevelHolder(media).modelInternalPath, Spawner.GetScaleFactor(media));
                }
            }
            onComplete?.Invoke();
        });
    }

    #endregion

    #region Parts

    /// <summary>
    /// A clone of the node at the path (with its sub-tree when it is a collapse point, hidden
    /// points switched off), or null when the model is not loaded.
    /// </summary>
    public CustomModelHolder GetModelCloneWithPathOrigin(MediaPath mediaPath, ModelInternalPath path)
    {
        CustomModelMedia media = GetCustomModelMediaForPath(mediaPath);
        if (media == null || path == null || !Spawner.ModelIsLoaded(media))
        {
            return null;
        }

        CustomModelHolder clone = Spawner.GetModelCloneWithPathOrigin(media, path);
        if (clone == null)
        {
            return null;
        }

        foreach (CustomModelHolder descendant in clone.GetAllChildrenRecursiveAsOrderedList())
        {
            List<ModelInternalPath.ModelPathPoint> points = new List<ModelInternalPath.ModelPathPoint>(path.pathPoints);
            points.RemoveAt(points.Count - 1);
            points.AddRange(descendant.modelInternalPath.pathPoints);
            if (!media.PointIsVisible(new ModelInternalPath(points)))
            {
                descendant.associatedGameobject.SetActive(false);
            }
        }
        return clone;
    }

    /// <summary>
    /// Spawns the model's parts at the origin, parents before children, as one undo step, and
    /// selects the root part.
    /// </summary>
    public void SpawnPartsForMediaPath(MediaPath mediaPath)
    {
        CustomModelMedia media = GetCustomModelMediaForPath(mediaPath);
        if (media == null || !Spawner.ModelIsLoaded(media))
        {
            EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(new GenericModalData("Model Not Loaded", "This model is not loaded, so no parts can be made from it.")));
            return;
        }

        CustomModelHolder root = Spawner.GetTopLevelHolder(media);
        ModelInternalPath rootPath = media.modelRootPath ?? root.modelInternalPath;

        List<ModelInternalPath> paths = new List<ModelInternalPath>();
        foreach (CustomModelHolder holder in root.GetAllChildrenRecursiveAsOrderedList())
        {
            if (!media.PointIsCollapsed(holder.modelInternalPath) && media.PointIsVisible(holder.modelInternalPath))
            {
                paths.Add(holder.modelInternalPath);
            }
        }

        List<PartSpawnArguments> arguments = new List<PartSpawnArguments>();
        Dictionary<ModelPathHierarchy.ModelPathHierarchyPoint, Part> pointParts = new Dictionary<ModelPathHierarchy.ModelPathHierarchyPoint, Part>();
        List<CustomModel> offsetModels = new List<CustomModel>();
        Part rootPart = null;

        foreach (ModelPathHierarchy.ModelPathHierarchyPoint point in new ModelPathHierarchy(rootPath, paths).GetPathsInOrder())
        {
            Part parent = point.parent == null ? null : pointParts[point.parent];
            GetPartLocalPose(media, point.path, point.parent?.path, out Vector3 position, out Quaternion rotation);

            CustomModel model = new CustomModel();
            model.mediaPath = media.mediaPath;
            model.ModelInternalPath = point.path;

            CustomModelMedia.ConversionPoint conversion = media.GetConversionPointForPath(point.path);
            if (conversion != null)
            {
                Part joint = conversion.GetNewPart();
                joint.ModelInternalPath = point.path;
                arguments.Add(NewArguments(joint, parent, position, rotation));

                GetInverseOffset(media, point.path, out Vector3 meshPosition, out Quaternion meshRotation);
                arguments.Add(NewArguments(model, joint, meshPosition, meshRotation));
                pointParts[point] = joint;
                rootPart = rootPart ?? joint;
            }
            else
            {
                arguments.Add(NewArguments(model, parent, position, rotation));
                pointParts[point] = model;
                offsetModels.Add(model);
                rootPart = rootPart ?? model;
            }
        }

        PartSpawner.Instance.SpawnNew(arguments, false, rootPart, true);

        foreach (CustomModel model in offsetModels)
        {
            ApplyMeshOffset(media, model);
        }
    }

    /// <summary>
    /// Puts a model part back where the model and its pivot offset place it relative to its parent,
    /// then does the same for the child parts of the same model. A model's root part keeps its
    /// home pose; only its mesh follows the offset.
    /// </summary>
    public void SyncronizePositionRotationAndPivotOffset(CustomModelMedia media, Part part, Part parent, bool updateView)
    {
        if (media == null || part == null || part.ModelInternalPath == null || !Spawner.ModelIsLoaded(media))
        {
            return;
        }

        bool meshUnderJoint = part is CustomModel && parent is ArticulationJoint && parent.ModelInternalPath == part.ModelInternalPath;
        if (meshUnderJoint)
        {
            GetInverseOffset(media, part.ModelInternalPath, out Vector3 position, out Quaternion rotation);
            part.SetHomeLocalPosition(position, updateView);
            part.SetHomeLocalRotation(rotation, updateView);
        }
        else
        {
            if (parent != null && IsPartOfMedia(parent, media))
            {
                GetPartLocalPose(media, part.ModelInternalPath, parent.ModelInternalPath, out Vector3 position, out Quaternion rotation);
                part.SetHomeLocalPosition(position, updateView);
                part.SetHomeLocalRotation(rotation, updateView);
            }
            if (part is CustomModel model)
            {
                ApplyMeshOffset(media, model);
            }
        }

        foreach (Part child in PartDepot.Instance.GetAllChildParts(part))
        {
            if (IsPartOfMedia(child, media))
            {
                SyncronizePositionRotationAndPivotOffset(media, child, part, updateView);
            }
        }
    }

    private static PartSpawnArguments NewArguments(Part part, Part parent, Vector3 position, Quaternion rotation)
    {
        PartSpawnArguments arguments = new PartSpawnArguments();
        arguments.isNew = true;
        arguments.part = part;
        arguments.parent = parent;
        arguments.localPos = position;
        arguments.localRot = rotation;
        return arguments;
    }

    /// <summary>
    /// The local pose of the part owning path's pivot, relative to the part owning parentPath's
    /// pivot: the node's pose in its parent node, taken out of the parent's pivot offset and moved
    /// by its own. A null parentPath means the model root at the origin.
    /// </summary>
    private void GetPartLocalPose(CustomModelMedia media, ModelInternalPath path, ModelInternalPath parentPath, out Vector3 position, out Quaternion rotation)
    {
        Vector3 nodePosition = Vector3.zero;
        Quaternion nodeRotation = Quaternion.identity;
        if (parentPath != null)
        {
            nodePosition = Spawner.GetExpectedLocalPositionOfPath(media, path, parentPath);
            nodeRotation = Spawner.GetExpectedLocalRotationOfPath(media, path, parentPath);

            CustomModelPivotOffset parentOffset = media.GetPivotOffsetForPoint(parentPath);
            if (parentOffset != null)
            {
                Quaternion inverse = Quaternion.Inverse(parentOffset.rotationOffset);
                nodePosition = inverse * (nodePosition - parentOffset.positionOffset);
                nodeRotation = inverse * nodeRotation;
            }
        }

        position = nodePosition;
        rotation = nodeRotation;
        CustomModelPivotOffset offset = media.GetPivotOffsetForPoint(path);
        if (offset != null)
        {
            position += nodeRotation * offset.positionOffset;
            rotation = nodeRotation * offset.rotationOffset;
        }
    }

    private static void GetInverseOffset(CustomModelMedia media, ModelInternalPath path, out Vector3 position, out Quaternion rotation)
    {
        position = Vector3.zero;
        rotation = Quaternion.identity;
        CustomModelPivotOffset offset = media.GetPivotOffsetForPoint(path);
        if (offset != null)
        {
            rotation = Quaternion.Inverse(offset.rotationOffset);
            position = -(rotation * offset.positionOffset);
        }
    }

    /// <summary>
    /// Keeps a model part's mesh where the model has it while the part sits on its offset pivot.
    /// </summary>
    private static void ApplyMeshOffset(CustomModelMedia media, CustomModel model)
    {
        if (model.partView == null)
        {
            return;
        }
        GetInverseOffset(media, model.ModelInternalPath, out Vector3 position, out Quaternion rotation);
        model.partView.modelParent.transform.localPosition = position;
        model.partView.modelParent.transform.localRotation = rotation;
    }

    private bool IsPartOfMedia(Part part, CustomModelMedia media)
    {
        if (part is CustomModel model)
        {
            return model.mediaPath == media.mediaPath;
        }
        return part is ArticulationJoint && part.ModelInternalPath != null
            && Spawner.GetTopLevelHolder(media).GetInternalCustomModelHolderForPath(part.ModelInternalPath) != null;
    }

    private List<CustomModel> GetPartsForMedia(CustomModelMedia media)
    {
        return PartDepot.Instance.GetParts<CustomModel>().FindAll(part => part.mediaPath == media.mediaPath);
    }

    private static void RefreshViews(List<CustomModel> parts)
    {
        foreach (CustomModel part in parts)
        {
            if (part.partView is CustomModelView view)
            {
                view.UpdateMesh();
            }
        }
    }

    /// <summary>
    /// Gives every stored path of the model, and its parts' paths, a root point with the new name.
    /// </summary>
    private static void RenameRoot(CustomModelMedia media, List<CustomModel> parts, string newRootName)
    {
        List<ModelInternalPath> paths = new List<ModelInternalPath>();
        paths.Add(media.modelRootPath);
        paths.AddRange(media.collapsePoints);
        paths.AddRange(media.hiddenPoints);
        foreach (CustomModelMedia.ConversionPoint conversion in media.conversionPoints)
        {
            paths.Add(conversion.path);
        }
        foreach (CustomModelPivotOffset offset in media.pivotOffsets)
        {
            paths.Add(offset.path);
        }
        foreach (CustomModel part in parts)
        {
            paths.Add(part.ModelInternalPath);
        }
        foreach (Part joint in PartDepot.Instance.GetParts<ArticulationJoint>())
        {
            if (joint.ModelInternalPath != null && media.modelRootPath != null
                && (joint.ModelInternalPath == media.modelRootPath || ModelInternalPath.PathIsChild(media.modelRootPath, joint.ModelInternalPath)))
            {
                paths.Add(joint.ModelInternalPath);
            }
        }

        List<ModelInternalPath.ModelPathPoint> renamed = new List<ModelInternalPath.ModelPathPoint>();
        foreach (ModelInternalPath path in paths)
        {
            if (path != null && path.pathPoints != null && path.pathPoints.Count > 0)
            {
                ModelInternalPath.ModelPathPoint rootPoint = path.pathPoints[0];
                if (!renamed.Exists(point => ReferenceEquals(point, rootPoint)))
                {
                    rootPoint.pointName = newRootName;
                    renamed.Add(rootPoint);
                }
            }
        }
    }

    #endregion
}
