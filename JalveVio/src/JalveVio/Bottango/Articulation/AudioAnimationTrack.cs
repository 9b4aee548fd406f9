/*
 * Turns the keyframes of an audio track into playback targets. For a play time it finds the
 * keyframe whose audio should be sounding and the offset into that audio, or returns a target with
 * a null keyframe to mean silence. Each keyframe's curve lasts for the effector's length, cut
 * short where the next keyframe starts, and the animatable driver expands it into the curves it
 * returns. Muting stops the driver at once and then makes GetDriverTarget return null. Cloning
 * copies every keyframe onto a new track bound to another clip.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JalveVio.Bottango.Articulation
{
    public class AudioAnimationTrack : BotAnimationTrack
    {
        /// <summary>
        /// Not serialized, so a track loaded from JSON always starts unmuted.
        /// </summary>
        [JsonIgnore] public bool muted = false;

        public AudioAnimationTrack() { }

        public AudioAnimationTrack(IAnimatable animatable, BotAnimationClip parentClip) : base(animatable, parentClip)
        {
        }

        public override IAnimatableDriverTarget GetDriverTarget(float playTime)
        {
            // Null rather than a silent target: BotAnimationClip.GetTargetsForPlaytime drops null
            // targets, so a muted track adds nothing to the frame's targets.
            if(muted) { return null; }

            BotAudioAnimatableDriver audioAnimatableDriver = GetAnimatableDriver() as BotAudioAnimatableDriver;
            BotAudioEffector animaableBotAudioEffector = animatable as BotAudioEffector;

            // The keyframe's start in seconds is Frame / FPS, computed below with float division.
            TimeframePosition timeframePosition = GetTimeframePosition(playTime, parentClip.FPS);

            switch (timeframePosition.useType)
            {
                case TimeframePosition.UseType.UseHome:
                    return new AudioDriverTarget(audioAnimatableDriver, null, 0.0f);
                case TimeframePosition.UseType.UseKey1:
                    // UseKey1 can be reported before the keyframe's own time, so audio starts only
                    // once playTime reaches Frame / FPS. Example: keyframe at frame 60 with FPS 30
                    // starts at 2.0 s; at playTime 2.5 s the offset is 0.5 s.
                    if (playTime >= (float)timeframePosition.botKeyframe1.Frame / (float)parentClip.FPS)
                    {
                        float keyframeAudioTime = playTime - (float)timeframePosition.botKeyframe1.Frame / (float)parentClip.FPS;

                        // Past the end of the audio (offset greater than the effector length) the
                        // target falls through to silence.
                        if (keyframeAudioTime <= animaableBotAudioEffector.length)
                        {
                            return new AudioDriverTarget(audioAnimatableDriver, timeframePosition.botKeyframe1 as AudioKeyframe, keyframeAudioTime);
                        }
                    }

                    return new AudioDriverTarget(audioAnimatableDriver, null, 0.0f);
                    
                case TimeframePosition.UseType.UseNormalizedPositon:
                    // Unlike UseKey1, this branch does not check that playTime has reached the
                    // keyframe, only that the offset is within the audio length.
                    float normalizedAudioTime = playTime - (float)timeframePosition.botKeyframe1.Frame / (float)parentClip.FPS;

                    if (normalizedAudioTime <= animaableBotAudioEffector.length)
                    {
                        return new AudioDriverTarget(audioAnimatableDriver, timeframePosition.botKeyframe1 as AudioKeyframe, normalizedAudioTime);
                    }
                    else
                    {
                        return new AudioDriverTarget(audioAnimatableDriver, null, 0.0f);
                    }
                default:
                    break;
            }

            return new AudioDriverTarget(audioAnimatableDriver, null, 0.0f);
        }

        /// <summary>
        /// Returns an empty list when a keyframe already occupies the frame, otherwise exactly one
        /// insert result.
        /// </summary>
        public override List<KeyframeInsertResult> SetKeyframeOrGetAnInsert(IAnimatableDriverTarget driverTarget, int frame)
        {
            if (GetKeyframeFromFrame(frame) != null)
            {
                return new List<KeyframeInsertResult>();//there's already a keyframe here. No error, just return an empty list
            }

            AudioKeyframe keyframe = GetInsertedKeyframe(driverTarget, frame) as AudioKeyframe;
            return new List<KeyframeInsertResult> { new KeyframeInsertResult(keyframe, null, null) };
        }

        protected override BotKeyframe GetInsertedKeyframe(IAnimatableDriverTarget driverTarget, int frame)
        {
            BotAudioEffector effector = animatable as BotAudioEffector;
            // The new keyframe records the effector's length at the time of insertion.
            return new AudioKeyframe(this, frame,effector.length);
        }

        public override void HandlePlayStopped()
        {
            base.HandlePlayStopped();

            BotAudioAnimatableDriver audioAnimatableDriver = GetAnimatableDriver() as BotAudioAnimatableDriver;

            // Runs after the base handling so the audio driver stops whatever it is playing.
            audioAnimatableDriver.HandleStop();
        }

        public override List<IMovementCurve> GetAllCurves()
        {
            List<IMovementCurve> movementCurves = new List<IMovementCurve>();

            foreach(var keyframe in keyframes)
            {
                BotKeyframe keyframeAfter = GetKeyframeAfterKeyframe(keyframe);

                // Start and duration in milliseconds. Example: keyframe at frame 90, FPS 30 gives
                // 3000 ms; a 5 s effector gives 5000 ms.
                Int64 startMS = System.Convert.ToInt64(  ((float)keyframe.Frame / (float)parentClip.FPS) * 1000.0f  );
                Int64 playTimeMS = System.Convert.ToInt64( ((animatable as BotAudioEffector).length * 1000.0f) );

                if(keyframeAfter != null)
                {
                    Int64 afterStastMS = System.Convert.ToInt64(((float)keyframeAfter.Frame / (float)parentClip.FPS) * 1000.0f);

                    // If the next keyframe starts before this audio would end, the duration is cut
                    // at that start. Example: next keyframe at frame 120 gives 4000 ms, which is
                    // under 8000, so playTimeMS becomes 1000.
                    if(afterStastMS < startMS + playTimeMS)
                    {
                        playTimeMS = afterStastMS - startMS;
                    }
                }

                IMovementCurve movementCurve = new AudioMovementCurve(this, startMS, playTimeMS, null);
                movementCurves.AddRange(GetAnimatableDriver().GetAllMovementCurvesForReferenceMovementCurve(movementCurve, true));
            }

            return movementCurves;
        }

        public override BotAnimationTrack CreateClone(BotAnimationClip parentClip)
        {
            AudioAnimationTrack clone = new AudioAnimationTrack(animatable, parentClip);

            List<BotKeyframe> clonedKeyframes = new List<BotKeyframe>();

            foreach (BotKeyframe keyframe in keyframes)
            {
                clonedKeyframes.Add(keyframe.CreateClone(clone));
            }
            // Each cloned keyframe is bound to the clone track, and all are added in one call.
            clone.AddKeyframes(clonedKeyframes);

            return clone;
        }

        /// <summary>
        /// Muting stops the driver immediately; afterwards GetDriverTarget returns null for this
        /// track. Unmuting only clears the flag.
        /// </summary>
        public void SetMute(bool muted)
        {
            if (muted)
            {
                BotAudioAnimatableDriver audioAnimatableDriver = GetAnimatableDriver() as BotAudioAnimatableDriver;
                audioAnimatableDriver.HandleStop();
            }

            this.muted = muted;
        }

        public override bool IsGraphable()
        {
            return false;
        }
    }
}
