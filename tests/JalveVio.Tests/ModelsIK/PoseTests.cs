/*
 * Tests target poses and pose blends through their inspector cells and views. Record drives a
 * TargetPoseCell through begin-edit, a caller-supplied jog and save, then waits 60 frames for the
 * result to settle. Blend builds on Record to make a joint with a low and a high pose and a blend
 * that holds both. The tests then express poses, move blend sliders, switch blend dimensions and
 * animate mode, and check the joint's movement values, keyframes and undo history.
 */
using System;
using System.Collections.Generic;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using Xunit;
using static JalveVio.Tests.Kit;

namespace JalveVio.Tests
{
    public class PoseTests
    {
        /// <summary>Records a pose through its inspector cell: begin editing, jog the parts, save.</summary>
        static TargetPoseCell Record(TestScene scene, TargetPose pose, Action jog)
        {
            TargetPoseCell cell = Ui.Make<TargetPoseCell>();
            cell.Configure(pose);
            cell.HandleBeginEditClicked();
            jog();
            cell.HandleSaveClicked();
            scene.Frames(60);
            return cell;
        }

        /// <summary>
        /// Returns the movement the pose stores for the part, or null when the pose has no movement
        /// target for it; the tests use the null to detect that a part was removed.
        /// </summary>
        static float? PoseMv(TargetPose pose, IAnimatable a) => (pose.GetTargetForAnimatable(a, false) as MovementDriverTarget)?.targetMovement;

        [Fact]
        public void TargetPoseCellRecordsTheJointHandleAndMotorSliderAndExpressesThem()
        {
            using TestScene scene = new TestScene();
            scene.NewProject();
            StructureCube b = Spawn(new StructureCube(), null, Vector3.zero);
            ArticulationJoint j = Joint(b, Vector3.zero);
            Servo s = Spawn(new Servo(), null, Vector3.zero);
            Servo other = Spawn(new Servo(), null, Vector3.zero);
            TargetPose pose = Spawn(new TargetPose(), null, Vector3.zero);
            // Inactive children are searched too, so the slider is found whether or not it is
            // showing.
            MotorSliderViewCanvas slider = s.partView.GetComponentInChildren<MotorSliderViewCanvas>(true);
            // The joint turn and a full slider gesture of begin, slide and end happen inside one
            // edit, so the saved pose holds both the joint at 0.8 and the servo at 0.3.
            TargetPoseCell cell = Record(scene, pose, () =>
            {
                Turn(scene, j, 27);
                slider.OnSlideBegin();
                slider.HandleSlide(0.3f);
                slider.OnSlideEnd();
            });
            Assert.Equal(0.8f, PoseMv(pose, j).Value, 3);
            Assert.Equal(0.3f, PoseMv(pose, s).Value, 3);

            // An instant jog sends the joint and the servo home and moves the servo outside the
            // pose to 0.9, so expressing the pose has values to change. The joint's home is 0.5.
            Jogger.SendJog(new Jogger.JogParams(new List<IAnimatableDriverTarget> { j.GetAnimatableDriver().GetHomeTarget(), s.GetAnimatableDriver().GetHomeTarget(), new MovementDriverTarget(other.GetAnimatableDriver(), 0.9f) }) { instant = true });
            scene.Frames(60);
            Assert.Equal(0.5f, TestScene.Movement(j), 3);
            Assert.Equal(0.9f, TestScene.Movement(other), 3);
            // A part outside the pose goes home when the pose is expressed.
            pose.ExpressPose();
            // All three movements must land within 1e-3 of their targets: 0.8 and 0.3 from the
            // pose, and 0.5 for other.
            Assert.True(scene.FramesUntil(() => Mathf.Abs(TestScene.Movement(j) - 0.8f) < 1e-3f && Mathf.Abs(TestScene.Movement(s) - 0.3f) < 1e-3f && Mathf.Abs(TestScene.Movement(other) - 0.5f) < 1e-3f, 5));

            // The whole recording is one undo step: undo leaves the pose with no targets and redo
            // restores both values.
            StudioUndo.Instance.Undo();
            Assert.False(pose.PoseHasTargets(true));
            StudioUndo.Instance.Redo();
            Assert.Equal(0.8f, PoseMv(pose, j).Value, 3);
            Assert.Equal(0.3f, PoseMv(pose, s).Value, 3);

            // Discarding the edit keeps the saved 0.8 despite the -45 turn made during it.
            cell.HandleBeginEditClicked();
            Turn(scene, j, -45);
            cell.HandleDiscardClicked();
            Assert.Equal(0.8f, PoseMv(pose, j).Value, 3);

            // Removing the joint from the pose can also be undone.
            cell.DeleteAnimatable(new List<IAnimatable> { j });
            Assert.Null(PoseMv(pose, j));
            StudioUndo.Instance.Undo();
            Assert.Equal(0.8f, PoseMv(pose, j).Value, 3);
        }

