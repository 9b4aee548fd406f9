/*
 * Shows a user-imported model as a part. UpdateMesh swaps the clone under modelParent and caches
 * each renderer's imported materials and mesh filter. It then hands the renderers to the highlight
 * and builds mesh colliders from them. UpdateColor either restores the cached materials or applies
 * the depot material tinted with the part color, and does nothing until the cache is filled. If
 * the model manager gives no clone, modelConnectionLost is set and the part has no renderers. In
 * ModelSolo mode a gray move gizmo is built on first request and reused.
 */
using RTG;
using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango.ArticulationView;
using JalveVio.Bottango.UI;
using UnityEngine;

public class CustomModelView : StructureView
{
    private CustomModel customModel;

    /// <summary>
    /// Guards UpdateColor. It is false from the start of UpdateMesh until materials are captured,
    /// and it stays false when no clone is found.
    /// </summary>
    private bool materialsCached = false;

    /// <summary>
    /// Keyed by renderer, it holds the materials as imported so UpdateColor can switch back to them
    /// after user coloring.
    /// </summary>
    private Dictionary<MeshRenderer, Material[]> cachedMaterials = new Dictionary<MeshRenderer, Material[]>();

    /// <summary>
    /// Keyed by each renderer's GameObject, so the collider built on that object can be matched to
    /// its mesh.
    /// </summary>
    private Dictionary<GameObject, MeshFilter> meshFilters = new Dictionary<GameObject, MeshFilter>();

    private MoveGizmo modelSoloGizmo;

    /// <summary>
    /// True when the model manager returned no clone for this part's media path and internal path.
    /// Set back to false after a load succeeds.
    /// </summary>
    public bool modelConnectionLost = false;

    public override int GetNumberOfSizeFields()
    {
        return 0;
    }

    public override void Configure(PartSpawnArguments arguments)
    {
        base.Configure(arguments);

        customModel = part as CustomModel;
        UpdateMesh();
    }

    /// <summary>
    /// World pose saved by PrepareForPivotOffset and written back by EndPivotOffset.
    /// </summary>
    Vector3 cachePos;
    Quaternion cacheRot;
    public override void UpdateMesh()
    {
        // Clearing the flag and caches first keeps UpdateColor off renderers that are about to be
        // destroyed.
        materialsCached = false;
        cachedMaterials = new Dictionary<MeshRenderer, Material[]>();
        meshFilters = new Dictionary<GameObject, MeshFilter>();

        partColliders = new List<Collider>();
        meshRenderers = new List<MeshRenderer>();

        // The old clone is removed at once, so the GetComponentsInChildren call below finds only
        // renderers of the new clone.
        foreach (Transform modelChild in modelParent.transform)
        {
            DestroyImmediate(modelChild.gameObject);
        }

        CustomModelHolder holder = CustomModelManager.Instance.GetModelCloneWithPathOrigin(customModel.mediaPath, customModel.ModelInternalPath);
        if (holder != null)
        {
            holder.associatedGameobject.transform.SetParent(modelParent.transform);
            holder.associatedGameobject.transform.localPosition = Vector3.zero;
            holder.associatedGameobject.transform.localRotation = Quaternion.identity;

            // Collected after reparenting so it covers every MeshRenderer inside the new clone.
            meshRenderers = modelParent.GetComponentsInChildren<MeshRenderer>().ToList();

            foreach (MeshRenderer modelMeshRenderer in meshRenderers)
            {
                // Reading .materials gives this renderer its own material instances, and those are
                // what UpdateColor restores.
                cachedMaterials.Add(modelMeshRenderer, modelMeshRenderer.materials);
                meshFilters.Add(modelMeshRenderer.gameObject, modelMeshRenderer.gameObject.GetComponent<MeshFilter>());
            }
            highlight.SetRenderers(meshRenderers.ToArray());
            // Set before base.UpdateMesh so that any UpdateColor reached from there gets past the
            // guard.
            materialsCached = true;

            //call base meshupdate as normal to ensure part is colored and other things
            base.UpdateMesh();

            // Colliders are rebuilt after the base update, with one MeshCollider per renderer
            // using the mesh from that renderer's filter.
            partColliders = new List<Collider>();
            foreach (MeshRenderer modelMeshRenderer in meshRenderers)
            {
                MeshCollider meshCollider = modelMeshRenderer.gameObject.AddComponent<MeshCollider>();
                meshCollider.sharedMesh = meshFilters[modelMeshRenderer.gameObject].mesh;
                partColliders.Add(meshCollider);
            }

            modelConnectionLost = false;
        }
        else
        {
            // Renderers were reset to empty above, so the highlight gets an empty array and
            // IsEmpty reports true. UpdateColor returns early because materialsCached is still
            // false.
            modelConnectionLost = true;
            highlight.SetRenderers(meshRenderers.ToArray());
            UpdateColor();
        }
    }

    public void ScaleModelByFactor(float factorStrength)
    {
        // Multiplies rather than sets, so calls compound: factor 2 applied twice to scale 1 gives
        // 4.
        modelParent.transform.localScale *= (factorStrength);
    }

    public void PrepareForPivotOffset()
    {
        Debug.Log("unparent");
        cachePos = modelParent.transform.position;
        cacheRot = modelParent.transform.rotation;
    }

    public void EndPivotOffset()
    {
        Debug.Log("parent");
        modelParent.transform.position = cachePos;
        modelParent.transform.rotation = cacheRot;
    }

