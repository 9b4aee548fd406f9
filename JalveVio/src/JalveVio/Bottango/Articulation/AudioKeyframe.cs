/*
 * A keyframe on an audio track that carries a clip length alongside the base keyframe data. Clone
 * and replace both carry the length across, and UpdateLength refreshes it from the track's audio
 * effector.
 */
using UnityEngine;

namespace JalveVio.Bottango.Articulation
{
    public class AudioKeyframe : BotKeyframe
    {
        public float length;

        public AudioKeyframe(){}

        public AudioKeyframe(BotAnimationTrack animationTrack, int frame, float timeDuration)
        {
            this.animationTrack = animationTrack;
            Frame = frame;
            length = timeDuration;
        }

        public override BotKeyframe CreateClone(BotAnimationTrack parentTrack)
        {
            AudioKeyframe clone = new AudioKeyframe(parentTrack, Frame, length);
            return clone;
        }

        public override void ReplaceDataFromNewKeyframe(BotKeyframe botKeyframe)
        {
            base.ReplaceDataFromNewKeyframe(botKeyframe);
            // The cast throws if the source keyframe is not an AudioKeyframe.
            length = ((AudioKeyframe)botKeyframe).length;
        }

        public void UpdateLength()
        {
            // If the track's animatable is not a BotAudioEffector, the as-cast yields null and
            // this line throws.
            length = (animationTrack.animatable as BotAudioEffector).length;
        }
    }
}
