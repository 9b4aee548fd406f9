/*
 * Shows the joint home mismatch modal on ShowMotorConflictResolutionModal and hides it on
 * HideMotorConflictResolutionModal, which that modal's Cancel and Apply send.
 */
using UnityEngine;
using JalveVio.Core.Events;
using JalveVio.Core.UI;

namespace JalveVio.Bottango.UI
{
    public class MenuSpawner_JointHomeMismatchModal : BaseMenuSpawner
    {
        public override void HandleEvent(BaseEvent baseEvent)
        {
            base.HandleEvent(baseEvent);

            if (baseEvent is ShowMotorConflictResolutionModal)
            {
                Show(true);
            }
            else if (baseEvent is HideMotorConflictResolutionModal)
            {
                Hide(true);
            }

        }
    }

}
