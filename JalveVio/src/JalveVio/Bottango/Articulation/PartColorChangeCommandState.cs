/*
 * Records a part's color change as an undoable command. Apply writes the new color and Revert
 * writes the old one. Each then sends a UIEvent_PartChangedColor for the same part so listeners
 * refresh. IsEquivilent reports the change as empty when both colors match.
 */
namespace JalveVio.Bottango.Articulation
{
    using UnityEngine;
    using JalveVio.Bottango;
    using JalveVio.Core.Utility;
    using JalveVio.Core.Events;
    using JalveVio.Bottango.UI;

    public class PartColorChangeCommandState : PartCommandState
    {
        public Color oldColor;
        public Color newColor;


        public override void Apply()
        {
            target.Color = newColor;
            EventsManager.Instance.SendEvent(new UIEvent_PartChangedColor(target));
        }

        public override bool IsEquivilent()
        {
            return oldColor == newColor;
        }

        public override void Revert()
        {
            target.Color = oldColor;
            EventsManager.Instance.SendEvent(new UIEvent_PartChangedColor(target));
        }


        public PartColorChangeCommandState(Part target, Color oldColor, Color newColor)
        {
            this.target = target;
            this.oldColor = oldColor;
            this.newColor = newColor;


        }

        /// <summary>
        /// Captures only the current color as the old value. newColor keeps its default until the
        /// caller assigns it, so it has to be set before Apply or IsEquivilent mean anything.
        /// </summary>
        public PartColorChangeCommandState(Part target)
        {
            this.target = target;
            this.oldColor = target.Color;
        }

        public override string GetName()
        {
            return "Color";
        }
    }
}
