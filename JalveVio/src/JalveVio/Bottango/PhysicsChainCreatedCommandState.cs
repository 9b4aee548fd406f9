/*
 * Undoable creation of a physics chain. Revert deletes the chain through SimulationManager, and
 * Apply restores that same chain object rather than building a new one.
 */
namespace JalveVio.Bottango
{
    public class PhysicsChainCreatedCommandState : BaseSimulationCommandState
    {
        public PhysicsChain createdChain;

        public override void Apply()
        {
            SimulationManager.Instance.RestoreChain(createdChain);
        }

        public override string GetName()
        {
            return "Physics Chain Created";
        }

        public override void Revert()
        {
            SimulationManager.Instance.DeleteChain(createdChain);
        }

        public PhysicsChainCreatedCommandState(PhysicsChain createdChain)
        {
            this.createdChain = createdChain;
        }
    }
}
