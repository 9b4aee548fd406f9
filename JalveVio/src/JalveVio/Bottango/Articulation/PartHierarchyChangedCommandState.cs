/*
 * Moves one part to a new parent and sibling position through PartDepot, as an undoable command.
 * Apply and Revert are each split into a parenting step and an index step. Both steps are public,
 * so a batch can run every parenting step before any index step. The command counts as empty only
 * when both the parent and the index are unchanged.
 */
namespace JalveVio.Bottango.Articulation
{
    using UnityEngine;
    using JalveVio.Bottango;
    using JalveVio.Core.Utility;
    using static JalveVio.Bottango.Articulation.PartDepot;

    public class PartHierarchyChangedCommandState : PartCommandState
    {
        public Part newParent;
        public int newIndex;

        public Part oldParent;
        public int oldIndex;

        public void ApplyParenting()
        {

            // Reparents only when the part is not already under the new parent. A pure reorder
            // within the same parent therefore skips ReparentPart and goes straight to the index
            // step.
            if (target.GetParent() != newParent)
            {
                PartDepot.Instance.ReparentPart(target, newParent);
            }
        }

        public void ApplyIndex()
        {
            PartDepot.Instance.SetPartSiblingIndex(target, newIndex);
        }

        public override bool IsEquivilent()
        {
            if (newParent == oldParent && newIndex == oldIndex)
            { return true; }
            else { return false; }
        }

        public void RevertParenting()
        {

            if (target.GetParent() != oldParent)
            {
                PartDepot.Instance.ReparentPart(target, oldParent);
            }
        }

        public void RevertIndex()
        {
            PartDepot.Instance.SetPartSiblingIndex(target, oldIndex);
        }

        public PartHierarchyChangedCommandState(Part target, Part newParent, int newIndex, Part oldParent, int oldIndex)
        {
            this.target = target;
            this.newParent = newParent;
            this.newIndex = newIndex;


            this.oldParent = oldParent;
            this.oldIndex = oldIndex;

        }

        public override string GetName()
        {
            return "Hierarchy";
        }

        /// <summary>
        /// Parenting comes first because the sibling index is applied within whatever parent the
        /// part has just been given.
        /// </summary>
        public override void Apply()
        {
            ApplyParenting();
            ApplyIndex();
        }

        public override void Revert()
        {
            RevertParenting();
            RevertIndex();
        }
    }

}
