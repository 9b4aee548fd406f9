/*
 * Checks the curve and timing rules that keyframe, paste, clip and time operations keep. At
 * samples a track's driver target at a frame, divided by 30 to give seconds at the default clip
 * rate. Tests trace tangent widths as neighbours come and go, how a paste is offset, overwrites or
 * drops keys, deleting the last clip, and rounding and clamping at the clip ends, each checked
 * against undo where it applies.
 */
using System.Collections.Generic;
using BotTangoSerial;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using Xunit;

namespace JalveVio.Tests
{
    public class AnimationRuleTests
    {
        static float At(BotAnimationTrack track, int frame)
        {
            // Dividing by 30 turns a frame into seconds for a 30 fps clip, so frame 45 samples at
            // 1.5 s.
            return ((MovementDriverTarget)track.GetDriverTarget(frame / 30f)).targetMovement;
        }

        [Fact]
        public void KeyframeInsertionKeepsTheCurveAndUndoRestoresNeighbourTangents()
        {
            using Anim a = new Anim();
            MovementKeyframe k30 = a.Key(a.servo, 30, 0.5f);
            MovementKeyframe k0 = a.Key(a.servo, 0, 0.1f);
            // Keys 30 frames (one second) apart get facing tangent X values of -0.25 and 0.25.
            Assert.Equal((-0.25f, 0.25f), (k30.InTangent.X, k0.OutTangent.X));
            a.undo.Undo();
            Assert.Equal(new[] { 30 }, Anim.Frames(a.Track(a.servo)));
            // Once the key at 0 is undone, k30 stands alone and its in tangent X returns to -1.
            Assert.Equal(-1f, k30.InTangent.X);

            MovementKeyframe k90 = a.Key(a.servo, 90, 1f);
            // The 60-frame gap to the key at 90 gives an out tangent X of 0.5, twice the 30-frame
            // width.
            Assert.Equal(0.5f, k30.OutTangent.X, 3);
            a.undo.Undo();
            Assert.Equal(1f, k30.OutTangent.X);
            a.undo.Redo();
            BotAnimationTrack track = a.Track(a.servo);
            float at45 = At(track, 45), at75 = At(track, 75);
            // The key added at 60 takes the curve's own value there, so the samples at 45 and 75
            // must stay the same to three decimals.
            a.Key(a.servo, 60, At(track, 60));
            Assert.Equal(at45, At(track, 45), 3);
            Assert.Equal(at75, At(track, 75), 3);
            Assert.Equal(MovementKeyframe.KeyframeHandleType.AutoSmooth, ((MovementKeyframe)track.keyframes[1]).HandleType);
            a.undo.Undo();
            // Undo gives back the neighbours' tangents as they were for the 60-frame gap: 0.5 and
            // -0.5.
            Assert.Equal(0.5f, k30.OutTangent.X, 3);
            Assert.Equal(-0.5f, k90.InTangent.X, 3);
        }

        [Fact]
        public void PasteOffsetsOverwritesDropsPastTheEndAndCreatesTracks()
        {
            using Anim a = new Anim();
            MovementKeyframe k10 = a.Key(a.servo, 10, 0.2f);
            MovementKeyframe k14 = a.Key(a.servo, 14, 0.9f);
            AnimationToolsPanel tools = a.Tools();
            BotAnimationTrack track = a.Track(a.servo);
            a.Select(k10, k14);
            tools.Copy();
            a.Go(14);
            // Pasting at 14 puts the copy of k10 onto k14's frame: k14 stays the same object but
            // takes the value 0.2, and the copy of k14 lands at 18.
            tools.Paste();
            Assert.Equal(new[] { 10, 14, 18 }, Anim.Frames(track));
            Assert.Same(k14, track.keyframes[1]);
            Assert.Equal(0.2f, k14.Movement, 3);
            a.undo.Undo();
            Assert.Equal(new[] { 10, 14 }, Anim.Frames(track));
            Assert.Equal(0.9f, k14.Movement, 3);

            a.Go(298);
            // At 298 the second key would fall at 302, past the 300-frame end, so it is dropped;
            // at 296 both 296 and 300 are kept.
            tools.Paste();
            a.Go(296);
            tools.Paste();
            Assert.Equal(new[] { 10, 14, 296, 298, 300 }, Anim.Frames(track));

            Servo other = a.scene.Spawn(new Servo());
            a.Key(other, 0, 0.5f);
            // With a track selected, the paste goes to that track instead of the one the keys came
            // from.
            a.sel.AnimationTrackSelectionSet.SetSelection(a.Track(other));
            a.Go(40);
            tools.Paste();
            Assert.Equal(new[] { 0, 40, 44 }, Anim.Frames(a.Track(other)));

            BotAnimationClip second = new BotAnimationClip(30, 300, "Second");
            // The new clip becomes the selected clip, and the servo has no track in it.
            a.am.AddAnimationClip(second);
            a.Go(5);
            // The paste creates a new track for the servo in this clip, and one undo removes it.
            tools.Paste();
            BotAnimationTrack created = a.Track(a.servo);
            Assert.NotSame(track, created);
            Assert.Equal(new[] { 5, 9 }, Anim.Frames(created));
            a.undo.Undo();
            Assert.Null(a.Track(a.servo));
        }

