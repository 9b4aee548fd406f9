/*
 * Drives the timeline cell for a pose blend track, which has either one axis (Y only) or two (X
 * and Y). Configure reads the blend from the tree item, shows the 1D or 2D layout and wires a
 * number field for each axis in use. Each field reads the track's value at the selected frame,
 * jogs the blend when a new value is typed, and builds its undo state from the keyframe on the
 * matching internal track. The Set* overrides toggle the graph backgrounds for the active layout
 * before the base view change. GetKeyframeYLocalOffset places keyframes of the parent, X and Y
 * tracks at their own row heights.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using TMPro;
using UnityEngine;
using UnityEngine.Events;


public class AnimationTrackCellBlend : AnimationTrackCell
{
    public GameObject parent1D, parent2D;

    public StudioFloatInputField movementInputFieldX;
    public StudioFloatInputField movementInputFieldY1D, movementInputFieldY2D;

    public UnityEngine.UI.Image graphMovementBackgroundX, graphMovementBackgroundY1D, graphMovementBackgroundY2D;

    PoseBlend poseBlend;

    //the keyframe center for the X track
    public RectTransform keyframeCenterX;

    //the keyframe center for the Y track
    public RectTransform keyframeCenterY2D;


    /// <summary>
    /// poseBlend is assigned ahead of base.Configure so it is already set for any override that
    /// reads it during that call; the track's animatable must be a PoseBlend.
    /// </summary>
    public override void Configure(TonicTreeViewItem item)
    {
        poseBlend = ((item.data as AnimationTrackCellTreeViewItemData).track.animatable as PoseBlend);


        base.Configure(item);
        trackName.text = poseBlend.Name;

        // A one-dimensional blend only has a Y field, so the X field is left unconfigured and the
        // cell cannot expand.
        if (poseBlend.blendDimensions == PoseBlend.BlendDimensions.OneDimension)
        {
            parent1D.SetActive(true);
            parent2D.SetActive(false);
            ConfigureInputField(movementInputFieldY1D, true);
            expandImageGO.SetActive(false);
            return;
        }
        else
        {
            
            parent1D.SetActive(false);
            parent2D.SetActive(true);
            ConfigureInputField(movementInputFieldY2D, true);
            ConfigureInputField(movementInputFieldX, false);
            expandImageGO.SetActive(true);
        }
    }

    /// <summary>
    /// Each call makes its own lastInputedTextFloat, so the X and Y fields keep separate cached
    /// values. The cache holds the value last read from the track, rounded to two places, and typed
    /// input is compared with it to skip no-op edits.
    /// </summary>
    private void ConfigureInputField(StudioFloatInputField inputField, bool isY)
    {
        float lastInputedTextFloat = GetValueForLastInput(isY);
        inputField.Configure(() =>
        {
            if (animationTrack.animatable == null)
            {
                return 0;
            }
            lastInputedTextFloat = GetValueForLastInput(isY);
            return lastInputedTextFloat;
        }, (newMovement) =>
        {
            if (animationTrack.animatable == null)
            {
                return;
            }

            // Skips the jog and the event when the entered number matches the cached value, e.g.
            // typing 0.50 over a shown 0.5.
            if (Mathf.Approximately(lastInputedTextFloat, newMovement))
            {
                return;
            }

            // Blend values live in 0 to 1, so 1.3 becomes 1 and -0.2 becomes 0.
            newMovement = Mathf.Clamp(newMovement, 0, 1);

            //jog or not the position
            List<IAnimatableDriverTarget> jogTargets = new List<IAnimatableDriverTarget>();
            // The value is passed in the Y slot for the Y field and the X slot for the X field, and
            // the other slots are null.
            jogTargets.Add(isY
                ? new DimensionalMovementDriverTarget(poseBlend.GetAnimatableDriver(), null, newMovement, null)
                : new DimensionalMovementDriverTarget(poseBlend.GetAnimatableDriver(), newMovement, null, null));
            // The jog keeps the other axis where the blend is now.
            DimensionalMovementDriverTarget current = poseBlend.GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget;
            // The jog carries both axes, while the event below gets jogTargets, which carries only
            // the edited axis.
            Jogger.SendJog(new List<IAnimatableDriverTarget> { new DimensionalMovementDriverTarget(poseBlend.GetAnimatableDriver(),
                isY ? current.targetMovementX : newMovement, isY ? newMovement : current.targetMovementY, null) });
            EventsManager.Instance.SendEvent(new UIEvent_KeyframeEligableJogBegan(jogTargets));

            lastInputedTextFloat = GetValueForLastInput(isY);
        }, () =>
        {
            // The undo state is taken from the keyframe of the internal track matching the edited
            // field.
            DimensionalAnimationTrack dimensionalTrack = animationTrack as DimensionalAnimationTrack;
            // Returns null when the selected frame has no keyframe on that internal track, and the
            // fourth callback then has nothing to update.
            MovementKeyframe movementKeyframe = (isY ? dimensionalTrack.internalTrackY : dimensionalTrack.internalTrackX).GetKeyframeFromFrame(AnimationManager.Instance.SelectedFrame) as MovementKeyframe;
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
        // After editing ends the cache is refreshed, so a later edit is compared against the
        // track's value and not against stale typed text.
        inputField.OnFocusEnd += () =>
        {
            lastInputedTextFloat = GetValueForLastInput(isY);
        };
    }

    /// <summary>
    /// Converts the selected frame to seconds as frame / FPS (frame 45 at 30 FPS is 1.5 s), asks
    /// the track for its target there and rounds the chosen axis to two places; an axis with no
    /// value gives 0.
    /// </summary>
    float GetValueForLastInput(bool isY)
    {
        if (isY)
        {
            return (float)System.Math.Round((animationTrack.GetDriverTarget(AnimationManager.Instance.SelectedFrame / (float)AnimationManager.Instance.selectedAnimationClip.FPS) as DimensionalMovementDriverTarget).targetMovementY.GetValueOrDefault(), 2);
        }
        else
        {
            return (float)System.Math.Round((animationTrack.GetDriverTarget(AnimationManager.Instance.SelectedFrame / (float)AnimationManager.Instance.selectedAnimationClip.FPS) as DimensionalMovementDriverTarget).targetMovementX.GetValueOrDefault(), 2);

        }
    }



    /// <summary>
    /// Dope and simulate views hide the graph backgrounds of whichever layout is active; SetGraph
    /// shows them.
    /// </summary>
    protected override void SetDope()
    {
        if (poseBlend.blendDimensions == PoseBlend.BlendDimensions.TwoDimension)
        {
            graphMovementBackgroundY2D.gameObject.SetActive(false);
            graphMovementBackgroundX.gameObject.SetActive(false);
        }
        else
        {
            graphMovementBackgroundY1D.gameObject.SetActive(false);
        }


        base.SetDope();
    }
    protected override void SetSimulate()
    {
        if (poseBlend.blendDimensions == PoseBlend.BlendDimensions.TwoDimension)
        {
            graphMovementBackgroundY2D.gameObject.SetActive(false);
            graphMovementBackgroundX.gameObject.SetActive(false);
        }
        else
        {
            graphMovementBackgroundY1D.gameObject.SetActive(false);
        }

        base.SetSimulate();
    }
    protected override void SetGraph()
    {
        if (poseBlend.blendDimensions == PoseBlend.BlendDimensions.TwoDimension)
        {
            graphMovementBackgroundY2D.gameObject.SetActive(true);
            graphMovementBackgroundX.gameObject.SetActive(true);
        }
        else
        {
            graphMovementBackgroundY1D.gameObject.SetActive(true);
        }

        base.SetGraph();
    }

    /// <summary>
    /// The blend's own track uses the base offset, the internal X track uses the X center, and any
    /// other track (the Y track) uses the 1D center or the 2D Y center. Each result is the cell's
    /// anchored y plus the center's, e.g. -40 and -12 give -52.
    /// </summary>
    public override float GetKeyframeYLocalOffset(BotAnimationTrack animationTrackForPosition)
    {
        if (animationTrackForPosition == animationTrack)
        {
            return base.GetKeyframeYLocalOffset(animationTrackForPosition);
        }
        else if (animationTrackForPosition == (animationTrack as DimensionalAnimationTrack).internalTrackX)
        {
            return (base.transform as RectTransform).anchoredPosition.y + keyframeCenterX.anchoredPosition.y;
        }
        else
        {
            if (poseBlend.blendDimensions == PoseBlend.BlendDimensions.OneDimension)
            {
                return (base.transform as RectTransform).anchoredPosition.y + keyframeCenter.anchoredPosition.y;
            }
            else
            {
                return (base.transform as RectTransform).anchoredPosition.y + keyframeCenterY2D.anchoredPosition.y;
            }

        }

    }

    /// <summary>
    /// All three field parents follow the valid flag, whichever layout is shown.
    /// </summary>
    public override void UpdateValidState(bool animated)
    {
        base.UpdateValidState(animated);
        movementInputFieldX.transform.parent.gameObject.SetActive(valid);
        movementInputFieldY1D.transform.parent.gameObject.SetActive(valid);
        movementInputFieldY2D.transform.parent.gameObject.SetActive(valid);
    }
}