        /// <summary>
        /// Builds a joint, a pose with the joint turned to -90, a pose with it turned to 90, and a
        /// blend. Each pose is added by calling AddTargetPose and then selecting the pose, which
        /// completes the add. The final 30 frames let the blend view catch up.
        /// </summary>
        static (ArticulationJoint, TargetPose, TargetPose, PoseBlend, PoseBlendCell) Blend(TestScene scene)
        {
            StructureCube b = Spawn(new StructureCube(), null, Vector3.zero);
            ArticulationJoint j = Joint(b, Vector3.zero);
            TargetPose low = Spawn(new TargetPose(), null, Vector3.zero);
            TargetPose high = Spawn(new TargetPose(), null, Vector3.zero);
            PoseBlend blend = Spawn(new PoseBlend(), null, Vector3.zero);
            Record(scene, low, () => Turn(scene, j, -90));
            Record(scene, high, () => Turn(scene, j, 90));
            PoseBlendCell cell = Ui.Make<PoseBlendCell>();
            cell.Configure(blend);
            foreach (TargetPose pose in new[] { low, high })
            {
                cell.AddTargetPose();
                StudioSelectionManager.Instance.PartSelectionSet.SetSelection(pose);
            }
            scene.Frames(30);
            return (j, low, high, blend, cell);
        }

        [Fact]
        public void PoseBlendCellAddsPosesAndSwitchesDimensionsWithUndo()
        {
            using TestScene scene = new TestScene();
            var (j, low, high, blend, cell) = Blend(scene);
            // Poses are placed on the Y axis at x 0.5 in the order they were added, low at 0 and
            // high at 1. The blend drives only the joint that both poses hold.
            Assert.Equal(new[] { low, high }, blend.weightPoints.ConvertAll(p => p.targetPose));
            Assert.Equal(new Vector2(0.5f, 0), blend.weightPoints[0].position);
            Assert.Equal(new Vector2(0.5f, 1), blend.weightPoints[1].position);
            Assert.Equal(new List<IAnimatable> { j }, blend.GetAllAnimatables());
            PoseBlendViewPrefab view = blend.partView.GetComponentInChildren<PoseBlendViewPrefab>();
            // The one-dimensional layout shows one target view per weight point.
            Assert.Equal(2, view.weightPointTemplate1D.transform.parent.GetComponentsInChildren<PoseBlendTargetView>().Length);

            // Adding low a second time leaves the count at two, so a pose already in the blend is
            // not added again.
            cell.AddTargetPose();
            StudioSelectionManager.Instance.PartSelectionSet.SetSelection(low);
            Assert.Equal(2, blend.weightPoints.Count);

            // Index 1 selects two dimensions and swaps which view parent is active.
            cell.ChangeDimensions(1);
            Assert.Equal(PoseBlend.BlendDimensions.TwoDimension, blend.blendDimensions);
            Assert.True(view.twoDParent.activeSelf && !view.oneDParent.activeSelf);
            blend.ChangeWeightPointPosition(high, new Vector2(1, 1));
            // The first undo already returns the blend to one dimension. The second undo removes
            // high, the last pose added, and redo puts it back.
            StudioUndo.Instance.Undo();
            Assert.Equal(PoseBlend.BlendDimensions.OneDimension, blend.blendDimensions);
            StudioUndo.Instance.Undo();
            Assert.Equal(new[] { low }, blend.weightPoints.ConvertAll(p => p.targetPose));
            StudioUndo.Instance.Redo();
            Assert.Equal(2, blend.weightPoints.Count);
        }

