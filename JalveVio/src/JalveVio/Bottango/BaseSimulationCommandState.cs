/*
 * Base for physics chain commands. It fixes the domain to Configure and marks every command as
 * changing the save state. Apply and Revert do nothing and IsEquivilent returns false unless a
 * subclass overrides them; the domain and save-state methods are not virtual.
 */
namespace JalveVio.Bottango
{
    public class BaseSimulationCommandState : ICommandState
    {
        public CommandStateDomain GetDomain()
        {
            return CommandStateDomain.Configure;
        }

        public virtual string GetName()
        {
            return "Physics Chain";
        }

        public virtual bool IsEquivilent()
        {
            return false;
        }

        public virtual void Apply()
        {
        }

        public bool EffectsSaveState()
        {
            return true;
        }

        public virtual void Revert()
        {
        }
    }
}
