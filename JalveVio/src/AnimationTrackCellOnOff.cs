/*
 * Drives the timeline cell for an on/off track with a toggle. Update polls the driver's current
 * target and syncs the toggle to it. HandleToggleClick jogs the new state and records an undo step
 * when a keyframe sits on the selected frame. HandleAddKeyframeClicked inserts a keyframe holding
 * the current state when the frame is empty.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;using UnityEngine.UI;

public class AnimationTrackCellOnOff : AnimationTrackCell
{
    [SerializeField]
    private JalveVioToggle onOffToggle;

    [SerializeField]
    GameObject markerSpacer;
    public GameObject toggleParent;

    public override void Configure(TonicTreeViewItem item)
    {
        base.Configure(item);
        trackName.text = ((animationTrack.animatable as Part)).Name;

        onOffToggle.SetState(((animationTrack.GetAnimatableDriver().GetCurrentTarget() as OnOffDriverTarget).on), false);

        expandImageGO.SetActive(false);
    }

    public override void HandleAddKeyframeClicked()
    {
        base.HandleAddKeyframeClicked();

        // Only an empty frame gets a keyframe; it stores the driver's current on state and is
        // registered for undo with no insertion neighbors.
        if (animationTrack.GetKeyframeFromFrame(AnimationManager.Instance.SelectedFrame) == null)
        {

            BotKeyframe newInsertedKeyframe = new OnOffKeyframe(animationTrack, AnimationManager.Instance.SelectedFrame, (animationTrack.GetAnimatableDriver().GetCurrentTarget() as OnOffDriverTarget).on);
            animationTrack.AddKeyframes(new List<BotKeyframe> { newInsertedKeyframe });

            Dictionary<BotAnimationTrack, List<BotKeyframe>> keyframes = new Dictionary<BotAnimationTrack, List<BotKeyframe>>();
            keyframes.Add(newInsertedKeyframe.animationTrack, new List<BotKeyframe> { newInsertedKeyframe });
            StudioUndo.Instance.RegisterCommandState(new KeyframesAddedCommandState(keyframes, new List<KeyframeInsertionNeighbor>()));  
        }
    }

    /// <summary>
    /// Polls every frame and only calls SetState when the toggle and the driver disagree; it is
    /// declared with new, so it is not an override.
    /// </summary>
    public new void Update()
    {
        if (onOffToggle.isOn != (animationTrack.GetAnimatableDriver().GetCurrentTarget() as OnOffDriverTarget).on)
        {
            onOffToggle.SetState(((animationTrack.GetAnimatableDriver().GetCurrentTarget() as OnOffDriverTarget).on), true);
        }
    }

    public void HandleToggleClick(bool on)
    {
        // The keyframe's state is captured before the jog and recaptured after it, so the undo
        // step holds both sides of the change; without a keyframe on the frame no undo step is
        // registered.
        OnOffKeyframeEditedCommandState commandState = null;
        BotKeyframe currentKeyframe = animationTrack.GetKeyframeFromFrame(AnimationManager.Instance.SelectedFrame);
        if (currentKeyframe is OnOffKeyframe)
        {
            commandState = new OnOffKeyframeEditedCommandState(currentKeyframe as OnOffKeyframe);
        }

        List<IAnimatableDriverTarget> jogTargets = new List<IAnimatableDriverTarget>();
        jogTargets.Add(new OnOffDriverTarget(animationTrack.animatable.GetAnimatableDriver(), on));
        Jogger.SendJog(jogTargets);
        EventsManager.Instance.SendEvent(new UIEvent_KeyframeEligableJogBegan(jogTargets));

        if (commandState != null)
        {
            commandState.Recapture();
            StudioUndo.Instance.RegisterCommandState(commandState);
        }
    }

    /// <summary>
    /// isExpanded is read before base.ToggleExpand, so the spacer reflects the state at the moment
    /// of the call.
    /// </summary>
    public override void ToggleExpand(bool playTweener)
    {
        markerSpacer.SetActive(!isExpanded);
        base.ToggleExpand(playTweener);
    }

    public override void UpdateValidState(bool animated)
    {
        base.UpdateValidState(animated);

        toggleParent.SetActive(valid);
    }
}
