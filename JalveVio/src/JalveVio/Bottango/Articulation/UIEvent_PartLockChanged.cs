using JalveVio.Core.Events;

namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// Carries the part whose lock changed.
    /// </summary>
    public class UIEvent_PartLockChanged : BaseEvent
    {
        public Part part { get; }

        public UIEvent_PartLockChanged(Part part)
        {
            this.part = part;
        }
    }
}
