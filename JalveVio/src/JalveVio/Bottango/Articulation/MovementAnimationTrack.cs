/*
 * Drives one movement value from keyframes by treating each pair of neighbouring keyframes as a
 * bezier whose x axis is time in seconds and whose y axis is movement. Playback asks the base
 * class to resolve a time, then evaluates the matching curve or falls back to a held or home
 * value. Editing at the selected frame either overwrites the keyframe there or builds one and adds
 * it through AddKeyframes; inserting between two keyframes splits their existing curve. A parent
 * dimensional track, when set, supplies the home target.
 */
using System.Collections.Generic;
using BotTangoSerial;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

namespace JalveVio.Bottango.Articulation
{
    public class MovementAnimationTrack : BotAnimationTrack
    {
        /// <summary>
        /// Passed to keyframes built by GetInsertedKeyframe and carried over to clones.
        /// </summary>
        public bool unbound = false;

        // Dimensions reference to parent if in a group
        public DimensionalAnimationTrack parentDimensionalTrack = null;


        public MovementAnimationTrack() { }

        public MovementAnimationTrack(IAnimatable animatable, BotAnimationClip parentClip, bool unbound)
            : base(animatable, parentClip)
        {
            this.unbound = unbound;
        }



        /// <summary>
        /// Converts the resolved timeframe position into a target. A held keyframe gives its
        /// Movement, a position between two keyframes gives a value read from their curve, and
        /// anything else gives the home target.
        /// </summary>
        public override IAnimatableDriverTarget GetDriverTarget(float playTime)
        {
            IAnimatableDriver animatableDriver = GetAnimatableDriver();
            TimeframePosition timeframePosition = GetTimeframePosition(playTime, parentClip.FPS);

            switch (timeframePosition.useType)
            {
                case TimeframePosition.UseType.UseKey1:
                    return new MovementDriverTarget(animatableDriver, (timeframePosition.botKeyframe1 as MovementKeyframe).Movement);
                case TimeframePosition.UseType.UseNormalizedPositon:

                    BezierCurve curve = GetBezierCurveForKeyframes(timeframePosition.botKeyframe1, timeframePosition.botKeyframe2);
                    // The curve is evaluated at the time in seconds, not at normalizedPosition,
                    // after clamping it between the two keyframe times; at 30 fps with keys at
                    // frames 30 and 60, playTime 2.5 is read at x 2.0. The output is then clamped
                    // to 0..1.
                    playTime = Mathf.Clamp(playTime,
                        timeframePosition.botKeyframe1.Frame / (float)parentClip.FPS,
                        timeframePosition.botKeyframe2.Frame / (float)parentClip.FPS);
                    float implicitY = curve.Evaluate(playTime);
                    implicitY = Mathf.Clamp(implicitY, 0f, 1f);
                    return new MovementDriverTarget(animatableDriver, implicitY);
                case TimeframePosition.UseType.UseHome:
                default:
                    return GetHomeTarget();
            }
        }


        public override List<KeyframeInsertResult> SetKeyframeOrGetAnInsert(IAnimatableDriverTarget driverTarget, int frame)
        {
            // The lookup uses AnimationManager's selected frame. A keyframe already there is
            // edited in place, nothing is inserted, and an empty list is returned.
            BotKeyframe oldKeyframe = GetKeyframeFromFrame(AnimationManager.Instance.SelectedFrame);

            if (oldKeyframe != null)
            {
                ((MovementKeyframe)oldKeyframe).Movement = ((MovementDriverTarget)driverTarget).targetMovement;
                EventsManager.Instance.SendEvent(new UIEvent_AnimationKeyframesChanged(oldKeyframe, false));
                return new List<KeyframeInsertResult>();
            }
            else
            {
                // The neighbour records are created before insertion, while these are still the
                // keyframes around the selected frame.
                KeyframeInsertionNeighbor prevNeighbor = null;
                BotKeyframe prevKeyframe = GetKeyframeBeforeFrame(AnimationManager.Instance.SelectedFrame);
                if (prevKeyframe != null && prevKeyframe is MovementKeyframe)
                {
                    prevNeighbor = new KeyframeInsertionNeighbor(prevKeyframe as MovementKeyframe);
                }

                KeyframeInsertionNeighbor nextNeighbor = null;
                BotKeyframe nextkeyframe = GetKeyframeAfterFrame(AnimationManager.Instance.SelectedFrame);
                if (nextkeyframe != null && nextkeyframe is MovementKeyframe)
                {
                    nextNeighbor = new KeyframeInsertionNeighbor(nextkeyframe as MovementKeyframe);
                }

                MovementKeyframe insertKeyframe = GetInsertedKeyframe(driverTarget, frame) as MovementKeyframe;
                AddKeyframes(new List<BotKeyframe>() { insertKeyframe });

                // Capture runs after AddKeyframes, which may already have rebalanced or recached
                // these neighbours' handles.
                if (prevNeighbor != null)
                    prevNeighbor.Capture();
                if (nextNeighbor != null)
                    nextNeighbor.Capture();

                return new List<KeyframeInsertResult>()
                    {
                            new KeyframeInsertResult(insertKeyframe, prevNeighbor, nextNeighbor)
                    };
            }
        }

