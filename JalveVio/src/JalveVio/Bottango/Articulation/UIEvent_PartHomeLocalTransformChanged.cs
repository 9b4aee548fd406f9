using JalveVio.Core.Events;
using UnityEngine;

namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// Carries a part whose home local transform changed, with the rotation and position it had
    /// before.
    /// </summary>
    public class UIEvent_PartHomeLocalTransformChanged : BaseEvent
    {
        public Part part { get; }
        public Quaternion oldRotation { get; }
        public Vector3 oldPosition { get; }

        public UIEvent_PartHomeLocalTransformChanged(Part part, Quaternion oldRotation, Vector3 oldPosition)
        {
            this.part = part;
            this.oldRotation = oldRotation;
            this.oldPosition = oldPosition;
        }
    }
}
