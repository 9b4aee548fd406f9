/*
 * Undoable rename of a part. Apply writes newName and Revert writes oldName straight to the part,
 * with no event sent. Equal names make the command empty.
 */
namespace JalveVio.Bottango.Articulation
{
    using JalveVio.Bottango;
    using JalveVio.Bottango.Articulation;

    public class PartNameChangeCommandState : PartCommandState
    {
        public string oldName;
        public string newName;


        public override void Apply()
        {
            target.Name = newName;
        }

        public override bool IsEquivilent()
        {
            return oldName == newName;
        }

        public override void Revert()
        {
            target.Name = oldName;
        }

        public PartNameChangeCommandState(Part target, string oldName, string newName)
        {
            this.target = target;
            this.oldName = oldName;
            this.newName = newName;
        }

        /// <summary>
        /// Records only the current name as oldName. newName stays null until the caller sets it,
        /// and a null newName compared with a non-null oldName counts as a change.
        /// </summary>
        public PartNameChangeCommandState(Part target)
        {
            this.target = target;
            this.oldName = target.Name;
        }

        public override string GetName()
        {
            return "Name";
        }
    }

}
