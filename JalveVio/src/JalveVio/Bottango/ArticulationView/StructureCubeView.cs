/*
 * Builds the visible rounded cube and its box collider for a cube structure part. Configure
 * creates a RoundedCube at half the part's Size under modelParent, registers its renderer with the
 * material and highlight, adds a collider, then calls UpdateMesh. UpdateViewSize copies the halved
 * Size into the cube and calls UpdateMesh again. UpdateMesh regenerates the geometry, moves the
 * model to the pivot vector, and resizes and re-centres the collider to match. Configure must run
 * before the other two, which use the box, meshFilter and boxCollider it sets.
 */
using DG.Tweening;
using PrimitivesPro.GameObjects;
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.ArticulationView;
using JalveVio.Bottango.UI;
using UnityEngine;
using UnityEngine.UI;

namespace JalveVio.Bottango.ArticulationView
{
    public class StructureCubeView : StructureView
    {
        RoundedCube box;
        BoxCollider boxCollider;

        public override void Configure(PartSpawnArguments arguments)
        {
            base.Configure(arguments);

            var size = (part as Structure).Size;
            size *= 0.5f;//half because we use 2 halves to allow moving to 0,0,0 and beyond
            box = RoundedCube.Create(size.x, size.y, size.z, 2, 0.01f, PrimitivesPro.Primitives.NormalsType.Face, PrimitivesPro.Primitives.PivotPosition.Center);
            box.transform.SetParent(modelParent.transform, false);

            meshRenderers.Add(box.GetComponent<MeshRenderer>());//we always have a primary material
            meshRenderers[0].material = mat;

            meshFilter = meshRenderers[0].GetComponent<MeshFilter>();

            boxCollider = gameObject.AddComponent<BoxCollider>();

            if (arguments.isNew)
            {
                // This starting size is replaced by the UpdateMesh call at the end of Configure.
                boxCollider.size = Vector3.one;
            }
            else
            {
                boxCollider.size = (part as Structure).Size;
            }

            partColliders = new List<Collider>
            {
                boxCollider
            };

            highlight.SetRenderers(meshRenderers.ToArray());

            UpdateMesh();
        }

        public override void UpdateMesh()
        {
            meshFilter.sharedMesh = null;
            box.GenerateGeometry();

            var pivotVector = (part as StructureCube).GetPivotVector();
            modelParent.transform.localPosition = pivotVector;

            Vector3 colliderSize = new Vector3(box.width, box.height, box.length);
            // Doubling restores the part's full size. Example: Size (2, 1, 4) gives a box of (1,
            // 0.5, 2) and a collider of (2, 1, 4).
            colliderSize *= 2;//because the box is half size

            // Negative dimensions are clamped to zero, one axis at a time.
            if (colliderSize.x < 0) { colliderSize.x = 0; }
            if (colliderSize.y < 0) { colliderSize.y = 0; }
            if (colliderSize.z < 0) { colliderSize.z = 0; }

            boxCollider.size = colliderSize;
            // The collider is centred on the same pivot offset as the model, so the two stay
            // aligned.
            boxCollider.center = pivotVector;

            highlight.Refresh();

            // The base update runs last, after the geometry, collider and highlight are current.
            base.UpdateMesh();
        }

        public override void UpdateViewSize()
        {
            base.UpdateViewSize();
            var size = (part as Structure).Size;
            size *= 0.5f;//half because we use 2 halves to allow moving to 0,0,0 and beyond
            box.width = size.x;
            box.height = size.y;
            box.length = size.z;
            UpdateMesh();
        }
    }
}