        /// <summary>
        /// Builds the keyframe for frame without adding it to the track. Between two keyframes it
        /// takes their shared handle type, or AutoSmooth when the types differ. At either end, or
        /// on an empty track, it starts AutoSmooth with unit flat tangents and desired X
        /// percentages of 0.25.
        /// </summary>
        protected override BotKeyframe GetInsertedKeyframe(IAnimatableDriverTarget driverTarget, int frame)
        {
            BotKeyframe prevKeyframe = GetKeyframeBeforeFrame(frame);
            BotKeyframe nextkeyframe = GetKeyframeAfterFrame(frame);

            MovementKeyframe insertKeyframe
                = new MovementKeyframe(this, frame,
                (driverTarget as MovementDriverTarget).targetMovement, unbound);

            if (prevKeyframe != null && nextkeyframe != null)
            {
                MovementKeyframe prevBotKeyframe = prevKeyframe as MovementKeyframe;
                MovementKeyframe nextBotKeyframe = nextkeyframe as MovementKeyframe;
                if (prevBotKeyframe.HandleType
                    == nextBotKeyframe.HandleType)
                {
                    insertKeyframe.HandleType = prevBotKeyframe.HandleType;
                }
                else
                {
                    insertKeyframe.HandleType = MovementKeyframe.KeyframeHandleType.AutoSmooth;
                }

                if (insertKeyframe.HandleType == MovementKeyframe.KeyframeHandleType.AutoSmooth
                    || insertKeyframe.HandleType == MovementKeyframe.KeyframeHandleType.FreeSmooth
                    || insertKeyframe.HandleType == MovementKeyframe.KeyframeHandleType.Broken)
                {
                    // For AutoSmooth, FreeSmooth and Broken handles, the existing curve between
                    // the neighbours is split at the insertion time. The split curves' control
                    // points become the new keyframe's tangents and the neighbours' facing
                    // tangents, and the neighbours' change is announced.
                    BezierCurve currentCurve = GetBezierCurveForKeyframes(prevKeyframe, nextkeyframe);
                    BezierCurve newCurve1;
                    BezierCurve newCurve2;
                    currentCurve.Bisect(frame / (float)parentClip.FPS,
                        out newCurve1,
                        out newCurve2);

                    insertKeyframe.InTangent = newCurve1.EndControl;
                    insertKeyframe.OutTangent = newCurve2.StartControl;
                    prevBotKeyframe.OutTangent = newCurve1.StartControl;
                    nextBotKeyframe.InTangent = newCurve2.EndControl;

                    EventsManager.Instance.SendEvent(new UIEvent_AnimationKeyframesChanged(this, new List<BotKeyframe>() { prevKeyframe, nextkeyframe }, false));

                }
                else
                {
                    // For the other handle types the tangents start at zero and
                    // UpdateTangents(true) sets them.
                    insertKeyframe.InTangent = new Point(0, 0);
                    insertKeyframe.OutTangent = new Point(0, 0);
                    insertKeyframe.UpdateTangents(true);
                }
            }
            else
            {
                insertKeyframe.HandleType = MovementKeyframe.KeyframeHandleType.AutoSmooth;
                insertKeyframe.InTangent = new Point(-1, 0);
                insertKeyframe.OutTangent = new Point(1, 0);
                insertKeyframe.desiredInXPercentForAutoBezier = .25f;
                insertKeyframe.desiredOutXPercentForAutoBezier = .25f;
            }

            return insertKeyframe;
        }


        //gets all curves between 2 given keyframes
        protected override List<IMovementCurve> GetMovementCurvesForKeyframes(
            BotKeyframe keyframe1, BotKeyframe keyframe2)
        {
            // Wraps the pair's bezier in a movement curve and lets the driver expand it into the
            // full list of curves it returns.
            IMovementCurve newMovementCurve = new CurvedDriverMovementCurve(
                GetAnimatableDriver(),
                GetBezierCurveForKeyframes(keyframe1, keyframe2), null);
            return animatable.GetAnimatableDriver().GetAllMovementCurvesForReferenceMovementCurve(newMovementCurve, true);

        }