    public bool IsEmpty()
    {
        return (meshRenderers.Count == 0);
    }

    public float GetCurrentModelScale()
    {
        // Reads only x, so the model scale is treated as uniform.
        return modelParent.transform.localScale.x;
    }

    private void UpdateCollidersPosAndSize()
    {
        foreach (Collider collider in partColliders)
        {
            Bounds bounds = meshFilters[collider.gameObject].mesh.bounds;
            (collider as BoxCollider).center = bounds.center;
            (collider as BoxCollider).size = bounds.size;
        }
    }

    public override void UpdateColor()
    {
        if (!materialsCached)
        {
            return;
        }

        if (customModel == null)
        {
            customModel = part as CustomModel;
        }

        if (highlight != null)
        {
            // The outline is the part color moved a quarter of the way to white. Pure red (1, 0,
            // 0) becomes (1, 0.25, 0.25).
            highlight.outlineColor = Color.Lerp(part.Color, Color.white, 0.25f);
            highlight.UpdateMaterialProperties(false);
        }

        if (customModel.useImportedMaterial)
        { 
            foreach (MeshRenderer modelMeshRenderer in meshRenderers)
            {
                modelMeshRenderer.materials = cachedMaterials[modelMeshRenderer];
            }
        }
        else//user color control
        {
            foreach (MeshRenderer modelMeshRenderer in meshRenderers)
            {
                // Each renderer gets a single-slot array holding the depot material. Setting the
                // color through .material then works on a per-renderer copy, not the shared asset.
                modelMeshRenderer.materials = new Material[] { partSerializationDepot.mat };
                modelMeshRenderer.material.SetColor("_Color", part.Color);
            }
        }
    }

    public CustomModelHolder GetHolderForSpawnedModel()
    {
        // Wraps the first child of modelParent, which is the spawned clone, and returns null when
        // nothing is spawned.
        if (modelParent.transform.childCount == 0)
        {
            return null;
        }

        return new CustomModelHolder(null, 0, modelParent.transform.GetChild(0).gameObject);
    }

    protected override Gizmo GetDesiredGizmo()
    {
        if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.ModelSolo)
        {
            Gizmo modelGizmo = RTGizmosEngine.Get.CreateGizmo();
            // Only the first ModelSolo request builds and configures the move gizmo; later
            // requests return the stored one.
            if (modelSoloGizmo == null)
            {
                modelSoloGizmo = modelGizmo.AddBehaviour<MoveGizmo>();
                modelSoloGizmo.LookAndFeel3D.SetDblSliderVisible(PlaneId.XY, false);
                modelSoloGizmo.LookAndFeel3D.SetDblSliderVisible(PlaneId.YZ, false);
                modelSoloGizmo.LookAndFeel3D.SetDblSliderVisible(PlaneId.ZX, false);
                modelSoloGizmo.LookAndFeel3D.SetSliderLineType(GizmoLine3DType.Cylinder);
                modelSoloGizmo.LookAndFeel3D.SetCylinderSliderRadius(0.2f);
                modelSoloGizmo.LookAndFeel3D.SetSliderShadeMode(GizmoShadeMode.Lit);
                modelSoloGizmo.LookAndFeel3D.SetSliderCapShadeMode(GizmoShadeMode.Lit);
                modelSoloGizmo.LookAndFeel3D.SetAxisColor((int)AxisId.X, Color.gray);
                modelSoloGizmo.LookAndFeel3D.SetAxisColor((int)AxisId.Y, Color.gray);
                modelSoloGizmo.LookAndFeel3D.SetAxisColor((int)AxisId.Z, Color.gray);
                modelSoloGizmo.LookAndFeel3D.SetHoveredColor(Color.gray);
                // Zero drag sensitivity, together with SetCanBeginDrag(false) and
                // SetCanAffectPosition(false) below, stops this gizmo from being dragged or
                // changing the part's position.
                modelSoloGizmo.Settings3D.SetDragSensitivity(0);
                modelSoloGizmo.Use2DModeEnableHotkey = false;

                PartTransformGizmo partTransformGizmo = modelSoloGizmo.Gizmo.AddBehaviour<PartTransformGizmo>();

                partTransformGizmo.SetTargetObject(gameObject);
                partTransformGizmo.SetTransformSpace(GizmoSpace.Local);
                partTransformGizmo.SetTargetPivotObject(gameObject);
                partTransformGizmo.SetCanBeginDrag(false);
                partTransformGizmo.SetCanAffectPosition(false);

                // The gizmo is mapped to its transform behaviour, starts disabled, and is stored
                // as enableHackGizmo and in allCreatedGizmos.
                gizmosToTransformGizmo.Add(modelSoloGizmo.Gizmo, partTransformGizmo);
                modelSoloGizmo.Gizmo.SetEnabled(false);
                enableHackGizmo = modelSoloGizmo.Gizmo;
                allCreatedGizmos.Add(modelSoloGizmo.Gizmo);
            }

            return modelSoloGizmo.Gizmo;
        }

        return base.GetDesiredGizmo();
    }

    public override void SetViewSelected()
    {
        base.SetViewSelected();
        // Outline quality is Highest while selected and drops to Fastest when the part is
        // unselected.
        highlight.outlineQuality = HighlightPlus.QualityLevel.Highest;
    }

    public override void SetViewUnselected()
    {
        base.SetViewUnselected();
        highlight.outlineQuality = HighlightPlus.QualityLevel.Fastest;
    }
}
