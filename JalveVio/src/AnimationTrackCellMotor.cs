/*
 * Drives the timeline cell for a motor track. Configure wires a number field to the motor's target
 * at the selected frame, rounded to two places. It clamps new input to 0 to 1, jogs the motor and
 * builds undo states from the keyframe on the selected frame, and it also sets the motor's icon.
 * DrawSubcells always clones one motor subcell from a hidden template.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using TMPro;
using UnityEngine;
using UnityEngine.Events;using UnityEngine.UI;

public class AnimationTrackCellMotor : AnimationTrackCell
{
    public StudioFloatInputField movementInputField;

    public AnimationTrackMotorSubcell motorSubcell;

    public UnityEngine.UI.Image graphMovementBackground;
    public UnityEngine.UI.Image motorIcon;
    public SerializedIconProvider iconProvider;

    Motor motor;
    public GameObject inputTextParent;


    public override void Configure(TonicTreeViewItem item)
    {
        // The motor is read from the tree item before base.Configure so it is set for any override
        // that reads it during that call.
        motor = ((item.data as AnimationTrackCellTreeViewItemData).track.animatable as Motor);

        base.Configure(item);
        trackName.text = motor.Name;

        // Cached value compared against new input, e.g. 0.734 caches as 0.73, and typing 0.73 then
        // does nothing.
        float lastInputedTextFloat = (float)System.Math.Round((animationTrack.GetDriverTarget(AnimationManager.Instance.SelectedFrame / (float)AnimationManager.Instance.selectedAnimationClip.FPS) as MovementDriverTarget).targetMovement, 2);
        movementInputField.Configure(() =>
        {
            if (animationTrack.animatable == null)
            {
                return 0;
            }
            lastInputedTextFloat = (float)System.Math.Round((animationTrack.GetDriverTarget(AnimationManager.Instance.SelectedFrame / (float)AnimationManager.Instance.selectedAnimationClip.FPS) as MovementDriverTarget).targetMovement, 2);
            return lastInputedTextFloat;
        }, (newMovement) =>
        {
            if (animationTrack.animatable == null)
            {
                return;
            }

            if (Mathf.Approximately(lastInputedTextFloat, newMovement))
            {
                return;
            }

            // Input outside 0 to 1 is pinned, e.g. -0.5 becomes 0.
            newMovement = Mathf.Clamp(newMovement, 0, 1);

            //jog or not the position
            List<IAnimatableDriverTarget> jogTargets = new List<IAnimatableDriverTarget>();
            jogTargets.Add(new MovementDriverTarget(motor.GetAnimatableDriver(), newMovement));
            // The jog is only sent while the clip does not list this track as invalid, but the
            // event below fires either way with the same targets.
            if (!animationTrack.parentClip.GetInvalidAnimationTracks().Contains(animationTrack))
            {
                Jogger.SendJog(jogTargets);
            }
            EventsManager.Instance.SendEvent(new UIEvent_KeyframeEligableJogBegan(jogTargets));

            lastInputedTextFloat = (float)System.Math.Round((animationTrack.GetDriverTarget(AnimationManager.Instance.SelectedFrame / (float)AnimationManager.Instance.selectedAnimationClip.FPS) as MovementDriverTarget).targetMovement, 2);
        }, () =>
        {
            // Null when no keyframe is on the selected frame, so the fourth callback skips
            // updating.
            MovementKeyframe movementKeyframe = animationTrack.GetKeyframeFromFrame(AnimationManager.Instance.SelectedFrame) as MovementKeyframe;
            if (movementKeyframe != null)
            {
                return new MovementKeyframeEditedCommandState(movementKeyframe);
            }
            return null;
        }, (command, movement) =>
        {
            if (command != null)
            {
                (command as MovementKeyframeEditedCommandState).newMovement = movement;
            }
        });

        // Refreshes the cache after editing so the next comparison uses the track's value.
        movementInputField.OnFocusEnd += () =>
        {
            lastInputedTextFloat = (float)System.Math.Round((animationTrack.GetDriverTarget(AnimationManager.Instance.SelectedFrame / (float)AnimationManager.Instance.selectedAnimationClip.FPS) as MovementDriverTarget).targetMovement, 2);
        };

        motorSubcell.gameObject.SetActive(false);

        iconProvider.SetIcon(motorIcon, motor);
    }

    /// <summary>
    /// Resets spawnedSubcells and adds one active copy of the motor template, configured with this
    /// motor.
    /// </summary>
    protected override void DrawSubcells()
    {
        spawnedSubcells = new List<AnimationTrackBaseSubcell>();

        motorSubcell.gameObject.SetActive(true);
        AnimationTrackMotorSubcell jointCellGO = GameObject.Instantiate(motorSubcell.gameObject, subcellParent).GetComponent<AnimationTrackMotorSubcell>();
        jointCellGO.Configure(motor);
        spawnedSubcells.Add(jointCellGO);
    }

    /// <summary>
    /// The graph background appears only in graph view.
    /// </summary>
    protected override void SetDope()
    {
        graphMovementBackground.gameObject.SetActive(false);
        base.SetDope();
    }
    protected override void SetSimulate()
    {
        graphMovementBackground.gameObject.SetActive(false);
        base.SetSimulate();
    }
    protected override void SetGraph()
    {
        graphMovementBackground.gameObject.SetActive(true);
        base.SetGraph();
    }

    /// <summary>
    /// Input text is shown only while the track is valid.
    /// </summary>
    public override void UpdateValidState(bool animated)
    {
        base.UpdateValidState(animated);

        inputTextParent.SetActive(valid);
    }
}