        [Fact]
        public void DeletingTheLastClipLeavesAFreshDefaultClipAndUndoBringsTheOldBack()
        {
            using Anim a = new Anim();
            BotAnimationClip only = a.clip;
            only.name = "Only";
            int removedAt = a.events.Count;
            // Deleting the only clip returns a fresh default clip (30 fps, 300 frames), which is
            // also selected.
            BotAnimationClip fresh = a.am.DeleteAnimationClip(only);
            a.undo.RegisterCommandState(new AnimatonClipDeletedCommandState(only, fresh));
            Assert.Equal(("Default Animation", 30, 300), (fresh.name, fresh.FPS, fresh.durationInFrames));
            Assert.Equal(new[] { fresh }, a.am.animationClips);
            Assert.Same(fresh, a.clip);
            List<JalveVio.Core.Events.BaseEvent> after = a.events.GetRange(removedAt, a.events.Count - removedAt);
            // After the delete, the removal event comes before the addition event.
            Assert.True(after.FindIndex(e => e is UIEvent_BotAnimationClipRemoved) < after.FindIndex(e => e is UIEvent_BotAnimationClipAdded));

            a.undo.Undo();
            Assert.Equal(new[] { only }, a.am.animationClips);
            Assert.Same(only, a.clip);
            a.undo.Redo();
            Assert.Equal(new[] { fresh }, a.am.animationClips);

            BotAnimationClip two = new BotAnimationClip(30, 100, "Two");
            a.am.AddAnimationClip(two);
            // With other clips left, delete returns null, and the selection goes back to the fresh
            // clip.
            Assert.Null(a.am.DeleteAnimationClip(two));
            Assert.Same(fresh, a.clip);
        }

        [Fact]
        public void FramesAndTimesRoundAndClampAtTheClipEnds()
        {
            using Anim a = new Anim();
            // A negative playtime clamps to frame 0.
            Assert.Equal(0, AnimationTimeUtils.PlaytimeToFrame(-0.5f));
            // 9.99 s at 30 fps is 299.7 frames, which gives frame 300, the clip end.
            Assert.Equal(300, AnimationTimeUtils.PlaytimeToFrame(9.99f));
            Assert.Equal(1000, AnimationTimeUtils.FrameToMS(30));
            Anim.Send(new UIEvent_AttemptSetPlaytime(9.99f, true));
            Assert.Equal(300, a.am.SelectedFrame);

            a.Key(a.servo, 0, 0.2f);
            MovementKeyframe end = a.Key(a.servo, 300, 0.8f);
            BotAnimationTrack track = a.Track(a.servo);
            // A playtime just short of 10 s still returns the key at frame 300.
            Assert.Same(end, track.GetKeyframeFromPlaytime(300 / 30f - 1e-6f));
            Assert.Equal(0.8f, At(track, 300), 3);
            // Sampling past the last key holds its value, 0.8.
            Assert.Equal(0.8f, At(track, 310), 3);
            Assert.Empty(a.clip.ChangeDuration(300));
            // Cutting the duration by one frame trims the key at 300.
            Assert.Same(end, Assert.Single(a.clip.ChangeDuration(299)));
            a.clip.ChangeDuration(500000);
            // A duration of 500000 is capped at 432000 frames.
            Assert.Equal(432000, a.clip.durationInFrames);
        }
    }
}
