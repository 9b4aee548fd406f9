using UnityEngine;
using UnityEngine.UI;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using DG.Tweening;
using JalveVio.Core.UI;
using System.Collections.Generic;

/// <summary>
/// Specializes the track row for audio tracks. The name comes from the effector's media path, the
/// mute toggle is kept in step with the track's muted flag, row height switches between two sizes
/// on expand, and a whole-length audio keyframe is added when none exists at the selected frame.
/// </summary>
public class AnimationTrackCellAudio : AnimationTrackCell
{
    public LayoutElement layoutElement;
    public float startSize;
    public float expandedSize;

    public JalveVio.Core.UI.JalveVioToggle muteToggle;

    public override void Configure(TonicTreeViewItem item)
    {
        base.Configure(item);

        trackName.text = (animationTrack.animatable as BotAudioEffector).mediaPath.GetName(false);
        layoutElement.minHeight = startSize;
        // The toggle shows "on" for audible, so it holds the inverse of muted.
        muteToggle.SetState(!(animationTrack as AudioAnimationTrack).muted, false);
    }

    public override void HandleAddKeyframeClicked()
    {
        base.HandleAddKeyframeClicked();
        // Checked again after the base call, so a keyframe the base already inserted is not
        // duplicated.
        if (animationTrack.GetKeyframeFromFrame(AnimationManager.Instance.SelectedFrame) == null)
        {
            // The keyframe spans the effector's full length, starting at the selected frame.
            BotKeyframe newKeyframe = new AudioKeyframe(animationTrack, AnimationManager.Instance.SelectedFrame, (animationTrack.animatable as BotAudioEffector).length);

            animationTrack.AddKeyframes(new List<BotKeyframe>() { newKeyframe });
            Dictionary<BotAnimationTrack, List<BotKeyframe>> tracksAndKeyframesToAddToThem = new Dictionary<BotAnimationTrack, List<BotKeyframe>>();
            tracksAndKeyframesToAddToThem.Add(newKeyframe.animationTrack, new List<BotKeyframe>() { newKeyframe });

            // Recorded for undo with no neighbors, since the keyframe is added directly rather
            // than inserted between others.
            KeyframesAddedCommandState commandState = new KeyframesAddedCommandState(tracksAndKeyframesToAddToThem, new List<KeyframeInsertionNeighbor>());
            StudioUndo.Instance.RegisterCommandState(commandState);
        }
    }

    public override void ToggleExpand(bool playTweener)
    {
        // Reads isExpanded before the base flips it: an expanded row shrinks to startSize, a
        // collapsed one grows to expandedSize, and the base then rebuilds the layout with the new
        // height.
        if (isExpanded)
        {
            layoutElement.minHeight = startSize;
        }
        else
        {
            layoutElement.minHeight = expandedSize;
        }
        base.ToggleExpand(playTweener);
    }

    public void ToggleMute(bool toggleIsOn)
    {
        (animationTrack as AudioAnimationTrack).SetMute(!toggleIsOn);
    }
}
