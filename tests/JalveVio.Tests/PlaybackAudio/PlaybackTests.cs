/*
 * Tests playback and playhead control on the animate panel built by PlayRig. Each test keys a
 * spawned servo with rig.Key, then drives clip selection, play and pause, ruler clicks, frame and
 * keyframe stepping, typed timecodes, work-area handles, view switches or zoom. Servo movement
 * read through TestScene.Movement is compared with key values or with PlayRig.Curve at the current
 * playtime. EventLog counts confirm which UI events fired and how often.
 */
using System;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using Xunit;

namespace JalveVio.Tests
{
    public class PlaybackTests
    {
        [Fact]
        public void SelectingAClipThroughTheApiJogsToItsPose()
        {
            using TestScene scene = new TestScene();
            PlayRig rig = new PlayRig(scene);
            Servo servo = scene.Spawn(new Servo());
            // The new project's default clip, keyed before a second clip is added.
            BotAnimationClip first = PlayRig.Anim.selectedAnimationClip;
            rig.Key(servo, 0, 0.2f);
            BotAnimationClip second = new BotAnimationClip(30, 60, "Second");
            PlayRig.Anim.AddAnimationClip(second);
            // The 0.9 key lands in the newly added clip, which the assertions below use to tell
            // the two clips apart.
            rig.Key(servo, 0, 0.9f);
            EventLog events = new EventLog();

            new AnimationStateChangeRequest { targetClip = first }.Excecute();
            // Selecting a clip jogs the servo to that clip's pose. Settling lets the jog finish
            // before movement is read.
            rig.Settle();

            Assert.Same(first, PlayRig.Anim.selectedAnimationClip);
            Assert.Same(first, events.Last<UIEvent_BotAnimationClipSelected>().selectedClip);
            Assert.Equal(0.2f, TestScene.Movement(servo), 3);

            // With shouldPlay set, the selection also starts playback, which the wait confirms.
            new AnimationStateChangeRequest { targetClip = second, shouldPlay = true }.Excecute();
            Assert.True(rig.Until(() => PlayRig.Player.Playing));
            Assert.Same(second, PlayRig.Anim.selectedAnimationClip);
            Assert.Equal(0.9f, TestScene.Movement(servo), 3);
        }

        [Fact]
        public void PlayFollowsTheCurveAndLoopsUntilStopped()
        {
            using TestScene scene = new TestScene();
            PlayRig rig = new PlayRig(scene);
            Servo servo = scene.Spawn(new Servo());
            BotAnimationClip clip = new BotAnimationClip(30, 15, "Short") { loop = true };
            PlayRig.Anim.AddAnimationClip(clip);
            rig.Key(servo, 0, 0.2f);
            rig.Key(servo, 15, 0.8f);
            // Re-keying frame 0 with the same value returns the playhead to the start before
            // playing.
            rig.Key(servo, 0, 0.2f);
            EventLog events = new EventLog();

            rig.tools.HandlePlayClicked();
            Assert.True(rig.Until(() => PlayRig.Player.Playing));
            Assert.True(rig.pauseIcon.activeSelf && !rig.playIcon.activeSelf);
            int checkedFrames = 0;
            // Runs until playback has begun twice, meaning at least one loop. While a sequence is
            // in progress, every frame checks the servo against the curve at the current playtime.
            Assert.True(rig.Until(() => events.Count<UIEvent_AnimationBeganPlaying>() >= 2, 5, () =>
            {
                if (PlayRig.Player.Playing && MovementManager.Instance.inProgressSequence != null)
                {
                    Assert.Equal(PlayRig.Curve(servo, PlayRig.Player.GetCurrentPlaytime()), TestScene.Movement(servo), 3);
                    checkedFrames++;
                }
            }));
            // More than five checked frames shows the comparison actually ran during play.
            Assert.True(checkedFrames > 5);
            Assert.True(PlayRig.Player.Playing);

            rig.tools.HandlePlayClicked();
            Assert.False(PlayRig.Player.Playing);
            Assert.True(rig.playIcon.activeSelf && !rig.pauseIcon.activeSelf);
            float stoppedAt = TestScene.Movement(servo);
            // Waits 0.2 seconds with a condition that is never true. The servo must not move after
            // the stop.
            rig.Until(() => false, 0.2f);
            Assert.Equal(stoppedAt, TestScene.Movement(servo));

            // A looping clip with no keys is still played. A wrap is counted each time the
            // selected frame goes backwards.
            PlayRig.Anim.AddAnimationClip(new BotAnimationClip(30, 15, "Empty") { loop = true });
            EventLog emptyEvents = new EventLog();
            rig.tools.HandlePlayClicked();
            int wraps = 0, lastFrame = 0;
            Assert.True(rig.Until(() => emptyEvents.Count<UIEvent_AnimationBeganPlaying>() >= 4, 5, () =>
            {
                wraps += PlayRig.Anim.SelectedFrame < lastFrame ? 1 : 0;
                lastFrame = PlayRig.Anim.SelectedFrame;
            }));
            Assert.True(wraps >= 2 && PlayRig.Player.Playing);
            // Stops playback so the test ends with the player idle.
            rig.tools.HandlePlayClicked();
        }

