/*
 * Applies an API request to change the selected clip, the playhead time and whether playback runs.
 * Choosing a different clip hands the time (milliseconds converted to seconds) and the play flag
 * to the clip selection. Otherwise a target time becomes a set-playtime event marked as
 * API-called, and a bare play or stop flag goes straight to the animation player.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

public class AnimationStateChangeRequest : IAPIRequestAction
{
    public BotAnimationClip targetClip;
    public bool? shouldPlay;
    public long? targetTimeInMS;

    public void Excecute()
    {
        bool selectClip = targetClip != null;
        // Asking for the clip that is already selected counts as no clip change, so the time and
        // play fields go through the same-clip branch.
        if (selectClip && targetClip == AnimationManager.Instance.selectedAnimationClip)
        {
            selectClip = false;
        }

        bool hasTargetTime = targetTimeInMS != null;

        bool hasPlayStop = shouldPlay != null;

        if (selectClip)
        {
            if (hasTargetTime)
            {
                if (hasPlayStop && (bool)shouldPlay)
                {
                    AnimationManager.Instance.SelectAnimationClip(targetClip, (float)targetTimeInMS / 1000, true);
                }
                else
                {
                    AnimationManager.Instance.SelectAnimationClip(targetClip, (float)targetTimeInMS / 1000, false);
                }
            }
            else
            {
                if (hasPlayStop && (bool)shouldPlay)
                {
                    AnimationManager.Instance.SelectAnimationClip(targetClip, null, true);
                }
                else
                {
                    AnimationManager.Instance.SelectAnimationClip(targetClip, null, false);
                }
            }
        }
        else
        {
            if (hasTargetTime)
            {
                // Example: 2500 ms becomes 2.5 seconds, and playOnComplete starts play after the
                // jog finishes only when shouldPlay is true.
                UIEvent_AttemptSetPlaytime setPlaytime = new UIEvent_AttemptSetPlaytime((float)targetTimeInMS / 1000, true);
                setPlaytime.playAudioPreview = false;
                setPlaytime.playOnComplete = hasPlayStop && (bool)shouldPlay;
                setPlaytime.isAPICalled = true;
                EventsManager.Instance.SendEvent(setPlaytime);
            }
            else if (hasPlayStop)
            {
                if ((bool)shouldPlay)
                {
                    AnimationManager.Instance.animationPlayer.StartPlay();
                }
                else
                {
                    AnimationManager.Instance.animationPlayer.StopPlay();
                }
            }
        }
    }
}