        [Fact]
        public void DrivingABlendMovesItsPosesAndKeysIt()
        {
            using TestScene scene = new TestScene();
            scene.NewProject();
            EventLog rec = new EventLog();
            var (j, low, high, blend, cell) = Blend(scene);
            PoseBlendViewPrefab view = blend.partView.GetComponentInChildren<PoseBlendViewPrefab>();
            // Outside animate mode the joint follows the slider value directly: 0.25 gives 0.25
            // and 1 gives 1.
            view.OnSlide(0.25f);
            scene.Frames(60);
            Assert.Equal(0.25f, TestScene.Movement(j), 2);
            view.OnSlide(1f);
            scene.Frames(60);
            Assert.Equal(1f, TestScene.Movement(j), 2);

            // In animate mode each slide keys the blend instead. A value of 0 at the start and 1
            // at frame 30 give two Y keyframes, and the joint gets no track of its own.
            EventsDispatcherManager.Instance.SetMode(EventsDispatcherManager.Mode.Animate);
            scene.Frames(60);
            view.OnSlide(0f);
            scene.Frames(60);
            Playhead(scene, 30);
            view.OnSlide(1f);
            scene.Frames(60);
            BotAnimationClip clip = AnimationManager.Instance.selectedAnimationClip;
            Assert.Equal(2, ((DimensionalAnimationTrack)clip.GetAnimationTrackForAnimatable(blend)).internalTrackY.GetAllKeyframes().Count);
            Assert.Null(clip.GetAnimationTrackForAnimatable(j));
            // Typing a Y value in the blend's track row jogs Y and keeps X where it is.
            AnimationTrackCellBlend trackCell = new GameObject().AddComponent<AnimationTrackCellBlend>();
            // The cell's track and blend must be set before ConfigureInputField runs. They are
            // assigned through Fields, and the float input field is given an input component and a
            // text component on the same bare object.
            Fields.Set(trackCell, "animationTrack", clip.GetAnimationTrackForAnimatable(blend));
            Fields.Set(trackCell, "poseBlend", blend);
            StudioFloatInputField yField = trackCell.gameObject.AddComponent<StudioFloatInputField>();
            yField.inputField = trackCell.gameObject.AddComponent<TMPro.TMP_InputField>();
            yField.inputField.textComponent = trackCell.gameObject.AddComponent<TMPro.TextMeshProUGUI>();
            Anim.Call(trackCell, "ConfigureInputField", yField, true);
            scene.Type(yField.inputField, "0.25");
            Assert.True(scene.FramesUntil(() => Mathf.Abs(TestScene.Movement(j) - 0.25f) < 1e-3f, 5));
            // X stays at 0.5, which matches the X of both weight points.
            Assert.Equal(0.5f, ((DimensionalMovementDriverTarget)blend.GetAnimatableDriver().GetCurrentTarget()).targetMovementX);
            // Undo removes the typed change before playback is checked.
            StudioUndo.Instance.Undo();

            Playhead(scene, 0);
            Assert.True(scene.FramesUntil(() => TestScene.Movement(j) < 0.01f, 5));
            // The panel sits on an inactive object, so Unity runs none of its lifecycle callbacks
            // and only HandlePlayClicked is exercised.
            GameObject tools = new GameObject("Tools");
            tools.SetActive(false);
            // Earlier events are cleared so that the stopped-playing check covers only this
            // playback.
            rec.events.Clear();
            tools.AddComponent<AnimationToolsPanel>().HandlePlayClicked();
            // Playback must pass through the middle of the blend while still playing, then reach
            // the last key value without raising a stop event.
            Assert.True(scene.FramesUntil(() => TestScene.Movement(j) > 0.2f, 5));
            Assert.True(TestScene.Movement(j) < 0.8f && AnimationManager.Instance.animationPlayer.Playing);
            Assert.True(scene.FramesUntil(() => TestScene.Movement(j) > 0.999f, 5));
            Assert.False(rec.Has<UIEvent_AnimationStoppedPlaying>());
        }
    }
}
