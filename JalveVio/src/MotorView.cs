/*
 * Base view for motor parts. It sizes the motor model and box collider from Size.x, forwards color
 * and movement targets to the MotorViewPrefab, and shows or hides that prefab's slider on mode,
 * pose and track events. The slider opens only for motors with no joint links; on Animate mode or
 * track changes it also needs no animatable in the selected clip obscuring this one. sliderShown
 * remembers an opened slider, so indication states can hide it for a while and ClearIndicatable
 * can restore it. Subclasses must set modelView and boxCollider, which UpdateViewSize uses.
 */
using DG.Tweening;
using TMPro;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.ArticulationView;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.UI;

public class MotorView : PartView
{
    protected BoxCollider boxCollider;

    protected Transform modelView;

    protected MotorViewPrefab motorViewPrefab;

    /// <summary>
    /// Collider size and center at a Size.x of 1; subclasses override them and UpdateViewSize
    /// scales both.
    /// </summary>
    protected virtual Vector3 originalColliderSize => Vector3.one;
    protected virtual Vector3 originalColliderPosition => Vector3.zero;

    private bool sliderShown = false;

    /// <summary>
    /// The pose being edited between the BeginSetTargetPose and EndSetTargetPose events; the slider
    /// canvas checks it to decide whether a slide records an undoable pose change.
    /// </summary>
    public TargetPose targetPoseBeingModified = null;

    public override int GetNumberOfSizeFields()
    {
        return 1;
    }

    public override float GetZoomScale()
    {
        return part.Size.x;
    }

    public override void UpdateColor()
    {
        base.UpdateColor();

        if(motorViewPrefab != null)
        {
            motorViewPrefab.SetColor(part.Color);
        }
    }

    public override void UpdateViewSize()
    {
        base.UpdateViewSize();

        modelView.localScale = new Vector3(part.Size.x, part.Size.x, part.Size.x);
        // For example, a ServoView with a Size.x of 2 gets size (0.4, 0.6, 0.6) and center (0,
        // -0.2, 0).
        boxCollider.size = originalColliderSize * part.Size.x;
        boxCollider.center = originalColliderPosition * part.Size.x;
    }

    public override void SetViewSelected()
    {
        base.SetViewSelected();

        highlight.outlineQuality = HighlightPlus.QualityLevel.Highest;
    }

    public override void SetViewUnselected()
    {
        base.SetViewUnselected();

        highlight.outlineQuality = HighlightPlus.QualityLevel.Fastest;
    }

    /// <summary>
    /// Refreshes an open slider from the motor, then turns the horn only for a
    /// MovementDriverTarget; other target kinds leave the model as it is.
    /// </summary>
    public virtual void UpdateModelMovement(IAnimatableDriverTarget driverTarget)
    {
        if (sliderShown)
        {
            motorViewPrefab.UpdateSliderPosition();
        }

        if (driverTarget is MovementDriverTarget)
        {
            motorViewPrefab.SetMovement((driverTarget as MovementDriverTarget).targetMovement);
        }
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        if (baseEvent is UIEvent_BeginSetTargetPose beginPoseArgs)
        {
            // During pose editing an unlinked motor shows the slider even if a track obscures it,
            // and the pose is stored either way.
            if ((part as Motor).jointLinks.Count == 0)
            {
                motorViewPrefab.ShowMotorSlider(part as Motor);
                sliderShown = true;
            }

            targetPoseBeingModified = beginPoseArgs.targetPose;
        }
        else if(baseEvent is UIEvent_SetModeAnimate)
        {
            if ((part as Motor).jointLinks.Count == 0 && !ObscuringTrackExists())
            {
                motorViewPrefab.ShowMotorSlider(part as Motor);
                sliderShown = true;

            }
        }
        else if (baseEvent is UIEvent_EndSetTargetPose)
        {
            if (sliderShown)
            {
                motorViewPrefab.HideMotorSlider();
                sliderShown = false;

            }

            targetPoseBeingModified = null;
        }
        else if (baseEvent is UIEvent_SetModeConfigure
            || baseEvent is UIEvent_SetModeHardware
            || baseEvent is UIEvent_SetModeMedia
            || baseEvent is UIEvent_SetModeModelSolo)
        {
            if (sliderShown)
            {
                motorViewPrefab.HideMotorSlider();
                sliderShown = false;
            }
        }
        else if (baseEvent is UIEvent_AnimationTrackCreated
            || baseEvent is UIEvent_AnimationTracksRemoved
            || baseEvent is UIEvent_ReadyToDrawBotAnimationClip)
        {
            // Track changes re-check both conditions and hide a shown slider that no longer
            // qualifies.
            if ((part as Motor).jointLinks.Count == 0 && !ObscuringTrackExists())
            {
                motorViewPrefab.ShowMotorSlider(part as Motor);
                sliderShown = true;
            }
            else if (sliderShown)
            {
                motorViewPrefab.HideMotorSlider();
                sliderShown = false;
            }
        }
        else if (baseEvent is UIEvent_MotorHornVisualConfigurationChanged)
        {
            UpdateModelMovement((part as Motor).GetAnimatableDriver().GetCurrentTarget());
        }
    }

    private bool ObscuringTrackExists()
    {
        return AnimationManager.Instance.selectedAnimationClip.GetAnimatableThatObscuresAnimatable(part as IAnimatable) != null;
    }

    public override void SetValidIndicatable()
    {
        base.SetValidIndicatable();

        // Hides the slider but keeps sliderShown set, so ClearIndicatable can reopen it.
        if (sliderShown)
        {
            motorViewPrefab.HideMotorSlider();
        }
    }

    public override void SetInvalidIndicatable()
    {
        base.SetInvalidIndicatable();

        if (sliderShown)
        {
            motorViewPrefab.HideMotorSlider();
        }
    }

    public override void ClearIndicatable(bool isIndicated)
    {
        base.ClearIndicatable(isIndicated);

        if (sliderShown)
        {
            motorViewPrefab.ShowMotorSlider(part as Motor);
        }
    }

    public override bool CanBeSelectedWhileAnimating()
    {
        return true;
    }

    /// <summary>
    /// The subclass must have placed the model first, since the MotorViewPrefab is looked up among
    /// the children and then posed at the motor's current target.
    /// </summary>
    public override void Configure(PartSpawnArguments arguments)
    {
        base.Configure(arguments);

        motorViewPrefab = GetComponentInChildren<MotorViewPrefab>();
        motorViewPrefab.Configure(part as Motor);

        UpdateModelMovement((part as Motor).GetAnimatableDriver().GetCurrentTarget());
    }
}
