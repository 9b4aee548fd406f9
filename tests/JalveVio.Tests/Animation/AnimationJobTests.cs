/*
 * Covers project-level animation edits: clips, tracks, retargeting, keying from a slider or a
 * button, deleting, copy and paste, markers, and keyframe navigation. Most tests make a model
 * change directly and then register the matching command state with the undo stack, so Undo and
 * Redo run through those states. Others go through UI components built inactive by Anim, or
 * through a non-public HandleDelete reached by reflection. Each test then steps the undo stack
 * back and forth, checking state and selection after every step.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.UI;
using UnityEngine;
using Xunit;

namespace JalveVio.Tests
{
    public class AnimationJobTests
    {
        [Fact]
        public void ClipsAreCreatedDuplicatedReorderedAndDeletedWithUndo()
        {
            using Anim a = new Anim();
            BotAnimationClip first = a.clip;
            a.Key(a.servo, 10, 0.4f);
            first.AddMarker(20);
            // Duplicate copies the tracks, keys and markers; adding the copy also makes it the
            // selected clip.
            BotAnimationClip copy = first.Duplicate();
            a.am.AddAnimationClip(copy);
            a.undo.RegisterCommandState(new AnimatonClipCreatedCommandState(copy));
            Assert.Same(copy, a.clip);
            Assert.Equal("Default Animation copy", copy.name);
            // The copy holds new track objects, yet the keyframe value and the marker frame carry
            // over.
            Assert.NotSame(first.animationTracks[0], copy.animationTracks[0]);
            Assert.Equal(0.4f, ((MovementKeyframe)copy.animationTracks[0].keyframes[0]).Movement, 3);
            Assert.Equal(20, copy.markers[0].frame);
            Assert.Contains(a.events, e => e is UIEvent_BotAnimationClipAdded);

            a.am.SetAnimationClipIndex(copy, 0);
            // The two indexes after the clip are its new and old positions.
            a.undo.RegisterCommandState(new AnimatonClipIndexChangedCommandState(copy, 0, 1));
            Assert.Equal(new[] { copy, first }, a.am.animationClips);
            a.undo.Undo();
            Assert.Equal(new[] { first, copy }, a.am.animationClips);
            // The second undo reverses the creation, and the selection falls back to the first
            // clip.
            a.undo.Undo();
            Assert.Equal(new[] { first }, a.am.animationClips);
            Assert.Same(first, a.clip);
            // A single Redo re-adds the copy at the end; the reorder stays undone.
            a.undo.Redo();
            Assert.Equal(new[] { first, copy }, a.am.animationClips);

            a.am.DeleteAnimationClip(first);
            // The null argument means no replacement clip was made; the last-clip test passes the
            // fresh clip here.
            a.undo.RegisterCommandState(new AnimatonClipDeletedCommandState(first, null));
            Assert.Equal(new[] { copy }, a.am.animationClips);
            Assert.Contains(a.events, e => e is UIEvent_BotAnimationClipRemoved);
            a.undo.Undo();
            Assert.Contains(first, a.am.animationClips);
            a.undo.Redo();
            Assert.DoesNotContain(first, a.am.animationClips);
        }

        [Fact]
        public void ClipNameDurationAndLoopEditsUndo()
        {
            using Anim a = new Anim();
            BotAnimationClip clip = a.clip;
            a.Key(a.servo, 200, 0.5f);
            clip.name = "Wave";
            a.undo.RegisterCommandState(new AnimationClipNameChangedCommandState("Default Animation", "Wave", clip));
            // The key at frame 200 lies past the new 150-frame end, so it is the one key returned
            // as trimmed.
            List<BotKeyframe> trimmed = clip.ChangeDuration(150);
            // Old duration 300 and new 150 are passed; the true argument is passed as shown.
            a.undo.RegisterCommandState(new AnimationClipDurationChangedCommandState(300, 150, true));
            clip.loop = true;
            a.undo.RegisterCommandState(new AnimatonClipLoopingChangedCommandState(clip, true));
            Assert.Single(trimmed);
            Assert.Empty(a.Track(a.servo).keyframes);
            // 150 frames at the clip's 30 fps is 5 seconds.
            Assert.Equal(5f, clip.DurationInSeconds);

            // Undo runs in reverse order of registration: loop first, then duration, then name.
            a.undo.Undo();
            Assert.False(clip.loop);
            a.undo.Undo();
            Assert.Equal(300, clip.durationInFrames);
            // Undoing the duration also moves the player's work area end back to 300.
            Assert.Equal(300, a.am.animationPlayer.workAreaEnd);
            a.undo.Undo();
            Assert.Equal("Default Animation", clip.name);
            a.undo.Redo();
            a.undo.Redo();
            a.undo.Redo();
            Assert.Equal(("Wave", 150, true), (clip.name, clip.durationInFrames, clip.loop));
            // Redoing the duration sets the work area end to 150 as well.
            Assert.Equal(150, a.am.animationPlayer.workAreaEnd);
        }

        [Fact]
        public void TrackForAPartIsAddedSelectedSoloedAndUndone()
        {
            using Anim a = new Anim();
            BotAnimationTrack track = a.servo.CreateNewTrack(a.clip);
            // Adding a track also selects it and raises UIEvent_AnimationTrackCreated for it.
            a.am.AddTrack(track);
            a.undo.RegisterCommandState(new AnimationTrackAddedCommandState(track));
            Assert.Same(track, a.Track(a.servo));
            Assert.Contains(track, a.sel.AnimationTrackSelectionSet.currentSelection);
            Assert.Contains(a.events, e => e is UIEvent_AnimationTrackCreated c && c.animationTrack == track);
            // A second track for the same servo is not added, and it registers nothing either,
            // since one undo later leaves no tracks.
            a.am.AddTrack(a.servo.CreateNewTrack(a.clip));
            Assert.Single(a.clip.animationTracks);

            a.undo.Undo();
            Assert.Empty(a.clip.animationTracks);
            // Undo removes the track from the selection as well as from the clip.
            Assert.DoesNotContain(track, a.sel.AnimationTrackSelectionSet.currentSelection);
            a.undo.Redo();
            Assert.Same(track, a.Track(a.servo));
        }

        [Fact]
        public void TracksAreDeletedWithDeleteAndReorderedWithUndo()
        {
            using Anim a = new Anim();
            Servo other = a.scene.Spawn(new Servo());
            a.Key(a.servo, 0, 0.2f);
            a.Key(other, 0, 0.6f);
            BotAnimationTrack t1 = a.Track(a.servo), t2 = a.Track(other);

            // The dictionary maps each moved track to its new index; the command state takes the
            // new map, then the old one.
            a.clip.ChangeTrackIndexes(new Dictionary<BotAnimationTrack, int> { { t2, 0 } });
            a.undo.RegisterCommandState(new AnimationTracksIndexesChangedCommandState(new Dictionary<BotAnimationTrack, int> { { t2, 0 } }, new Dictionary<BotAnimationTrack, int> { { t2, 1 } }));
            Assert.Equal(new[] { t2, t1 }, a.clip.animationTracks);
            a.undo.Undo();
            Assert.Equal(new[] { t1, t2 }, a.clip.animationTracks);

            // HandleDelete also acts on selected keyframes and markers in other tests, so the
            // keyframe selection is cleared and only the track selection is left.
            a.sel.KeyframeSelectionSet.ClearSelection();
            a.sel.AnimationTrackSelectionSet.SetSelection(t1);
            // HandleDelete is not public, so it is reached through Anim.Call.
            Anim.Call(a.Tools(), "HandleDelete");
            Assert.Equal(new[] { t2 }, a.clip.animationTracks);
            Assert.Contains(a.events, e => e is UIEvent_AnimationTracksRemoved);
            a.undo.Undo();
            Assert.Equal(new[] { t1, t2 }, a.clip.animationTracks);
            a.undo.Redo();
            Assert.Equal(new[] { t2 }, a.clip.animationTracks);
        }

        [Fact]
        public void RetargetMovesTheTrackToThePickedPart()
        {
            using Anim a = new Anim();
            Servo other = a.scene.Spawn(new Servo());
            a.Key(a.servo, 0, 0.3f);
            BotAnimationTrack track = a.Track(a.servo);
            a.sel.AnimationTrackSelectionSet.SetSelection(track);
            // Retargeting waits for a part to be picked and shows a hint meanwhile.
            a.Tools().RetargetSelectedTrack();
            Assert.Contains(a.events, e => e is UIEvent_ShowHint);

            // Selecting a part completes the retarget and ends the hint.
            a.sel.PartSelectionSet.SetSelection(other);
            Assert.Same(other, track.animatable);
            Assert.Contains(a.events, e => e is UIEvent_EndHint);
            a.undo.Undo();
            Assert.Same(a.servo, track.animatable);
            a.undo.Redo();
            Assert.Same(other, track.animatable);
        }

        [Fact]
        public void SlidingAServoInAnimateModeKeysItAndMovesIt()
        {
            using Anim a = new Anim();
            // The true argument includes inactive children in the search; the assert then shows
            // the slider is active.
            MotorSliderViewCanvas slider = a.servo.partView.GetComponentInChildren<MotorSliderViewCanvas>(true);
            Assert.True(slider.gameObject.activeInHierarchy);
            // Sliding at frame 0 both creates the track with its key and moves the servo.
            slider.HandleSlide(0.7f);
            BotAnimationTrack track = a.Track(a.servo);
            Assert.Equal(0.7f, ((MovementKeyframe)track.GetKeyframeFromFrame(0)).Movement, 3);
            Assert.Equal(0.7f, TestScene.Movement(a.servo), 3);
            a.Go(30);
            slider.HandleSlide(0.1f);
            Assert.Equal(new[] { 0, 30 }, Anim.Frames(track));

            a.undo.Undo();
            Assert.Equal(new[] { 0 }, Anim.Frames(track));
            // The first slide made the track and its key together as one step, so this undo leaves
            // no track.
            a.undo.Undo();
            Assert.Null(a.Track(a.servo));
            a.undo.Redo();
            a.undo.Redo();
            Assert.Equal(new[] { 0, 30 }, Anim.Frames(a.Track(a.servo)));
        }

        [Fact]
        public void AddKeyframeButtonKeysTheCurrentPose()
        {
            using Anim a = new Anim();
            a.Key(a.servo, 0, 0.2f);
            BotAnimationTrack track = a.Track(a.servo);
            // A cell with no fields set; only animationTrack is filled in below.
            AnimationTrackCell cell = Anim.Make<AnimationTrackCell>();
            Fields.Set(cell, "animationTrack", track);
            a.Go(60);
            cell.HandleAddKeyframeClicked();
            // A second click at the same frame adds no second key.
            cell.HandleAddKeyframeClicked();
            Assert.Equal(new[] { 0, 60 }, Anim.Frames(track));
            // The new key takes the current pose, 0.2, from the only existing key.
            Assert.Equal(0.2f, ((MovementKeyframe)track.keyframes[1]).Movement, 3);
            // A single undo removes the key at 60, so the repeated click left no undo step of its
            // own.
            a.undo.Undo();
            Assert.Equal(new[] { 0 }, Anim.Frames(track));
            a.undo.Redo();
            Assert.Equal(new[] { 0, 60 }, Anim.Frames(track));
        }

        [Fact]
        public void DeleteRemovesSelectedKeyframesAndRebalancesNeighbours()
        {
            using Anim a = new Anim();
            MovementKeyframe k0 = a.Key(a.servo, 0, 0f);
            MovementKeyframe k30 = a.Key(a.servo, 30, 1f);
            a.Key(a.servo, 60, 0f);
            // k0's out tangent faces a key 30 frames away before the delete.
            float outBefore = k0.OutTangent.X;
            a.Select(k30);
            Anim.Call(a.Tools(), "HandleDelete");
            BotAnimationTrack track = a.Track(a.servo);
            Assert.Equal(new[] { 0, 60 }, Anim.Frames(track));
            Assert.Empty(a.sel.KeyframeSelectionSet.currentSelection);
            // After the delete, k0's next key is 60 frames away instead of 30, and its out
            // tangent's X doubles.
            Assert.Equal(2 * outBefore, k0.OutTangent.X, 3);
            a.undo.Undo();
            Assert.Equal(new[] { 0, 30, 60 }, Anim.Frames(track));
            Assert.Equal(outBefore, k0.OutTangent.X, 3);
            // Undo also reselects the deleted key.
            Assert.Contains(k30, a.sel.KeyframeSelectionSet.currentSelection);
            a.undo.Redo();
            Assert.Equal(new[] { 0, 60 }, Anim.Frames(track));
        }

        [Fact]
        public void CopiedKeyframesPasteAtThePlayhead()
        {
            using Anim a = new Anim();
            MovementKeyframe k10 = a.Key(a.servo, 10, 0.2f);
            MovementKeyframe k14 = a.Key(a.servo, 14, 0.9f);
            AnimationToolsPanel tools = a.Tools();
            a.Select(k10, k14);
            tools.Copy();
            a.Go(100);
            tools.Paste();
            BotAnimationTrack track = a.Track(a.servo);
            // Pasting keeps the 4-frame spacing: the earliest copied key lands on the playhead at
            // 100, giving 100 and 104.
            Assert.Equal(new[] { 10, 14, 100, 104 }, Anim.Frames(track));
            Assert.Equal(0.9f, ((MovementKeyframe)track.keyframes[3]).Movement, 3);
            // The two pasted keys become the keyframe selection.
            Assert.Equal(2, a.sel.KeyframeSelectionSet.currentSelection.Count);
            Assert.Contains(a.events, e => e is UIEvent_KeyframesPasted);
            a.undo.Undo();
            Assert.Equal(new[] { 10, 14 }, Anim.Frames(track));
            a.undo.Redo();
            Assert.Equal(new[] { 10, 14, 100, 104 }, Anim.Frames(track));

            // Keys copied from two tracks keep their spacing: the earliest of all lands on the playhead.
            Servo other = a.scene.Spawn(new Servo());
            MovementKeyframe k20 = a.Key(other, 20, 0.7f);
            a.Select(k10, k20);
            tools.Copy();
            a.Go(200);
            tools.Paste();
            Assert.Equal(new[] { 20, 210 }, Anim.Frames(a.Track(other)));
        }

        [Fact]
        public void MarkersAreAddedOnTheClipOrTrackAndDeleted()
        {
            using Anim a = new Anim();
            AnimationToolsPanel tools = a.Tools();
            a.Go(50);
            // A second AddMarker at the same frame adds nothing, so one marker remains.
            tools.AddMarker();
            tools.AddMarker();
            AnimationMarker marker = Assert.Single(a.clip.markers);
            Assert.Equal(50, marker.frame);
            a.undo.Undo();
            Assert.Empty(a.clip.markers);
            a.undo.Redo();
            Assert.Single(a.clip.markers);

            a.Key(a.servo, 30, 0.5f);
            a.Go(0);
            tools.GoToNextKeyframe();
            // Markers count as stops: from 0 the first step lands on the key at 30 and the second
            // on the marker at 50.
            tools.GoToNextKeyframe();
            Assert.Equal(50, a.am.SelectedFrame);
            tools.GoToNextKeyframe();
            // A third step and then a step back also end on 50.
            tools.GoToPrevKeyframe();
            Assert.Equal(50, a.am.SelectedFrame);
            BotAnimationTrack track = a.Track(a.servo);
            a.sel.AnimationTrackSelectionSet.SetSelection(track);
            a.Go(70);
            // With a track selected, the marker goes on that track rather than on the clip.
            tools.AddMarker();
            Assert.Equal(70, Assert.Single(track.markers).frame);

            a.sel.AnimationMarkerSelectionSet.SetSelection(new List<ISelectable> { marker, track.markers[0] });
            // A single delete removes clip markers and track markers together.
            Anim.Call(tools, "HandleDelete");
            Assert.Empty(a.clip.markers);
            Assert.Empty(track.markers);
            a.undo.Undo();
            // Undo restores the same marker object.
            Assert.Same(marker, Assert.Single(a.clip.markers));
            Assert.Single(track.markers);
        }
    }
}
