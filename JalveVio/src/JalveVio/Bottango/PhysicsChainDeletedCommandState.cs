/*
 * Undoable deletion of a physics chain, the mirror of the creation command. Apply deletes the
 * chain through SimulationManager and Revert restores the same chain object it was given.
 */
namespace JalveVio.Bottango
{
    public class PhysicsChainDeletedCommandState : BaseSimulationCommandState
    {
        public PhysicsChain deletedChain;

        public override void Apply()
        {
            SimulationManager.Instance.DeleteChain(deletedChain);
        }

        public override string GetName()
        {
            return "Physics Chain Deleted";
        }

        public override void Revert()
        {
            SimulationManager.Instance.RestoreChain(deletedChain);
        }

        public PhysicsChainDeletedCommandState(PhysicsChain createdChain)
        {
            deletedChain = createdChain;
        }
    }
}
