/*
 * Drives the timeline cell for an articulation joint track. One number field, clamped to 0 to 1,
 * reads the joint's target at the selected frame, jogs the joint on new input and builds undo
 * states from the keyframe on the selected frame. When the joint has a motor link the cell can
 * expand, and DrawSubcells then clones a motor row and one row per sibling joint from hidden
 * template subcells under subcellParent.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using TMPro;
using UnityEngine;
using UnityEngine.Events;using UnityEngine.UI;

public class AnimationTrackCellJoint : AnimationTrackCell
{
    public StudioFloatInputField movementInputField;

    public AnimationTrackJointSubcell siblingJointSubcell;
    public AnimationTrackMotorSubcell motorSubcell;

    public GameObject inputTextParent;

    public Image graphMovementBackground;

    ArticulationJoint joint;

    public override void Configure(TonicTreeViewItem item)
    {
        // The joint is taken from the tree item before base.Configure so it is set for any
        // override that reads it during that call.
        joint = ((item.data as AnimationTrackCellTreeViewItemData).track.animatable as ArticulationJoint);

        base.Configure(item);
        trackName.text = joint.Name;

        // Track target at the selected frame in seconds (frame / FPS), rounded to two places; the
        // callbacks compare new input with it and refresh it after each jog.
        float lastInputedTextFloat = (float)System.Math.Round((animationTrack.GetDriverTarget(AnimationManager.Instance.SelectedFrame / (float)AnimationManager.Instance.selectedAnimationClip.FPS) as MovementDriverTarget).targetMovement, 2);
        movementInputField.Configure(() =>
        {
            if(animationTrack.animatable == null)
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

            // Joint movement is kept in 0 to 1, e.g. 1.2 becomes 1.
            newMovement = Mathf.Clamp(newMovement, 0, 1);

            //jog or not the position
            List<IAnimatableDriverTarget> jogTargets = new List<IAnimatableDriverTarget>();
            jogTargets.Add(new MovementDriverTarget(joint.GetAnimatableDriver(), newMovement));
            Jogger.SendJog(jogTargets);
            EventsManager.Instance.SendEvent(new UIEvent_KeyframeEligableJogBegan(jogTargets));

            lastInputedTextFloat = (float)System.Math.Round((animationTrack.GetDriverTarget(AnimationManager.Instance.SelectedFrame / (float)AnimationManager.Instance.selectedAnimationClip.FPS) as MovementDriverTarget).targetMovement, 2);
        }, () =>
        {
            // Null when there is no keyframe on the selected frame; the fourth callback then has
            // nothing to update.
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

        movementInputField.OnFocusEnd += () =>
        {
            lastInputedTextFloat = (float)System.Math.Round((animationTrack.GetDriverTarget(AnimationManager.Instance.SelectedFrame / (float)AnimationManager.Instance.selectedAnimationClip.FPS) as MovementDriverTarget).targetMovement, 2);
        };


        // Without a motor link there are no subcells to show, so the expand icon is hidden.
        if (joint.motorLink == null)
        {
            expandImageGO.SetActive(false);
        }
        // Both templates start hidden; they serve as sources for the clones made in DrawSubcells.
        siblingJointSubcell.gameObject.SetActive(false);
        motorSubcell.gameObject.SetActive(false);
    }

    /// <summary>
    /// Rebuilds spawnedSubcells from scratch; nothing is added when the joint has no motor link.
    /// </summary>
    protected override void DrawSubcells()
    {
        spawnedSubcells = new List<AnimationTrackBaseSubcell>();
        if (joint.motorLink != null)
        {
            // Activating the template before Instantiate makes the copy start active.
            motorSubcell.gameObject.SetActive(true);
            AnimationTrackMotorSubcell motorCellGO = GameObject.Instantiate(motorSubcell.gameObject, subcellParent).GetComponent<AnimationTrackMotorSubcell>();
            motorCellGO.Configure(joint.motorLink.motor);
            spawnedSubcells.Add(motorCellGO);

            //now for the siblings
            siblingJointSubcell.gameObject.SetActive(false);

            // The sibling template is switched on only around each Instantiate and off again right
            // after, so each clone is active while the template stays hidden. With no siblings,
            // only the motor row exists.
            foreach (ArticulationJoint siblingJoint in joint.GetSiblings())
            {
                siblingJointSubcell.gameObject.SetActive(true);
                AnimationTrackJointSubcell jointCellGO = GameObject.Instantiate(siblingJointSubcell.gameObject, subcellParent).GetComponent<AnimationTrackJointSubcell>();
                jointCellGO.Configure(siblingJoint);
                spawnedSubcells.Add(jointCellGO);
                siblingJointSubcell.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// The movement graph background is hidden in dope and simulate views and shown in graph view.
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

    public override void UpdateValidState(bool animated)
    {
        base.UpdateValidState(animated);

        inputTextParent.SetActive(valid);
    }
}
