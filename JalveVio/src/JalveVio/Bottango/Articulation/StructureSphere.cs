/*
 * A sphere-shaped structure part that also holds a hemisphere value. Attaching a view adds a
 * sphere view and a default name when the name is empty. Setting Hemisphere refreshes that view,
 * pivot offsets use the full size, and deep copies carry the hemisphere across.
 */
using JalveVio.Bottango.ArticulationView;
using UnityEngine;

namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// A sphere structure
    /// Default Configuration: Pivot: center, size: 1 by 1 by 1
    /// </summary>
    public class StructureSphere : Structure
    {
        protected float _hemisphere;

        public override void AttachView(GameObject instantiatedPrefab, PartSpawnArguments arguments)
        {
            partView = instantiatedPrefab.AddComponent<StructureSphereView>();

            if (Name == string.Empty)
            {
                Name = "Sphere Structure";
            }
            base.AttachView(instantiatedPrefab, arguments);
        }

        public float Hemisphere
        {
            get { return _hemisphere; }
            // The view refresh is skipped while no view is attached, so setting the value before
            // AttachView only stores it.
            set
            {
                _hemisphere = value;
                if (partView != null)
                {
                    StructureSphereView sphereView = (partView as StructureSphereView);
                    sphereView.UpdateViewHemishpere();
                }
            }
        }

        /// <summary>
        /// Unlike the base structure, the offsets use the full size along each axis, and the top
        /// and bottom offsets shrink by the hemisphere fraction.
        /// </summary>
        public override Vector3 GetPivotVector()
        {
            Vector3 finalPivot = Vector3.zero;
            switch (pivot)
            {
                case Pivot.Center:
                    finalPivot = Vector3.zero;
                    break;

                case Pivot.Top:
                    // With Size.y of 2 and Hemisphere of 0.25, Top gives y = -1.5 and Bottom gives
                    // +1.5. A Hemisphere of 1 puts both at the centre.
                    finalPivot = new Vector3(0, Size.y * - 1 * (1f - Hemisphere), 0);
                    break;

                case Pivot.Bottom:
                    finalPivot = new Vector3(0, Size.y * (1f - Hemisphere), 0);
                    break;

                case Pivot.Right:
                    finalPivot = new Vector3(Size.x * -1f , 0, 0);
                    break;

                case Pivot.Left:
                    finalPivot = new Vector3(Size.x, 0, 0);
                    break;

                case Pivot.Forward:
                    finalPivot = new Vector3(0, 0, Size.z * -1f );
                    break;

                case Pivot.Back:
                    finalPivot = new Vector3(0, 0,  Size.z);
                    break;

                case Pivot.Custom:
                    finalPivot = customPivot;
                    break;
            }

            return finalPivot;
        }

        public override Part CreateDuplicate()
        {
            return new StructureSphere();
        }

        public override void DeepCopyFieldsOntoPart(Part clone, bool rename)
        {
            // The base copy runs first, then the hemisphere is set on the clone. The cast expects
            // the clone to be a StructureSphere.
            base.DeepCopyFieldsOntoPart(clone, rename);
            (clone as StructureSphere).Hemisphere = Hemisphere;
        }
    }
}
