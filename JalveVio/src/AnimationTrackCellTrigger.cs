/*
 * Drives the timeline cell for a trigger track: it shows the part's name, hides the expand icon
 * and lets the user add a keyframe.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class AnimationTrackCellTrigger : AnimationTrackCell
{
    [SerializeField]
    GameObject markerSpacer;

    public override void Configure(TonicTreeViewItem item)
    {
        base.Configure(item);
        trackName.text = ((animationTrack.animatable as Part)).Name;

        expandImageGO.SetActive(false);
    }

    public override void HandleAddKeyframeClicked()
    {
        base.HandleAddKeyframeClicked();
        // A keyframe is added only when the selected frame has none, and it is registered for undo
        // with an empty neighbor list.
        if(animationTrack.GetKeyframeFromFrame(AnimationManager.Instance.SelectedFrame) == null)
        {
            BotKeyframe newInsertedKeyframe = new TriggerKeyframe(animationTrack, AnimationManager.Instance.SelectedFrame);
            animationTrack.AddKeyframes(new List<BotKeyframe> { newInsertedKeyframe });

            Dictionary<BotAnimationTrack, List<BotKeyframe>> keyframes = new Dictionary<BotAnimationTrack, List<BotKeyframe>>();
            keyframes.Add(newInsertedKeyframe.animationTrack, new List<BotKeyframe> { newInsertedKeyframe });
            StudioUndo.Instance.RegisterCommandState(new KeyframesAddedCommandState(keyframes, new List<KeyframeInsertionNeighbor>()));  
        }
    }

    /// <summary>
    /// The spacer's visibility is set from isExpanded before base.ToggleExpand runs.
    /// </summary>
    public override void ToggleExpand(bool playTweener)
    {
        markerSpacer.SetActive(!isExpanded);
        base.ToggleExpand(playTweener);
    }
}
