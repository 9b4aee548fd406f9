/*
 * Base for a keyframe on a track: it holds its owning track and a frame index that never goes
 * below zero, and it leaves cloning and data merging to subclasses.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace JalveVio.Bottango.Articulation
{
    public abstract class BotKeyframe : ISelectable
    {

        protected bool initialized = false;

        public BotAnimationTrack animationTrack;

        private int _frame;
        public int Frame
        {
            get
            {
                return _frame;
            }
            // Negative frames clamp to zero, so setting -5 stores 0.
            set
            {
                if (value < 0)
                {
                    _frame = 0;
                }
                else
                {
                    _frame = value;
                }

            }
        }


        public void Initialize()
        {
            initialized = true;
        }

        public virtual void ReplaceDataFromNewKeyframe(BotKeyframe botKeyframe)
        {
            //do nothing
        }

        public abstract BotKeyframe CreateClone(BotAnimationTrack parentTrack);
    }
}
