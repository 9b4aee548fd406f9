/*
 * Shows an audio keyframe as a bar whose width covers the audio's playback length and whose height
 * follows its track's expanded state. Configure runs the base setup, applies the current expansion
 * and draws the bar. UpdatePosition redraws and reapplies the stored expansion, because
 * SetExpanded derives the y position from the stored target position. Drags start with the flag
 * set to true and a value of 0, instead of the base class's per-type value.
 */
using DG.Tweening;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AnimationKeyframeViewAudio : AnimationKeyframeView
{
    public TimeStampView timeStampView;
    public AnimationTracksView tracksView;

    public WaveformImageView waveformImageView;

    public float startSizeY;
    public float expandedSizeY;
    /// <summary>
    /// Last state applied by SetExpanded, reused when UpdatePosition lays the view out again.
    /// </summary>
    private bool isExpanded;

    public override void Configure(BotKeyframe keyFrame)
    {
        base.Configure(keyFrame);
        SetExpanded(tracksView.GetExpandedTracks().Contains(keyFrame.animationTrack));
        DrawAudioView();
    }

    public void DrawAudioView()
    {
        //find the default length from the keyframe length
        float maxPlaytime = (keyframe as AudioKeyframe).length;

        // An audio effector in error gets zero playtime, so the bar collapses to the keyframe's
        // start.
        if ((keyframe.animationTrack.GetAnimatableDriver().GetAnimatable() as BotAudioEffector).hasError)
        {
            maxPlaytime = 0f;
        }

        float startX = timeStampView.GetRectTransformPositionFromFrame(keyframe.Frame);
        // A playtime in seconds rather than an x position; it is converted on the next line.
        float endX = (float)keyframe.Frame / keyframe.animationTrack.parentClip.FPS + maxPlaytime;

        float defaultX = timeStampView.GetRectTransformPositionFromPlaytime(endX, true);

        //alter if it overlaps the next clip
        BotKeyframe nextKeyframe = keyframe.animationTrack.GetKeyframeAfterKeyframe(keyframe);
        int fps = keyframe.animationTrack.parentClip.FPS;
        float selfEndPlaytime = (float)keyframe.Frame / fps + maxPlaytime;
        // Example at 30 fps: keyframe at frame 30 with length 2.5 ends at 3.5 s. If the next
        // keyframe is at frame 90 (3.0 s), the overlap is -0.5, so the bar stops at the next
        // keyframe. If there is no next keyframe and the clip is 100 frames (3.33 s), the bar is
        // cut at the clip end.
        if (nextKeyframe != null)
        {
            float overlapPlaytime = (float)nextKeyframe.Frame / fps - selfEndPlaytime;
            if (overlapPlaytime < 0)
            {
                defaultX = timeStampView.GetRectTransformPositionFromFrame(nextKeyframe.Frame);
            }
        } else //if it extends past the end of the clip, alter it
        {
            if(selfEndPlaytime > (float)keyframe.animationTrack.parentClip.durationInFrames / fps)
            {
                defaultX = timeStampView.GetRectTransformPositionFromPlaytime((float)keyframe.animationTrack.parentClip.durationInFrames / fps, true);
            }
            
        }

        float width = defaultX - startX;

        (this.transform as RectTransform).sizeDelta = new Vector2(width, (this.transform as RectTransform).sizeDelta.y);

        //draw the waveform render
        if(!(keyframe.animationTrack.animatable as BotAudioEffector).hasError)
        {
            // The waveform is set only when the effector has no error, matching the zero width
            // used in that case.
            waveformImageView.SetData((keyframe.animationTrack.animatable as BotAudioEffector).audioClip, keyframe as AudioKeyframe);
        }
        
    }

    public override void UpdatePosition(Vector2 targetAnchoredPosition)
    {
        base.UpdatePosition(targetAnchoredPosition);
        DrawAudioView();

        SetExpanded(isExpanded);
    }

    public override void OnBeginDrag(PointerEventData eventData)
    {
        //find where the drag started
        Vector2 localMousePosition;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(container, eventData.position, null, out localMousePosition);

        // true and 0 replace the base class's value lookup for this keyframe type.
        KeyframeDragHandler.Instance.HandleDragStart(localMousePosition, true, keyframe.Frame, 0);
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        if(baseEvent is UIEvent_AnimationTrackExpansionChanged expnasionChangedEvent)
        {
            // Expansion events for other tracks are ignored.
            if(expnasionChangedEvent.targetTrack == keyframe.animationTrack)
            {
                SetExpanded(expnasionChangedEvent.isExpanded);
            }
        }
    }

    public void SetExpanded(bool isExpanded)
    {
        float height = startSizeY;
        float anchorY = targetAnchoredPosition.y;
        if (isExpanded)
        {
            height = expandedSizeY;
            // Expanded views move down by half the extra height. Example: startSizeY 20,
            // expandedSizeY 60, target y -100 gives y -120.
            anchorY = targetAnchoredPosition.y - ((float)(expandedSizeY - startSizeY) / 2f);
        }

        (this.transform as RectTransform).sizeDelta = new Vector2((this.transform as RectTransform).sizeDelta.x, height);

        Vector2 pos = (this.transform as RectTransform).anchoredPosition;
        pos.y = anchorY;
        (this.transform as RectTransform).anchoredPosition = pos;

        this.isExpanded = isExpanded;
    }
}