        [Fact]
        public void PlayWithoutLoopStopsAtTheClipEnd()
        {
            using TestScene scene = new TestScene();
            PlayRig rig = new PlayRig(scene);
            Servo servo = scene.Spawn(new Servo());
            PlayRig.Anim.AddAnimationClip(new BotAnimationClip(30, 9, "Short"));
            rig.Key(servo, 0, 0.3f);
            rig.Key(servo, 9, 0.7f);
            // Playback starts from frame 3, not from the clip's first frame.
            EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime(3));
            rig.Settle();
            EventLog events = new EventLog();

            rig.tools.HandlePlayClicked();
            Assert.True(rig.Until(() => events.Count<UIEvent_AnimationStoppedPlaying>() > 0));
            // The extra 0.3 seconds confirms a non-looping clip does not start again after
            // stopping.
            rig.Until(() => false, 0.3f);

            Assert.False(PlayRig.Player.Playing);
            Assert.Equal(1, events.Count<UIEvent_AnimationBeganPlaying>());
            // Playback stops on the last frame, 9, with the servo at that frame's key value.
            Assert.Equal(9, PlayRig.Anim.SelectedFrame);
            Assert.Equal(0.7f, TestScene.Movement(servo), 3);
        }

        [Fact]
        public void PlayheadMovesByRulerFramesKeyframesAndTimecode()
        {
            using TestScene scene = new TestScene();
            PlayRig rig = new PlayRig(scene);
            Servo servo = scene.Spawn(new Servo());
            rig.Key(servo, 0, 0.1f);
            rig.Key(servo, 60, 0.7f);
            rig.Key(servo, 120, 0.3f);
            EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime(0));
            rig.Settle();
            // The x position of frame 300, the default clip's end. Positions of other frames are
            // taken in proportion to it.
            float rulerEnd = rig.ruler.GetRectTransformPositionFromFrame(300);
            Assert.True(rulerEnd > 0);

            // Press at frame 30, drag to frame 90, then release there. The playhead follows the
            // drag.
            rig.rulerClicks.OnPointerDown(PlayRig.At(rulerEnd * 30 / 300f));
            rig.rulerClicks.OnDrag(PlayRig.At(rulerEnd * 90 / 300f));
            rig.rulerClicks.OnPointerUp(PlayRig.At(rulerEnd * 90 / 300f));
            rig.Settle();
            Assert.Equal(90, PlayRig.Anim.SelectedFrame);
            // Frame 90 is 3 seconds, between the keys at 60 and 120, so the servo follows the
            // curve there rather than the 0.7 key.
            Assert.Equal(PlayRig.Curve(servo, 3f), TestScene.Movement(servo), 3);
            Assert.NotEqual(0.7f, TestScene.Movement(servo), 2);

