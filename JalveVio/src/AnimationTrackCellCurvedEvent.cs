/*
 * Drives the timeline cell for a curved-movement track with one number field. The field shows the
 * track's target at the selected frame (frame / FPS seconds, rounded to two places), jogs the part
 * when a different value is entered, and builds an undo state from the keyframe on the selected
 * frame. The Set* overrides show the graph background only in graph view.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AnimationTrackCellCurvedEvent : AnimationTrackCell
{

    public StudioFloatInputField movementInputField;

    public Image graphMovementBackground;

    [SerializeField]
    GameObject markerSpacer;
    public GameObject inputTextParent;

    public override void Configure(TonicTreeViewItem item)
    {
        base.Configure(item);
        trackName.text = ((animationTrack.animatable as Part)).Name;

        // Cached value of the track at the selected frame, shared by all the field callbacks; new
        // input is compared against it, e.g. 0.4567 caches as 0.46.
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

            // Skips re-jogging when the entered number equals the cached one.
            if (Mathf.Approximately(lastInputedTextFloat, newMovement))
            {
                return;
            }

            //jog or not the position
            List<IAnimatableDriverTarget> jogTargets = new List<IAnimatableDriverTarget>();
            // No clamp is applied here, so the typed value goes to the jog as entered.
            jogTargets.Add(new MovementDriverTarget(animationTrack.animatable.GetAnimatableDriver(), newMovement));
            Jogger.SendJog(jogTargets);
            EventsManager.Instance.SendEvent(new UIEvent_KeyframeEligableJogBegan(jogTargets));

            lastInputedTextFloat = (float)System.Math.Round((animationTrack.GetDriverTarget(AnimationManager.Instance.SelectedFrame / (float)AnimationManager.Instance.selectedAnimationClip.FPS) as MovementDriverTarget).targetMovement, 2);
        }, () =>
        {
            // Null when no keyframe sits on the selected frame, so the fourth callback has no
            // state to update.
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

        // Refreshes the cache when editing ends, so later input is compared against the track's
        // value.
        movementInputField.OnFocusEnd += () =>
        {
            lastInputedTextFloat = (float)System.Math.Round((animationTrack.GetDriverTarget(AnimationManager.Instance.SelectedFrame / (float)AnimationManager.Instance.selectedAnimationClip.FPS) as MovementDriverTarget).targetMovement, 2);
        };

        expandImageGO.SetActive(false);
    }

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
    /// isExpanded is read before base.ToggleExpand, so the spacer is shown when the cell was
    /// collapsed at the time of the call.
    /// </summary>
    public override void ToggleExpand(bool playTweener)
    {
        markerSpacer.SetActive(!isExpanded);
        base.ToggleExpand(playTweener);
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
