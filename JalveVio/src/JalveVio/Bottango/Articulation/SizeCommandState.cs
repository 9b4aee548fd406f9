/*
 * Undoable resize of a part between a starting and an ending Vector3 size.
 */
namespace JalveVio.Bottango.Articulation
{
    using JalveVio.Bottango;
    using UnityEngine;

    public class SizeCommandState : StructureCommandState
    {
        public Vector3 startingSize;
        public Vector3 endingSize;


        /// <summary>
        /// The starting size is read from the part at construction, so the command must be built
        /// before the part is resized.
        /// </summary>
        public SizeCommandState(Part target, Vector3 endingSize)
        {
            this.target = target;
            this.endingSize = endingSize;

            this.startingSize = target.Size;
        }

        /// <summary>
        /// With only a target, both sizes start as the current size. IsEquivilent therefore stays
        /// true until endingSize is reassigned.
        /// </summary>
        public SizeCommandState(Part target) : this(target, target.Size)
        {
        }

        public override void Apply()
        {
            target.Size = endingSize;
        }

        public override void Revert()
        {
            target.Size = startingSize;
        }


        public override bool IsEquivilent()
        {
            return startingSize == endingSize;
        }

        public override string GetName()
        {
            return "Size";
        }
    }
}
