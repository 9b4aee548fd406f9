/*
 * Drives keyframe, tangent-handle and marker drags through the handlers' own entry points, then
 * checks where items end up and what undo restores. Every drag position comes from X, which maps a
 * frame to the TimeStampView's x position, so each drag is written in frames. Keyframe drags show
 * that a key dragged onto another covers it while the drag runs, brings it back when the drag
 * moves on, and deletes it only when the drag ends there. Axis locks, handle types and marker
 * groups are checked the same way, each against a single undo step.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.UI;
using UnityEngine;
using Xunit;

namespace JalveVio.Tests
{
    public class AnimationDragTests
    {
        /// <summary>Registers a keyframe's view, as the dope sheet does for every drawn keyframe.</summary>
        class KeyView : ISelectableView
        {
            /// <summary>
            /// The keyframe this view stands for; GetGameObject returns null, so only the
            /// selectable link is real.
            /// </summary>
            readonly ISelectable s;
            public KeyView(ISelectable s) { this.s = s; }
            public GameObject GetGameObject() { return null; }
            public ISelectable GetSelectable() { return s; }
            public void SetViewSelected() { }
            public void SetViewUnselected() { }
        }

        static float X(int frame, bool graph = false)
        {
            // With graph true, 55 is added to the x position.
            return Object.FindObjectOfType<TimeStampView>().GetRectTransformPositionFromFrame(frame) + (graph ? 55 : 0);
        }

        [Fact]
        public void DraggedKeyframesMoveInTimeAndValueHonouringAxisLocks()
        {
            using Anim a = new Anim();
            MovementKeyframe k30 = a.Key(a.servo, 30, 0.2f);
            MovementKeyframe k60 = a.Key(a.servo, 60, 0.8f);
            BotAnimationTrack track = a.Track(a.servo);
            // Registers a view for k60, as the dope sheet would for a drawn key.
            a.sel.KeyframeSelectionSet.RegisterSelectableView(k60, new KeyView(k60));
            a.Select(k30);
            KeyframeDragHandler drag = KeyframeDragHandler.Instance;

            // Starts at k30's own frame and value, 30 and 0.2.
            drag.HandleDragStart(new Vector2(X(30), 0), false, 30, 0.2f);
            drag.HandleDrag(new Vector2(X(45), 0));
            Assert.Equal(new[] { 45, 60 }, Anim.Frames(track));
            drag.HandleDrag(new Vector2(X(60), 0));
            // k30 now sits on frame 60, so k60 is hidden from the track while the drag is still
            // running.
            Assert.Same(k30, Assert.Single(track.keyframes));
            drag.HandleDrag(new Vector2(X(1000), 0));
            // Moving on uncovers k60 at 60, and k30 stops at 300, the end of the default 300-frame
            // clip.
            Assert.Equal(new[] { 60, 300 }, Anim.Frames(track));
            // k60 is shown again here, so its view is registered anew before the drag returns to
            // frame 60.
            a.sel.KeyframeSelectionSet.RegisterSelectableView(k60, new KeyView(k60));
            drag.HandleDrag(new Vector2(X(60), 0));
            // Ending the drag while on frame 60 removes k60 for good.
            drag.HandleDragEnd();
            Assert.Equal(new[] { 60 }, Anim.Frames(track));
            // Undo restores both frames, and k60 returns as the same object rather than a new
            // copy.
            a.undo.Undo();
            Assert.Equal(new[] { 30, 60 }, Anim.Frames(track));
            Assert.Same(k60, track.keyframes[1]);
            a.undo.Redo();
            Assert.Same(k30, Assert.Single(track.keyframes));
            a.undo.Undo();

            Anim.Send(new UIEvent_AnimationViewEnteredGraph());
            a.Select(k30);
            // Both lock toggles are children that Make creates under the inactive selector.
            AnimationKeyframeAxisDragLockSelector locks = Anim.Make<AnimationKeyframeAxisDragLockSelector>("timeLockToggle", typeof(JalveVioToggle), "valueLockToggle", typeof(JalveVioToggle));
            locks.Configure();
            locks.HandleTimeLockClick(true);
            // The graph view is active, so both points use the graph offset.
            drag.HandleDragStart(new Vector2(X(30, true), 20), false, 30, 0.2f);
            drag.HandleDrag(new Vector2(X(45, true), 50));
            // The time lock keeps the frame at 30, while the 30-pixel rise from y 20 to y 50 takes
            // the value from 0.2 to 0.5.
            Assert.Equal((30, 0.5f), (k30.Frame, k30.Movement));
            locks.HandleValueLockClick(true);
            // Turning the value lock on switches the time lock off, so one lock at most is on.
            Assert.False(Fields.Get<JalveVioToggle>(locks, "timeLockToggle").isOn);
            // Positions stay relative to the drag start: the frame follows to 40 and the value
            // holds at 0.5.
            drag.HandleDrag(new Vector2(X(40, true), 90));
            drag.HandleDragEnd();
            Assert.Equal((40, 0.5f), (k30.Frame, k30.Movement));
            // One undo reverses the whole drag, covering both lock phases, back to frame 30 and
            // value 0.2.
            a.undo.Undo();
            Assert.Equal((30, 0.2f), (k30.Frame, k30.Movement));
        }

        [Fact]
        public void HandleTypesAndDraggedTangentsShapeTheCurve()
        {
            using Anim a = new Anim();
            // The keys at 0, 0.5 and 1 fall on a straight line, which makes the expected tangents
            // easy to check.
            a.Key(a.servo, 0, 0f);
            MovementKeyframe k30 = a.Key(a.servo, 30, 0.5f);
            a.Key(a.servo, 60, 1f);
            // Every toggle, the selection RectTransform and the linear-type GameObject are created
            // as children, so the selector can run while inactive.
            AnimationKeyframeHandleSelector selector = Anim.Make<AnimationKeyframeHandleSelector>(
                "selection", typeof(RectTransform), "selectionCanvasGroup", typeof(CanvasGroup), "autoSmoothToggle", typeof(JalveVioToggle),
                "freeSmoothToggle", typeof(JalveVioToggle), "brokenToggle", typeof(JalveVioToggle), "linearToggle", typeof(JalveVioToggle), "linearTypeSelection", typeof(GameObject));
            a.Select(k30);
            selector.HandleLinearClick();
            // Linear type 2 gives LinearBoth, which flattens both tangents to zero.
            selector.HandleLinearTypeClick(2);
            Assert.Equal(MovementKeyframe.KeyframeHandleType.LinearBoth, k30.HandleType);
            Assert.Equal((0f, 0f, 0f, 0f), (k30.InTangent.X, k30.InTangent.Y, k30.OutTangent.X, k30.OutTangent.Y));
            selector.HandleBrokenClick();
            Assert.Equal(MovementKeyframe.KeyframeHandleType.Broken, k30.HandleType);
            // Broken sets the out tangent's X to 0.25 / sqrt(1.25), about 0.224, checked to three
            // decimals.
            Assert.Equal(0.25f / Mathf.Sqrt(1 + 0.25f), k30.OutTangent.X, 3);
            a.undo.Undo();
            Assert.Equal(MovementKeyframe.KeyframeHandleType.LinearBoth, k30.HandleType);
            Assert.Equal(0f, k30.OutTangent.X);
            // The second undo already returns to AutoSmooth, so the two linear clicks left a
            // single undo step between them.
            a.undo.Undo();
            Assert.Equal(MovementKeyframe.KeyframeHandleType.AutoSmooth, k30.HandleType);
            a.undo.Redo();
            Assert.Equal(MovementKeyframe.KeyframeHandleType.LinearBoth, k30.HandleType);

            selector.HandleSmoothClick();
            AnimationKeyframesView_Graph graph = Object.FindObjectOfType<AnimationKeyframesView_Graph>();
            Anim.Send(new UIEvent_AnimationViewEnteredGraph());
            // Kept so that undo can be checked against the out tangent from before the drag.
            float outY = k30.OutTangent.Y;
            // Starts dragging k30's handle; the false argument and the zero vector are passed
            // exactly as shown.
            graph.HandleHandleDragBegun(k30, false, Vector2.zero);
            graph.HandleHandleDragged(new Vector2(X(45, true), 80));
            graph.HandleHandleDragEnded();
            // The drag sets the out tangent to (0.5, 0.3).
            Assert.Equal(0.5f, k30.OutTangent.X, 3);
            Assert.Equal(0.3f, k30.OutTangent.Y, 3);
            // With a smooth handle the in tangent keeps the same slope, 0.3 / 0.5 = 0.6, so both
            // sides stay on one line.
            Assert.Equal(0.6f, k30.InTangent.Y / k30.InTangent.X, 3);
            a.undo.Undo();
            Assert.Equal(outY, k30.OutTangent.Y);
        }

        [Fact]
        public void DraggedMarkersMoveTogetherAndCoverOthersUntilUndone()
        {
            using Anim a = new Anim();
            AnimationToolsPanel tools = a.Tools();
            // Markers go in at the playhead, so frames 10, 20 and 40 are each reached with Go
            // before AddMarker.
            a.Go(10);
            tools.AddMarker();
            a.Go(20);
            tools.AddMarker();
            a.Go(40);
            tools.AddMarker();
            List<AnimationMarker> m = new List<AnimationMarker>(a.clip.markers);
            // The handler gets the scene's real TimeStampView, so it maps positions the same way X
            // does.
            AnimationMarkersDragHandler drag = Anim.Make<AnimationMarkersDragHandler>("timeStampView", Object.FindObjectOfType<TimeStampView>());
            // Each marker view shares the one drag handler and gets its own container child.
            List<AnimationMarkerView> v = m.ConvertAll(marker => Anim.Make<AnimationMarkerView>("dragHandler", drag, "container", typeof(RectTransform)));
            for (int i = 0; i < 3; i++)
            {
                v[i].Configure(m[i]);
            }
            // A pointer down on an unselected marker selects just that marker.
            v[1].OnPointerDown(PlayRig.At(X(20)));
            Assert.Same(m[1], Assert.Single(a.sel.AnimationMarkerSelectionSet.currentSelection));
            a.sel.AnimationMarkerSelectionSet.SetSelection(new List<ISelectable> { m[0], m[1] });
            // Pressing a marker that is already part of a two-marker selection keeps both
            // selected, so both move together.
            v[1].OnPointerDown(PlayRig.At(X(20)));
            v[1].OnBeginDrag(PlayRig.At(X(20)));
            v[1].OnDrag(PlayRig.At(X(40)));
            // A 20-frame drag moves both markers by 20 (10→30, 20→40), and m[2] at 40 is taken out
            // of the clip while it is covered.
            Assert.Equal((30, 40), (m[0].frame, m[1].frame));
            Assert.DoesNotContain(m[2], a.clip.markers);
            v[1].OnDrag(PlayRig.At(X(0)));
            // Dragging to 0 would put m[0] at -10, so the group stops where m[0] reaches 0 and
            // keeps the 10-frame gap (0 and 10); m[2] is no longer covered.
            Assert.Equal((0, 10), (m[0].frame, m[1].frame));
            v[1].OnEndDrag(PlayRig.At(X(0)));
            // The drag ended away from frame 40, so m[2] remains in the clip.
            Assert.Contains(m[2], a.clip.markers);
            // The marker drag is undone and redone before the next drag starts.
            a.undo.Undo();
            a.undo.Redo();
            Assert.Contains(m[2], a.clip.markers);
            v[2].Configure(m[2]);
            v[0].OnBeginDrag(PlayRig.At(X(0)));
            v[0].OnDrag(PlayRig.At(X(30)));
            v[0].OnEndDrag(PlayRig.At(X(30)));
            // The drag starts from m[0] but moves both selected markers by 30, and m[1] ends on
            // m[2]'s frame 40.
            Assert.Equal(new[] { 30, 40 }, new[] { m[0].frame, m[1].frame });
            // Ending the drag on m[2]'s frame removes it from the clip.
            Assert.DoesNotContain(m[2], a.clip.markers);
            a.undo.Undo();
            Assert.Equal((0, 10), (m[0].frame, m[1].frame));
            // One undo returns both markers to 0 and 10 and puts m[2] back.
            Assert.Contains(m[2], a.clip.markers);
        }
    }
}
