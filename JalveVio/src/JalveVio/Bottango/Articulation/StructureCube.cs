using JalveVio.Bottango.ArticulationView;
using UnityEngine;

namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// Part defined by it's Size, which currently defines a cube @ Size by Size by Size in Unity
    /// Default Configuration: Pivot: center, size: 1 by 1 by 1
    /// </summary>
    public class StructureCube : Structure
    {
        /// <summary>
        /// partView is set before base.AttachView runs, and the default name only fills an empty
        /// name, so names read from a file stay.
        /// </summary>
        public override void AttachView(GameObject instantiatedView, PartSpawnArguments arguments)
        {
            partView = instantiatedView.AddComponent<StructureCubeView>();
            if(Name == string.Empty)
            {
                Name = "Cube Structure";
            }
            base.AttachView(instantiatedView, arguments);
        }

        /// <summary>
        /// Returns a fresh part of the same type, not a copy of this one's fields.
        /// </summary>
        public override Part CreateDuplicate()
        {
            return new StructureCube();
        }
    }
}