            rig.tools.GoToNextFrame();
            Assert.Equal(91, PlayRig.Anim.SelectedFrame);
            rig.tools.GoToNextKeyframe();
            Assert.Equal(120, PlayRig.Anim.SelectedFrame);
            // From 120, the previous keyframe is 60, and one frame back from there is 59.
            rig.tools.GoToPrevKeyframe();
            rig.tools.GoToPreviousFrame();
            rig.Settle();
            Assert.Equal(59, PlayRig.Anim.SelectedFrame);
            Assert.Equal(PlayRig.Curve(servo, 59 / 30f), TestScene.Movement(servo), 3);

            // The timecode resolves to frame 60, the 0.7 key.
            rig.tools.TrySetSelectedFrame("00:02:00");
            rig.Settle();
            Assert.Equal(60, PlayRig.Anim.SelectedFrame);
            Assert.Equal(0.7f, TestScene.Movement(servo), 3);
            // Text that does not parse leaves the playhead where it was.
            rig.tools.TrySetSelectedFrame("two seconds");
            Assert.Equal(60, PlayRig.Anim.SelectedFrame);

            // From 60 the steps go to 120 and then to 300, the clip end, which has no key.
            // Stepping again stays at 300.
            rig.tools.GoToNextKeyframe();
            rig.tools.GoToNextKeyframe();
            Assert.Equal(300, PlayRig.Anim.SelectedFrame);
            rig.tools.GoToNextKeyframe();
            Assert.Equal(300, PlayRig.Anim.SelectedFrame);
            // A timecode past the clip end is refused.
            rig.tools.TrySetSelectedFrame("00:20:00");
            Assert.Equal(300, PlayRig.Anim.SelectedFrame);
            rig.tools.TrySetSelectedFrame("0");
            // One frame back from 0 stays at 0.
            rig.tools.GoToPreviousFrame();
            Assert.Equal(0, PlayRig.Anim.SelectedFrame);
        }

        [Fact]
        public void WorkAreaLimitsPlayAndClampsItsEnds()
        {
            using TestScene scene = new TestScene();
            PlayRig rig = new PlayRig(scene);
            Servo servo = scene.Spawn(new Servo());
            rig.Key(servo, 0, 0.0f);
            rig.Key(servo, 300, 1.0f);
            EventLog events = new EventLog();

            EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime(30));
            // Each set takes the current playhead frame, and each sends one play-range event.
            rig.tools.SetWorkAreaStart();
            EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime(45));
            rig.tools.SetWorkAreaEnd();
            Assert.Equal((30, 45), (PlayRig.Player.workAreaStart, PlayRig.Player.workAreaEnd));
            Assert.Equal(2, events.Count<UIEvent_AnimtionViewPlayRangeChanged>());

            // Frame 200 is outside the 30 to 45 work area. Play still stops at 45, the work-area
            // end, where the curve is at 1.5 seconds.
            EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime(200));
            rig.Settle();
            rig.tools.HandlePlayClicked();
            Assert.True(rig.Until(() => events.Count<UIEvent_AnimationStoppedPlaying>() > 0));
            Assert.Equal(45, PlayRig.Anim.SelectedFrame);
            Assert.Equal(PlayRig.Curve(servo, 1.5f), TestScene.Movement(servo), 3);

            // Width of one frame in ruler units, assuming frames are evenly spaced from x 0.
            float frameWidth = rig.ruler.GetRectTransformPositionFromFrame(300) / 300f;
            // Dragging the end below the start clamps it to one past the start: 30 gives 31.
            rig.areaEnd.OnDrag(PlayRig.At(frameWidth * 10));
            Assert.Equal((30, 31), (PlayRig.Player.workAreaStart, PlayRig.Player.workAreaEnd));
            // Dragging the start past the end leaves the start unchanged at 30.
            rig.areaStart.OnDrag(PlayRig.At(frameWidth * 100));
            Assert.Equal((30, 31), (PlayRig.Player.workAreaStart, PlayRig.Player.workAreaEnd));
            rig.areaEnd.OnDrag(PlayRig.At(frameWidth * 100));
            rig.areaStart.OnDrag(PlayRig.At(frameWidth * 20));
            Assert.Equal((20, 100), (PlayRig.Player.workAreaStart, PlayRig.Player.workAreaEnd));

            EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime(250));
            // Setting the start at 250, past the end of 100, moves the end to the clip end, 300.
            rig.tools.SetWorkAreaStart();
            Assert.Equal((250, 300), (PlayRig.Player.workAreaStart, PlayRig.Player.workAreaEnd));
            EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime(300));
            // A start on the last frame is refused, so it stays at 250.
            rig.tools.SetWorkAreaStart();
            Assert.Equal(250, PlayRig.Player.workAreaStart);
            EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime(10));
            // An end of 10, before the start of 250, resets the start to 0.
            rig.tools.SetWorkAreaEnd();
            Assert.Equal((0, 10), (PlayRig.Player.workAreaStart, PlayRig.Player.workAreaEnd));
        }

        [Fact]
        public void ViewSwitchAndZoomSendTheirEvents()
        {
            using TestScene scene = new TestScene();
            PlayRig rig = new PlayRig(scene);
            EventLog events = new EventLog();
            // The ruler position of frame 300 in dope view, kept for comparison with graph view.
            float dopeEnd = rig.ruler.GetRectTransformPositionFromFrame(300);
            AnimationTracksView tracks = Ui.Make<AnimationTracksView>(rig.panel.transform);
            tracks.Configure();
            Fields.Set(rig.panel, "tracksView", tracks);
            // The audio is added straight through AudioManager. Its track supplies a tree row
            // whose hiding depends on the view.
            AudioManager.Instance.AddMediaFromPath(new MediaPath(scene.Wav("a.wav", 0.5f)));
            scene.FramesUntil(() => AudioManager.Instance.audioEffectors.Count > 0, 2);
            BotAnimationTrack audio = AudioManager.Instance.audioEffectors[0].CreateNewTrack(PlayRig.Anim.selectedAnimationClip);
            PlayRig.Anim.AddTrack(audio);
            TonicTreeViewItemView row = Fields.Get<TonicTreeView>(tracks, "treeView").GetItem(new AnimationTrackCellTreeViewItemData(audio)).view;

            // Graph view hides the audio row, shows the handle selector and sends one
            // entered-graph event. It also shifts frame 300 left by 55 on the ruler.
            rig.tools.SetGraph(true);
            Assert.True(rig.panel.InGraph && row.IsHidden);
            Assert.True(rig.handleSelector.activeSelf);
            Assert.Equal(1, events.Count<UIEvent_AnimationViewEnteredGraph>());
            Assert.Equal(dopeEnd - 55, rig.ruler.GetRectTransformPositionFromFrame(300), 2);
            // Asking for graph view again while in it sends no second event.
            rig.tools.SetGraph(true);
            Assert.Equal(1, events.Count<UIEvent_AnimationViewEnteredGraph>());

            rig.tools.SetSim(true);
            Assert.True(rig.panel.InSimulate);
            // Returning to dope view hides the handle selector, shows the audio row again and
            // sends one entered-dope event.
            rig.tools.SetDope(true);
            Assert.True(rig.panel.InDope && !rig.handleSelector.activeSelf && !row.IsHidden);
            Assert.Equal(1, events.Count<UIEvent_AnimationViewEnteredDope>());

            int zooms = events.Count<UIEvent_AnimationTimeFrameZoomChanged>();
            TimeStampView ruler = scene.root.GetComponentInChildren<TimeStampView>();
            // A scale of 1 sends one zoom event and puts frame 300 at 150 times 300, which is 150
            // units per frame.
            ruler.UpdateScaleSlider(1f);
            Assert.Equal(zooms + 1, events.Count<UIEvent_AnimationTimeFrameZoomChanged>());
            Assert.Equal(150 * 300, ruler.GetRectTransformPositionFromFrame(300), 0);
            // A zero scroll leaves the zoom event count unchanged.
            ruler.HandleScroll(Vector2.zero);
            Assert.Equal(zooms + 1, events.Count<UIEvent_AnimationTimeFrameZoomChanged>());
        }
    }
}
