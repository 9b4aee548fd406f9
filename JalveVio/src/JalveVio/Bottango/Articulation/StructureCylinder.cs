/*
 * A cylinder-shaped structure part. Attaching a view adds a cylinder view component to the spawned
 * object, gives the part a default name when its name is empty, and then hands on to the base
 * attach. Duplicates start as a fresh cylinder.
 */
using JalveVio.Bottango.ArticulationView;
using UnityEngine;

namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// A cylinder shaped structure
    /// Default Configuration: Pivot: center, size: 1 by 1 by 1
    /// </summary>
    public class StructureCylinder : Structure
    {
        public override void AttachView(GameObject instntiatedView, PartSpawnArguments arguments)
        {
            partView = instntiatedView.AddComponent<StructureCylinderView>();
            if(Name == string.Empty)
            {
                Name = "Cylinder Structure";
            }
            base.AttachView(instntiatedView, arguments);
        }

        public override Part CreateDuplicate()
        {
            return new StructureCylinder();
        }
    }
}
