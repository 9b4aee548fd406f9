/*
 * Starts the interactive creation of a physics chain. Every Structure part is collected except
 * those already tied to an existing chain, and the user is asked to pick one as the chain's base
 * while a hint is shown. Once a pick arrives, the chain is created with no joints and its creation
 * is announced. The creation and the switch of selection to the chosen structure are recorded as
 * one undo step. Cancelling the hint cancels the pick.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    public class CreateCellPhysicsChain : CreateCell
    {
        public override void DoCreate(bool draggedOut)
        {
            List<Structure> allSelectableStructures = PartDepot.Instance.GetParts<Structure>();
            //remove any specialized structures, like the Structures associated with every Physics Chain (they should never be selected)
            foreach (PhysicsChain chain in SimulationManager.Instance.PhysicsChains)
            {
                // These structures are internal to each chain, so offering them could anchor a new
                // chain on another chain's parts.
                foreach (Structure structure in chain.GetAllAssociatedStructure())
                {
                    if (allSelectableStructures.Contains(structure))
                    {
                        allSelectableStructures.Remove(structure);
                    }
                }
            }
            // BeginIndication takes ISelectable items, so the filtered Structure list is copied
            // element by element into that type.
            List<ISelectable> allSelectablesConverted = new List<ISelectable>();
            foreach (Structure structure in allSelectableStructures)
            {
                allSelectablesConverted.Add(structure);
            }

            System.Action<ISelectable> completedCallback = new System.Action<ISelectable>(selected => {

                // A null selection creates nothing and registers no undo entry.
                if (selected == null)
                {
                    return;
                }

                // The chain starts with an empty joint list; only its base structure is set here.
                PhysicsChain newPhysicsChain = new PhysicsChain(selected as Structure, new List<ArticulationJoint>());
                EventsManager.Instance.SendEvent(new UIEvent_EndHint());
                EventsManager.Instance.SendEvent(new UIEvent_PhysicsChainCreated(newPhysicsChain));

                List<ICommandState> allStates = new List<ICommandState>();

                allStates.Add(new PhysicsChainCreatedCommandState(newPhysicsChain));

                // The selection from before the pick is captured so undo can restore it together
                // with removing the chain.
                var prevSelectedParts = SelectionUtil.CurrentSelectionToParts();
                var newSelectedPart = new List<Part>();
                newSelectedPart.Add(selected as Part);
                allStates.Add(new PartSelectionCommandState(prevSelectedParts, newSelectedPart));

                // Both states are wrapped so a single undo reverts chain creation and the
                // selection change together.
                var multipleCommandWrapper = new MultipleCommandWrapper(allStates, "Physics Chain Created");
                StudioUndo.Instance.RegisterCommandState(multipleCommandWrapper);
            });

            System.Action cancelCallback = new System.Action(() => {
                StudioSelectionManager.Instance.PartSelectionSet.CancelIndication();
            });

            StudioSelectionManager.Instance.PartSelectionSet.BeginIndication(allSelectablesConverted, completedCallback, true);
            EventsManager.Instance.SendEvent(new UIEvent_ShowHint("Select a Structure for the base of the physics chain.", "Physics chains require a structure to act as the base of the chain. Think of this as where the chain of joints are anchored on the robot.", cancelCallback));
        }
    }
}
