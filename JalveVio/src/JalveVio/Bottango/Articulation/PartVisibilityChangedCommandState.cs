/*
 * Undoable show or hide of a part, writing the stored flag to Visible on Apply or Revert.
 */
namespace JalveVio.Bottango.Articulation
{
    using JalveVio.Bottango;


    public class PartVisibilityChangedCommandState : PartCommandState
    {
        public bool oldVisible;
        public bool newVisible;

        public override void Apply()
        {
            target.Visible = newVisible;
        }


        /// <summary>
        /// Returns false whatever the two flags hold, so this command is never reported as empty,
        /// even when oldVisible equals newVisible.
        /// </summary>
        public override bool IsEquivilent()
        {
            return false;
        }

        public override void Revert()
        {
            target.Visible = oldVisible;
        }

        public PartVisibilityChangedCommandState(Part part, bool oldVisible, bool newVisible)
        {
            target = part;
            this.oldVisible = oldVisible;
            this.newVisible = newVisible;
        }

        public override string GetName()
        {
            return "Part visibility";
        }
    }

}
