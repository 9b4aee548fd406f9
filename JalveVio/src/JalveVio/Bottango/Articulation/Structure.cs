using System.Linq;
using JalveVio.Bottango.ArticulationView;
using UnityEngine;

namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// Part base for parts that define coordinates in space that do not fall under other part categories.
    /// Anything that doesn't fall under another part category, is usable as structure, coordinate or motor control parent
    /// </summary>
    public class Structure : Part
    {
        /// <summary>
        /// The reference point on the Structure that the motor arc will pivot around.
        /// </summary>
        public virtual Pivot GetPivot()
        {
            return pivot;
        }

        public virtual void SetPivot(Pivot pivot)
        {
            // Switching into Custom seeds customPivot with the current preset's position so the
            // pivot does not jump; from Top with Size.y 2 it becomes (0, -1, 0).
            if (this.pivot != Pivot.Custom && pivot == Pivot.Custom)
            {
                //if we're swapping from another pivot to being a custom pivot, grab the value
                customPivot = GetPivotVector();
            }
            this.pivot = pivot;

            // partView must already be an attached StructureView, since the mesh is rebuilt to
            // place the model at the new pivot.
            StructureView structView = partView as StructureView;
            structView.UpdateMesh();
        }

        public virtual void SetPivot(Vector3 pivot)
        {
            // Stored whatever the current mode is, but GetPivotVector only reads it while pivot is
            // Custom.
            customPivot = pivot;

            StructureView structView = partView as StructureView;
            structView.UpdateMesh();
        }

        /// <summary>
        ///depending on the Pivot and the Size, get a Vector3 of the Structures pivot position
        /// </summary>
        /// <returns></returns>
        public virtual Vector3 GetPivotVector()
        {
            // The vector points away from the named side because it offsets the model; Top with
            // Size.y 2 gives (0, -1, 0). A pivot value not listed below gives zero.
            Vector3 finalPivot = Vector3.zero;
            switch (pivot)
            {
                case Pivot.Center:
                    finalPivot = Vector3.zero;
                    break;

                case Pivot.Top:
                    finalPivot = new Vector3(0, Size.y * -1 * .5f, 0);
                    break;

                case Pivot.Bottom:
                    finalPivot = new Vector3(0, Size.y * .5f, 0);
                    break;

                case Pivot.Right:
                    finalPivot = new Vector3(Size.x * -1 * .5f, 0, 0);
                    break;

                case Pivot.Left:
                    finalPivot = new Vector3(Size.x * .5f, 0, 0);
                    break;

                case Pivot.Forward:
                    finalPivot = new Vector3(0, 0, Size.z * -1 * .5f);
                    break;

                case Pivot.Back:
                    finalPivot = new Vector3(0, 0, Size.z * .5f);
                    break;

                case Pivot.Custom:
                    finalPivot = customPivot;
                    break;
            }

            return finalPivot;
        }

        /// <summary>
        /// Use this as a constructor, this will not have been called when the part is read from a file.
        /// </summary>
        public override void InitAsNew(Vector3 startingHomeLocalPos, Quaternion startingHomeLocalRot)
        {
            // Default color and unit Size apply only to parts created in the editor; parts read
            // from a file keep their stored values.
            base.InitAsNew(startingHomeLocalPos, startingHomeLocalRot);

            Color = new Color(0f, .7529412f, 1);
            Size = Vector3.one;
        }

        public override Part CreateDuplicate()
        {
            return null;
        }

        public PhysicsChainRoot associatedChainRoot = null;
    }
}
