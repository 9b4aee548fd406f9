/*
 * Structure view drawn as a generated sphere or hemisphere. Configure builds the sphere mesh under
 * modelParent, adds a sphere collider and a box collider, and then applies the part's size and
 * hemisphere. Both of those paths end in UpdateMesh, which regenerates the geometry, offsets the
 * model by half the pivot vector and enables whichever collider fits the current hemisphere value.
 */
using System.Collections.Generic;
using UnityEngine;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Bottango.ArticulationView;

public class StructureSphereView : JalveVio.Bottango.ArticulationView.StructureView
{
    PrimitivesPro.GameObjects.Sphere sphere;
    SphereCollider sphereCollider;
    BoxCollider boxCollider;

    public override void Configure(PartSpawnArguments arguments)
    {
        base.Configure(arguments);

        Vector3 size = (part as Structure).Size;

        sphere = PrimitivesPro.GameObjects.Sphere.Create(size.x, 80,0,0,0, PrimitivesPro.Primitives.NormalsType.Unset, PrimitivesPro.Primitives.PivotPosition.Bottom);
        sphere.transform.SetParent(modelParent.transform, false);
        meshRenderers.Add(sphere.GetComponent<MeshRenderer>());
        meshRenderers[0].material = mat;
        meshFilter = meshRenderers[0].GetComponent<MeshFilter>();

        sphereCollider = gameObject.AddComponent<SphereCollider>();
        // New parts start with a collider radius of 1 and existing parts use the stored Size.x;
        // UpdateMesh overwrites this whenever the sphere collider is the active one.
        if (arguments.isNew)
        {
            sphereCollider.radius = 1;
        }
        else
        {
            sphereCollider.radius = (part as Structure).Size.x;
        }

        boxCollider = gameObject.AddComponent<BoxCollider>();
        boxCollider.enabled = false;

        // Each of these two calls runs UpdateMesh itself. The highlight renderers are set only
        // afterwards, before one final UpdateMesh.
        UpdateViewSize();

        UpdateViewHemishpere();

        highlight.SetRenderers(meshRenderers.ToArray());

        UpdateMesh();
    }

    public override void UpdateMesh()
    {
        // The shared mesh is cleared before the sphere regenerates its geometry.
        meshFilter.sharedMesh = null;
        sphere.GenerateGeometry();

        Vector3 position = (part as Structure).GetPivotVector();

        // For example, a pivot vector of (0, 2, 0) places the model at (0, 1, 0).
        modelParent.transform.localPosition = position / 2f;

        Vector3 scale = new Vector3(sphere.radius * 2f, sphere.radius * 2f, sphere.radius * 2f);

        // A negative size gives a negative radius; these clamps floor each scale axis at zero.
        if (scale.x < 0)
        {
            scale.x = 0;
        }

        if (scale.y < 0)
        {
            scale.y = 0;
        }

        if (scale.z < 0)
        {
            scale.z = 0;
        }

        // Above a hemisphere value of 0.25, a box collider replaces the sphere collider, and its
        // height shrinks with the cut: radius 1 and hemisphere 0.5 give a 2 × 1 × 2 box.
        // partColliders holds only the enabled collider.
        if(sphere.hemisphere > 0.25f)
        {
            boxCollider.enabled = true;
            boxCollider.center = position;
            boxCollider.size = new Vector3(sphere.radius * 2f, sphere.radius * (1 - sphere.hemisphere) *2f, sphere.radius * 2f);
            sphereCollider.enabled = false;
            partColliders = new List<Collider>() { boxCollider };
        }
        else
        {
            boxCollider.enabled = false;
            sphereCollider.enabled = true;
            sphereCollider.radius = sphere.radius;
            sphereCollider.center = position;

            partColliders = new List<Collider>() { sphereCollider };
        }

        Vector3 highlightScale = scale + (Vector3.one * 0.2f); 
        highlightScale.y *= (1-sphere.hemisphere);

        highlight.Refresh();

        base.UpdateMesh();
    }

    public void UpdateViewHemishpere()
    {
        // Hemisphere is read through a StructureSphere cast, so the part must be of that type.
        sphere.hemisphere = (part as StructureSphere).Hemisphere;
        UpdateMesh();
    }

    public override void UpdateViewSize()
    {
        base.UpdateViewSize();
        // Size.x is treated as the diameter: a Size.x of 3 gives a radius of 1.5.
        sphere.radius = (part as Structure).Size.x / 2f;
        UpdateMesh();
    }

    public override int GetNumberOfSizeFields()
    {
        return 1;
    }
}
