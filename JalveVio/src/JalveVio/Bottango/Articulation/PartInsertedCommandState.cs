/*
 * Bundles the steps of inserting a part into one command: creating it, a list of hierarchy moves,
 * and a selection change. Apply runs them in that order. Creation comes first so the part exists
 * before any move touches it, and the selection comes last. The command list handed to the base
 * wrapper is separate from the three typed references that Apply and Revert use here.
 */
namespace JalveVio.Bottango.Articulation
{
    using System.Collections.Generic;
    using JalveVio.Bottango;

    public class PartInsertedCommandState : MultipleCommandWrapper
    {
        private PartCreatedCommandState createdCommandState;
        private PartSelectionCommandState selectionCommandState;
        /// <summary>
        /// The constructor replaces this with the caller's own list rather than a copy, so later
        /// changes to that list change what Apply and Revert run.
        /// </summary>
        private List<PartHierarchyChangedCommandState> hierarchyChangedCommandStates = new List<PartHierarchyChangedCommandState>() ;

        public PartInsertedCommandState(PartCreatedCommandState createdCommandState,
                                        PartSelectionCommandState selectionCommandState,
                                        List<PartHierarchyChangedCommandState> hierarchyChangedCommandStates,
                                        List<ICommandState> commandStates)
                : base(commandStates, "Part Inserted")
        {
            this.createdCommandState = createdCommandState;
            this.selectionCommandState = selectionCommandState;
            this.hierarchyChangedCommandStates = hierarchyChangedCommandStates;
        }

        /// <summary>
        /// Selection is applied last, after the part has been created and every hierarchy move has
        /// run.
        /// </summary>
        public override void Apply()
        {
            this.createdCommandState.Apply();

            foreach(PartHierarchyChangedCommandState phccs in this.hierarchyChangedCommandStates)
            {
                phccs.Apply();
            }

            this.selectionCommandState.Apply();
        }

        public override void Revert()
        {
            // Hierarchy moves are undone before the part is removed, while it still exists to move
            // back, last move first, since each old index was read after the moves before it.
            for (int i = this.hierarchyChangedCommandStates.Count - 1; i >= 0; i--)
            {
                this.hierarchyChangedCommandStates[i].Revert();
            }

            // The created part is removed before the selection is reverted, the reverse of Apply,
            // where selection came last.
            this.createdCommandState.Revert();
            this.selectionCommandState.Revert();
        }
    }
}