        /// <summary>
        /// The endpoints are (time in seconds, Movement), and the inner controls are keyframe1's
        /// OutTangent and keyframe2's InTangent; frame 15 at 30 fps gives x 0.5. Each keyframe's
        /// own track supplies its FPS, and both keyframes must be MovementKeyframes.
        /// </summary>
        public BezierCurve GetBezierCurveForKeyframes(BotKeyframe keyframe1, BotKeyframe keyframe2)
        {
            float time1 = keyframe1.Frame / (float)keyframe1.animationTrack.parentClip.FPS;
            float time2 = keyframe2.Frame / (float)keyframe2.animationTrack.parentClip.FPS;
            Point p0 = new Point(time1, (keyframe1 as MovementKeyframe).Movement);
            Point p3 = new Point(time2, (keyframe2 as MovementKeyframe).Movement);
            return new BezierCurve(p0, (keyframe1 as MovementKeyframe).OutTangent, p3, (keyframe2 as MovementKeyframe).InTangent);
        }

        /// <summary>
        /// Returns the part of the motion between time1 and time2. With no keyframe on either side,
        /// the result is a flat line at the home value, the following keyframe's value or the
        /// preceding keyframe's value. Otherwise the keyframe curve is cut at time1 with the right
        /// part kept, and that part is cut at time2 with the left part kept.
        /// </summary>
        public BezierCurve GetBezierCurveForPlaytime(float time1, float time2)
        {
            MovementKeyframe before = GetKeyframeOrEarlier(time1) as MovementKeyframe;
            MovementKeyframe after = GetKeyframeOrLater(time2) as MovementKeyframe;

            if (before == null && after == null)
            {
                MovementDriverTarget home = GetHomeTarget();
                Point p0 = new Point(time1, home.targetMovement);
                Point p0m = new Point(0f, 0f);
                Point p3 = new Point(time2, home.targetMovement);
                Point p3m = new Point(0f, 0f);
                return new BezierCurve(p0, p0m, p3, p3m);
            }
            else if (before == null)
            {
                Point p0 = new Point(time1, after.Movement);
                Point p0m = new Point(0f, 0f);
                Point p3 = new Point(time2, after.Movement);
                Point p3m = new Point(0f, 0f);
                return new BezierCurve(p0, p0m, p3, p3m);
            }
            else if (after == null)
            {
                Point p0 = new Point(time1, before.Movement);
                Point p0m = new Point(0f, 0f);
                Point p3 = new Point(time2, before.Movement);
                Point p3m = new Point(0f, 0f);
                return new BezierCurve(p0, p0m, p3, p3m);
            }

            BezierCurve firstCurve = GetBezierCurveForKeyframes(before, after);

            firstCurve.Bisect(time1, out _, out BezierCurve secondCurve);
            secondCurve.Bisect(time2, out BezierCurve finalCurve, out _);
            return finalCurve;
        }



        /// <summary>
        /// Each keyframe is cloned onto the new track and added through AddKeyframes, so the copy
        /// is sorted and goes through the same auto-bezier rebalancing and recaching as a normal
        /// add.
        /// </summary>
        public override BotAnimationTrack CreateClone(BotAnimationClip parentClip)
        {
            MovementAnimationTrack newTrack = new MovementAnimationTrack(animatable, parentClip, unbound);

            List<BotKeyframe> copyKeyframes = new List<BotKeyframe>();
            foreach (BotKeyframe botKeyframe in keyframes)
            {
                copyKeyframes.Add(botKeyframe.CreateClone(newTrack));
            }

            newTrack.AddKeyframes(copyKeyframes);
            newTrack.unbound = unbound;
            return newTrack;
        }

        /// <summary>
        /// A track inside a dimensional group takes its home from the group; otherwise it takes the
        /// home target from the animatable's driver.
        /// </summary>
        private MovementDriverTarget GetHomeTarget()
        {
            if (parentDimensionalTrack != null)
                return parentDimensionalTrack.GetHomeTargetForSubtrack(this);
            return animatable.GetAnimatableDriver().GetHomeTarget() as MovementDriverTarget;
        }

        /// <summary>
        /// A track is graphable unless its parent clip lists it among the invalid tracks.
        /// </summary>
        public override bool IsGraphable()
        {
            if (parentClip.GetInvalidAnimationTracks().Contains(this))
                return false;

            return true;
        }
    }
}
