/*
 * Builds the mesh and capsule collider for a cylinder structure. Configure makes a primitive from
 * half the part's size under the model parent, registers its renderer, adds the collider and calls
 * UpdateMesh. UpdateViewSize copies new half-sizes into the primitive before the same UpdateMesh,
 * which regenerates the geometry, moves the model to the pivot offset and refits the collider.
 */
using PrimitivesPro.GameObjects;
using System.Collections.Generic;
using JalveVio.Bottango.ArticulationView;
using UnityEngine;

namespace JalveVio.Bottango.Articulation
{
    public class StructureCylinderView : StructureView
    {
        private SuperEllipsoid cylinder;

        private CapsuleCollider capsuelCollider;

        public override void Configure(PartSpawnArguments arguments)
        {
            base.Configure(arguments);

            Vector3 size = (part as Structure).Size;
            size *= .5f;
            // The halved size gives half-extents: a size of (2, 4, 2) gives width 1 and height 2.
            // Both horizontal axes take x, so z is not used.
            cylinder = SuperEllipsoid.Create(size.x, size.y, size.x, 40, .01f, 1, PrimitivesPro.Primitives.NormalsType.Face, PrimitivesPro.Primitives.PivotPosition.Center);
            cylinder.transform.SetParent(modelParent.transform, false);

            meshRenderers.Add(cylinder.GetComponent<MeshRenderer>());
            meshRenderers[0].material = mat;
            meshFilter = meshRenderers[0].GetComponent<MeshFilter>();

            capsuelCollider = this.gameObject.AddComponent<CapsuleCollider>();
            if (arguments.isNew)
            {
                capsuelCollider.radius = .5f;
                capsuelCollider.height = 1f;
            }
            else
            {
                capsuelCollider.radius = size.x;
                capsuelCollider.height = size.y * 2.0f;
            }
            partColliders = new List<Collider>() { capsuelCollider };

            highlight.SetRenderers(meshRenderers.ToArray());

            UpdateMesh();
        }

        public override void UpdateMesh()
        {
            meshFilter.sharedMesh = null;
            cylinder.GenerateGeometry();

            Vector3 pivot = (part as Structure).GetPivotVector();
            modelParent.transform.localPosition = pivot;

            Vector3 size = new Vector3(cylinder.width * 2.0f, cylinder.height, cylinder.width * 2.0f);
            if (size.x < 0f)
            {
                size.x = 0f;
            }
            if (size.y < 0f)
            {
                size.y = 0f;
            }
            if (size.z < 0f)
            {
                size.z = 0f;
            }

            // The collider is refit from the primitive on every update. Its radius is the
            // half-width and its height is twice the half-height, centred on the pivot offset so
            // it follows the moved model.
            capsuelCollider.radius = cylinder.width;
            capsuelCollider.height = cylinder.height * 2.0f;
            capsuelCollider.center = pivot;

            highlight.Refresh();
            base.UpdateMesh();
        }

        /// <summary>
        /// Two fields are reported because both horizontal axes follow x, leaving y as the height.
        /// </summary>
        public override int GetNumberOfSizeFields()
        {
            return 2;
        }

        public override void UpdateViewSize()
        {
            base.UpdateViewSize();

            Vector3 size = (part as Structure).Size;
            size *= .5f;
            cylinder.width = size.x;
            cylinder.height = size.y;
            cylinder.length = size.x;

            UpdateMesh();
        }
    }
}
