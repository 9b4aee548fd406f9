using UnityEngine;

namespace JalveVio.Bottango.ArticulationView
{
    /// <summary>
    /// Base view of structure parts. It owns the coloured material the primitive meshes share and
    /// the mesh filter subclasses regenerate in UpdateMesh.
    /// </summary>
    public class StructureView : PartView
    {
        protected Material mat;
        protected MeshFilter meshFilter;

        /// <summary>
        /// The material is made before the base setup, which already applies the part colour.
        /// </summary>
        public override void Configure(PartSpawnArguments arguments)
        {
            mat = new Material(partSerializationDepot.mat);

            base.Configure(arguments);
        }

        /// <summary>
        /// Subclasses rebuild their geometry and colliders, then call this to recolour.
        /// </summary>
        public virtual void UpdateMesh()
        {
            UpdateColor();
        }

        public override void UpdateColor()
        {
            if (mat != null)
            {
                mat.SetColor("_Color", part.Color);
            }
            base.UpdateColor();
        }
    }
}
