using BotTangoSerial;
using System;
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using static MovementManager;

/// <summary>
/// Frame and millisecond conversions always use the FPS of the currently selected clip, so results
/// change when another clip is selected.
/// </summary>
public static class AnimationTimeUtils
{
    public static int PlaytimeToFrame(float playtime)
    {
        // Zero and negative playtimes clamp to frame 0; positive ones round to the nearest frame,
        // e.g. 1.02s at 30 FPS gives frame 31.
        if (playtime <= 0)
        {
            return 0;
        }

        return Mathf.RoundToInt(AnimationManager.Instance.selectedAnimationClip.FPS * playtime);
    }

    public static long FrameToMS(int frame)
    {
        // Truncates toward zero when converting, e.g. frame 45 at 30 FPS gives 1500 ms and frame 1
        // at 30 FPS gives 33 ms.
        return Convert.ToInt64((((float)frame) / (float)AnimationManager.Instance.selectedAnimationClip.FPS) * 1000f);
    }
}

/// <summary>
/// Plays the current selected animation,
/// keeping track of the current "time" or "frame" in the animation
/// </summary>
public class AnimationPlayer : IEventResponder
{

    /// <summary>
    /// The animation frame/time we want to start the animation from
    /// (our current scrub position)
    /// </summary>
    public int selectedFrame
    {
        get;
        private set;
    }

    /// <summary>
    /// The frame we are using as our "work area" start
    /// </summary>
    public int workAreaStart;

    /// <summary>
    /// The frame we are using as our "work area" end, exclusive
    /// </summary>
    public int workAreaEnd;

    /// <summary>
    /// True if the playback is actively playing. Use these functions to adjust.
    /// </summary>
    public bool Playing
    {
        get
        {
            return scrubState == ScrubState.Playing;
        }
    }

    public bool PrePlayJogging
    {
        get
        {
            return scrubState == ScrubState.PrePlayJog;
        }
    }

    private int playStartedFrame;

    /// <summary>
    /// While playing the animation, our last expressed current time through the animation playback
    /// relative to start of the animation as time 0
    /// </summary>
    private float? lastExpressedPlaytime;

    /// <summary>
    /// The playtime our clip is currently being "frame set" unlocked jogged from
    /// </summary>
    private float frameSetJogStartPlaytime;

    /// <summary>
    /// The playtime our clip is currently being "frame set" unlocked jogged to
    /// </summary>
    private float frameSetJogEndPlaytime;

    /// <summary>
    /// The amount of time our current "frame set" unlocked jog will take
    /// </summary>
    private float frameSetJogDuration;

    /// <summary>
    /// A value between 0 and 1 - how far along the play progress is (go nowhere->at the new frame)
    /// </summary>
    private float frameSetJogNormalizedCompletion;

    /// <summary>
    /// got some annoying recursion
    /// </summary>
    private bool supressInterruptedJogToCurrent;

    /// <summary>
    /// if true, will calculate the trajectory from the point the jog was when it was interrupted
    /// </summary>
    private bool calcuateTimeFromInterrupt;

    /// <summary>
    /// Prior to playing, will trim the clip to instead be this range when we play. 
    /// Used just to get a bit more smoothness for jog play starts out of "MoveToStart" values
    /// </summary>
    private float? minTimeRangeToSupress;

    /// <summary>
    /// Prior to playing, will trim the clip to instead be this range when we play. 
    /// Used just to get a bit more smoothness for jog play starts out of "MoveToStart" values
    /// </summary>
    private float? maxTimeRangeToSupress;

    private List<IAnimatable> animatablesToSupressInJog = new List<IAnimatable>();

    /// <summary>
    /// The clip that was played when we started playing
    /// </summary>
    private BotAnimationClip playExcecutedClip;

    private ScrubState scrubState;
    private bool scrubMouseIsDown;
    private int? lockedScrubOriginFrame;

    /// <summary>
    /// Called when created. Does basic set up.
    /// </summary>
    public void Init()
    {
        selectedFrame = 0;
        scrubState = ScrubState.None;
        scrubMouseIsDown = false;
        EventsManager.Instance.RegisterResponder(this, true);
    }

    /// <summary>
    /// Called when all animation is being cleared.
    /// </summary>
    public void Clear()
    {
        selectedFrame = 0;
        scrubState = ScrubState.None;
        scrubMouseIsDown = false;
    }

    /// <summary>
    /// Request all parts jog to the target playtime. Will overwrite anything that's going on in the jog chamber.
    /// </summary>
    /// <param name="targetPlayTime">the playtime to jog to</param>
    /// <param name="instant">Even if explicitly set to false, some actions might instantly change the playtime</param>
    /// <param name="curved">Whether this jog should be executed as a "curved" jog. The curvature/shape depends on the jog action itself</param>
    /// <param name="previousFrame">Used with frame locking to store the frame for richer callbacks</param>
    /// <param name="onComplete">Any callback to be called when we are done interacting with IK chains/setting positions</param>
    /// <param name="onUpdate">Any callback to be called when we are updating with IK chains/setting positions</param>
    private void JogToPlayTime(float targetPlayTime, bool instant, bool curved, int previousFrame, Action<bool> onComplete = null, Action<float> onUpdate = null)
    {
        // Targets past the end of the clip are clamped to its duration, so a jog never asks for a
        // time the clip lacks.
        if (targetPlayTime > AnimationManager.Instance.selectedAnimationClip.DurationInSeconds)
            targetPlayTime = AnimationManager.Instance.selectedAnimationClip.DurationInSeconds;

        List<IAnimatableDriverTarget> targetsForTime = GetClip().GetTargetsForPlaytime(targetPlayTime);

        List<IAnimatableDriverTarget> finalTargets = new List<IAnimatableDriverTarget>();
        // While scrubbing, a trigger that already fired is not fired again for the rest of the
        // frame it fired in, so dragging within that frame does not retrigger it.
        if (scrubState == ScrubState.FreeScrub || scrubState == ScrubState.LockedScrub)
        {
            // Leaving the suppression window clears it, so the next frame's triggers can fire once
            // again.
            if (minTimeRangeToSupress != null && maxTimeRangeToSupress != null
                && (targetPlayTime < minTimeRangeToSupress || targetPlayTime > maxTimeRangeToSupress))
            {

                minTimeRangeToSupress = null;
                maxTimeRangeToSupress = null;
                animatablesToSupressInJog = new List<IAnimatable>();
            }

            foreach (var animatableTarget in targetsForTime)
            {
                if (!animatablesToSupressInJog.Contains(animatableTarget.GetAnimatableDriver().GetAnimatable()))
                {
                    finalTargets.Add(animatableTarget);

                    if (animatableTarget is TriggerDriverTarget)
                    {
                        animatablesToSupressInJog.Add(animatableTarget.GetAnimatableDriver().GetAnimatable());

                        if (minTimeRangeToSupress == null && maxTimeRangeToSupress == null)
                        {
                            // The window spans the whole frame holding the target, e.g. 1.02s at
                            // 30 FPS floors to frame 30, giving 1.0s to about 1.033s.
                            float playtimeFrame = Mathf.FloorToInt(targetPlayTime * GetFPS());

                            minTimeRangeToSupress = playtimeFrame / GetFPS();
                            maxTimeRangeToSupress = minTimeRangeToSupress + (1f / GetFPS());
                        }
                    }
                }
            }

        }
        else
        {
            finalTargets = targetsForTime;
        }

        // Each animatable is listed once even when several of its targets apply, so the home-jog
        // parameters are built without duplicates.
        List<IAnimatable> animatables_jog = new List<IAnimatable>();
        foreach (IAnimatableDriverTarget target in finalTargets)
        {
            if (!animatables_jog.Contains(target.GetAnimatableDriver().GetAnimatable()))
                animatables_jog.Add(target.GetAnimatableDriver().GetAnimatable());
        }

        var jogParams = PartDepot.Instance.GetJogToHomeParams(animatables_jog);
        jogParams.targets.AddRange(finalTargets);


        List<IKChain> allIKChains = PartDepot.Instance.GetParts<IKChain>();
        // Both callbacks refresh every IK chain view so chain visuals follow the parts during and
        // after the jog; any callbacks passed in still run alongside these.
        onUpdate += (f) =>
        {
            foreach (IKChain ikChain in allIKChains)
            {
                ((IKChainView)ikChain.partView).UpdatePositionToTarget();
            }
        };

        onComplete += (complete) =>
        {
            foreach (IKChain ikChain in allIKChains)
            {
                ((IKChainView)ikChain.partView).UpdatePositionToTarget();
            }
        };

        jogParams.instant = instant;
        jogParams.curved = curved;
        jogParams.onComplete = onComplete;
        jogParams.onUpdate = onUpdate;
        Jogger.SendJog(jogParams);

        // Instant jogs are not tracked because they cannot be interrupted partway; non-instant
        // ones record start, end and duration so an interruption can work out how far the jog got.
        if (!instant)
        {

            // The duration is read back from the sequence the jog just started; with no sequence
            // it is 0, and progress can then not be derived from it.
            frameSetJogDuration = MovementManager.Instance.inProgressSequence == null ? 0 : MovementManager.Instance.inProgressSequence.GetDurration();
            frameSetJogEndPlaytime = targetPlayTime;

            // Start time comes from previousFrame rather than the selected frame, since the
            // selection has usually already moved to the target.
            frameSetJogStartPlaytime = (float)previousFrame / (float)AnimationManager.Instance.selectedAnimationClip.FPS;
            frameSetJogNormalizedCompletion = 0;
        }
    }

    /// <summary>
    /// If we aren't playing, move to the currently selected playtime.
    /// </summary>
    /// <param name="instant">Even if explicitly set to false, some actions might instantly change the playtime</param>
    /// <param name="curved">Whether this jog should be executed as a "curved" jog. The curvature/shape depends on the jog action itself</param>
    /// <param name="onComplete">Any callback to be called when we are done interacting with IK chains/setting positions</param>
    public void JogToCurrentPlaytime(bool instant, bool curved, Action<bool> onComplete = null)
    {
        float playtime = ((float)selectedFrame / (float)GetFPS());

        //if we have something still in progress, clear it out faster than a jog
        if (MovementManager.Instance.inProgressSequence != null)
        {
            JogToPlayTime(playtime, false, true, selectedFrame, onComplete);
        }
        else
        {
            JogToPlayTime(playtime, instant, curved, selectedFrame, onComplete);
        }

    }

    /// <summary>
    /// When the user (or API) attempt to set a new playhead playtime
    /// </summary>
    /// <param name="baseEvent"></param>
    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_AttemptSetPlaytime playTimeEvent)
        {
            // Any new playhead request first cancels playback or a pre-play jog so they do not
            // fight the new jog.
            if (scrubState == ScrubState.Playing)
            {
                StopPlay();
            }
            else if (scrubState == ScrubState.PrePlayJog)
            {
                MovementManager.Instance.Stop();
                scrubState = ScrubState.None;
            }

            //if this isn't a user input or API drag frame attempt to the same frame, cut it out
            if (playTimeEvent.usePlaytime || playTimeEvent.frame != selectedFrame)
            {
                bool serialHasActiveBoard = false;

                // Boards still handshaking, timed out or resetting count as active, so only a
                // fully absent board puts this into simulation mode with instant jogs.
                foreach (var controller in SerialCommsManager.Instance.GetAllControllers())
                {
                    SerialControllerStatus status = SerialCommsManager.Instance.controllerMetaData[controller].Status;
                    if (status == SerialControllerStatus.Connected || status == SerialControllerStatus.WaitingForHandshake || status == SerialControllerStatus.HandshakeTimedOut || status == SerialControllerStatus.Resetting)
                    {
                        serialHasActiveBoard = true;
                        break;
                    }
                }

                bool simulationModeOn = !serialHasActiveBoard;

                int previousFrame = selectedFrame;

                // During a drag every jog is measured from the frame where the drag began, so
                // interrupted-jog interpolation starts from the same origin.
                if (playTimeEvent.isScrubDrag)
                {
                    scrubMouseIsDown = true;
                    if (lockedScrubOriginFrame != null)
                    {
                        previousFrame = (int)lockedScrubOriginFrame;
                    }
                    else
                    {
                        lockedScrubOriginFrame = previousFrame;
                    }
                }

                // The frame is rounded from the requested playtime, while the jog itself uses the
                // unrounded playtime.
                int playFrame = Mathf.RoundToInt(playTimeEvent.playtime * GetFPS());
                this.selectedFrame = playFrame;
                EventsManager.Instance.SendEvent(new UIEvent_AnimationFrameSelectionChanged());

                //if API disable the "curve" in the jog
                //never use curves in simulation mode
                if (playTimeEvent.isAPICalled)
                {
                    Action<bool> callback = null;
                    if (playTimeEvent.playOnComplete)
                    {
                        callback = (jogCompleted) =>
                        {
                            if (jogCompleted)
                            {
                                StartPlay();
                            }
                        };
                    }
                    // API jogs are instant in simulation mode; playback only starts if the jog
                    // finishes rather than being interrupted.
                    JogToPlayTime(playTimeEvent.playtime, simulationModeOn, true, previousFrame, callback);
                    //while we are moving towards the new frame, handle the scrub lock
                    float jogDurration = 0;
                    if (!simulationModeOn)
                    {
                        jogDurration = MovementManager.Instance.inProgressSequence == null ? 0 : MovementManager.Instance.inProgressSequence.GetDurration();
                    }
                    if (jogDurration > 0)
                    {
                        // Jogs of 100 ms or less still lock the scrub but show no lock in the UI.
                        if (jogDurration > .1f)//at least 100ms to be worth it
                        {
                            EventsManager.Instance.SendEvent(new UIEvent_ScrubLock(jogDurration, previousFrame, selectedFrame));
                        }
                        scrubState = ScrubState.LockedScrub;
                    }
                    else if (scrubState != ScrubState.Playing && scrubState != ScrubState.PrePlayJog)
                    {
                        //nothing to jog to - likely a null sequence
                        scrubState = ScrubState.None;
                    }
                }
                else if (scrubState == ScrubState.FreeScrub)
                {
                    JogToPlayTime(playTimeEvent.playtime, true, false, previousFrame);
                }
                //if the current clip is empty, we just select the frame
                else if (GetClip().GetAllKeyframes().Count > 0)
                {
                    // Stopping the current movement would otherwise make its interrupt handler jog
                    // back to the selected frame, fighting the jog begun below.
                    supressInterruptedJogToCurrent = true;
                    MovementManager.Instance.Stop();
                    Action<float> onUpdate = null;
                    if (!simulationModeOn)
                    {
                        onUpdate = UpdateFrameSetJog;
                    }
                    JogToPlayTime(playTimeEvent.playtime, simulationModeOn, true, previousFrame, EndLockedScrubJog, onUpdate);
                    supressInterruptedJogToCurrent = false;

                    float jogDurration = MovementManager.Instance.inProgressSequence == null ? 0 : MovementManager.Instance.inProgressSequence.GetDurration();
                    if (jogDurration > 0)
                    {
                        if (jogDurration >= 0.1f)//at least 100ms to be worth it
                        {
                            EventsManager.Instance.SendEvent(new UIEvent_ScrubLock(jogDurration, previousFrame, selectedFrame));
                        }
                        scrubState = ScrubState.LockedScrub;
                    }
                    else
                    {
                        //nothing to jog to - likely a null sequence
                        scrubState = ScrubState.FreeScrub;
                    }

                }
                else
                {
                    // With an empty clip the frame is set instantly; a drag continues as a free
                    // scrub.
                    JogToPlayTime(playTimeEvent.playtime, true, false, previousFrame);
                    if (playTimeEvent.isScrubDrag)
                    {
                        scrubState = ScrubState.FreeScrub;
                    }
                    else
                    {
                        scrubState = ScrubState.None;
                    }
                }

                //Play audio preview if we want and there is a clip at this time.
                if (playTimeEvent.playAudioPreview)
                {
                    // Every audio track that has a target at this playtime plays its own scrub
                    // preview.
                    foreach (var track in GetClip().animationTracks)
                    {
                        if (track is AudioAnimationTrack)
                        {
                            IAnimatableDriverTarget target = (track as AudioAnimationTrack).GetDriverTarget(playTimeEvent.playtime);

                            if (target != null)
                            {
                                AudioManager.Instance.PlayScrubPreview(target);
                            }
                        }
                    }
                }
            }
        }
        else if (baseEvent is UIEvent_ScrubDragEnded)
        {
            scrubMouseIsDown = false;
            if (scrubState == ScrubState.FreeScrub)
            {
                scrubState = ScrubState.None;
            }
            // A locked scrub keeps its origin frame until its jog ends, even after the mouse is
            // released.
            if (scrubState != ScrubState.LockedScrub)
            {
                lockedScrubOriginFrame = null;
            }

            // Trigger suppression only applies within one drag, so it is reset when the drag ends.
            animatablesToSupressInJog = new List<IAnimatable>();
            minTimeRangeToSupress = null;
            maxTimeRangeToSupress = null;
        }
        else if (baseEvent is UIEvent_AnimationKeyframesChanged)
        {
            StopPlay();
        }
        else if (baseEvent is UIEvent_BotAnimationClipSelected clipSelected)
        {
            StopPlay();

            //trying to avoid 0 length timelines
            if (workAreaEnd == workAreaStart || workAreaEnd > clipSelected.selectedClip.durationInFrames)
            {
                workAreaEnd = clipSelected.selectedClip.durationInFrames;
            }
        }
        else if (baseEvent is UIEvent_NewProjectLoaded || baseEvent is UIEvent_FileOpened)
        {
            // Opening a project resets the work area to the full selected clip.
            workAreaStart = 0;
            workAreaEnd = AnimationManager.Instance.selectedAnimationClip.durationInFrames;

            animatablesToSupressInJog = new List<IAnimatable>();
            minTimeRangeToSupress = null;
            maxTimeRangeToSupress = null;
        }
    }

    private BotAnimationClip GetClip()
    {
        return AnimationManager.Instance.selectedAnimationClip;
    }

    private int GetFPS()
    {
        return GetClip().FPS;
    }

    private void EndLockedScrubJog(bool didFinish)
    {
        if (didFinish)
        {
            EventsManager.Instance.SendEvent(new UIEvent_ScrubLockEnded());
            // After a locked jog finishes, a held mouse resumes free scrubbing, otherwise
            // scrubbing ends.
            if (scrubMouseIsDown)
            {
                scrubState = ScrubState.FreeScrub;
            }
            else
            {
                scrubState = ScrubState.None;
            }
            lockedScrubOriginFrame = null;
        }
        else
        {
            HandleFrameSetJogIncomplete();
        }
    }

    private void EndPrePlayJog(bool didFinish)
    {
        // The lock-ended event is sent whether or not the pre-play jog finished.
        EventsManager.Instance.SendEvent(new UIEvent_ScrubLockEnded());
        if (didFinish)
        {
            ExcecutePlay();
        }
        else
        {
            HandleFrameSetJogIncomplete();
        }
        EventsManager.Instance.SendEvent(new UIEvent_AnimationPrePlayJogEnded());
    }

    private void UpdateFrameSetJog(float playtime)
    {
        // Progress is the elapsed jog time over the stored duration, e.g. 0.3s of a 1.2s jog gives
        // 0.25.
        frameSetJogNormalizedCompletion = playtime / frameSetJogDuration;
    }

    /// <summary>
    /// If we are jogging to a specific frame, and that jog is interrupted by something else,
    /// we need to update the selectedFrame based off where that jog "got to"
    /// </summary>
    private void HandleFrameSetJogIncomplete()
    {
        // Only interruptions from StartPlay and StopPlay move the selection to where the jog got;
        // others leave it as is.
        if (!calcuateTimeFromInterrupt) { return; }

        // E.g. a jog from 1.0s to 3.0s interrupted at 0.25 completion lands on 1.5s, which is
        // frame 45 at 30 FPS.
        float currentPlaytime = Mathf.Lerp(frameSetJogStartPlaytime, frameSetJogEndPlaytime, frameSetJogNormalizedCompletion);
        selectedFrame = Mathf.RoundToInt(currentPlaytime * GetFPS());
        EventsManager.Instance.SendEvent(new UIEvent_AnimationFrameSelectionChanged());

        // When not suppressed, parts are jogged again to the recomputed frame, but only in Animate
        // mode.
        if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate
            && !supressInterruptedJogToCurrent)
        {
            JogToCurrentPlaytime(false, true);
        }
    }

    /// <summary>
    /// Start "playing" the animation, which basically just means begining a MovementSequence
    /// </summary>
    /// <param name="looping">a loop's restart, which always begins at the work area start</param>
    public void StartPlay(bool looping = false)
    {
        // Repeated play requests while playing or pre-jogging are ignored.
        if (scrubState == ScrubState.Playing || scrubState == ScrubState.PrePlayJog) { return; }

        // The clip is captured so ExcecutePlay can refuse to play if the selection changes during
        // the pre-play jog.
        playExcecutedClip = GetClip();
        supressInterruptedJogToCurrent = true;
        if (scrubState == ScrubState.LockedScrub)
        {
            // Interrupting a locked scrub moves the selection to where that jog reached before
            // playing from it.
            calcuateTimeFromInterrupt = true;
            MovementManager.Instance.Stop();
            calcuateTimeFromInterrupt = false;
            EventsManager.Instance.SendEvent(new UIEvent_ScrubLockEnded());
        }

        bool moveToStart = false;

        foreach (var track in GetClip().GetValidTracks())
        {
            if (track.GetAllKeyframes().Count > 0)
            {
                moveToStart = true;
                break;
            }
        }

        // Play starts from the selected frame when it is inside the work area; otherwise it jumps
        // to the work area start, but only if some track has keyframes. A loop always restarts there.
        if (selectedFrame >= workAreaStart && selectedFrame < workAreaEnd)
        {
            moveToStart = false;
        }
        moveToStart |= looping;

        int previousFrame = selectedFrame;

        if (moveToStart)
            selectedFrame = workAreaStart;


        scrubState = ScrubState.PrePlayJog;
        JogToPlayTime((float)selectedFrame / (float)AnimationManager.Instance.selectedAnimationClip.FPS, false, true, previousFrame, EndPrePlayJog, UpdateFrameSetJog);
        

        float jogDurration = MovementManager.Instance.inProgressSequence == null ? 0 : MovementManager.Instance.inProgressSequence.GetDurration();

        EventsManager.Instance.SendEvent(new UIEvent_AnimationFrameSelectionChanged());
        EventsManager.Instance.SendEvent(new UIEvent_AnimationPrePlayJogBegan());

        // The state is checked again because the jog may complete and change state before this
        // point.
        if (scrubState == ScrubState.PrePlayJog && jogDurration >= .1f)//at least 100ms to be worth it
        {
            EventsManager.Instance.SendEvent(new UIEvent_ScrubLock(jogDurration, previousFrame, selectedFrame));
        }
        supressInterruptedJogToCurrent = false;
    }

    /// <summary>
    /// Once we've moved to a new frame and are ready to play, send the MovementSequence
    /// </summary>
    private void ExcecutePlay()
    {
        // If another clip was selected during the pre-play jog, playback is dropped.
        if (GetClip() != playExcecutedClip)
        {
            scrubState = ScrubState.None;
            return;
        }
        scrubState = ScrubState.Playing;
        playStartedFrame = selectedFrame;

        float fps = AnimationManager.Instance.selectedAnimationClip.FPS;
        List<IMovementCurve> curves = GetClip().GetAllCurves();

        //if playing from a selected point or a work area, need to prune the clip
        if (selectedFrame != 0 || workAreaEnd != AnimationManager.Instance.selectedAnimationClip.durationInFrames)
        {
            List<IMovementCurve> curvesToReturn = new List<IMovementCurve>();
            foreach (var curve in curves)
            {
                if (curve.FallsInRange(((float)selectedFrame / fps), ((float)workAreaEnd / fps)))
                {
                    curve.Trim(((float)selectedFrame / fps), ((float)workAreaEnd / fps));
                    curvesToReturn.Add(curve);
                }
            }
            curves = curvesToReturn;
        }
        // E.g. frames 30 to 90 at 30 FPS give a 2000 ms sequence.
        long durration_ms = Convert.ToInt64((((float)workAreaEnd / fps) - ((float)selectedFrame / fps)) * 1000f);


        MovementManager.MovementSequence sequence = new MovementManager.MovementSequence(curves, HandlePlayEnded, HandlePlayProgressed, durration_ms);
        MovementManager.Instance.Move(sequence, true);

        EventsManager.Instance.SendEvent(new UIEvent_AnimationBeganPlaying());
    }

    /// <summary>
    /// Any external (non-user) request to stop the play,
    /// such as if a board disconnects
    /// </summary>
    public void StopPlay()
    {
        // Interrupting play or a pre-play jog moves the selection to where motion stopped.
        if (scrubState == ScrubState.Playing || scrubState == ScrubState.PrePlayJog)
        {
            calcuateTimeFromInterrupt = true;
            MovementManager.Instance.Stop();
            calcuateTimeFromInterrupt = false;
        }
        scrubState = ScrubState.None;

    }

    /// <summary>
    /// Callback for when our Move calls back on ending
    /// </summary>
    /// <param name="clipCompleted"></param>
    private void HandlePlayEnded(bool clipCompleted)
    {
        foreach (var track in playExcecutedClip.GetValidTracks())
        {
            track.HandlePlayStopped();
        }

        EventsManager.Instance.SendEvent(new UIEvent_AnimationStoppedPlaying());
        lastExpressedPlaytime = null;
        scrubState = ScrubState.None;
        // Looping restarts only after full completion and only while the same clip is still
        // selected.
        if (clipCompleted && playExcecutedClip.loop && playExcecutedClip == GetClip())
        {
            StartPlay(true);
        }
        else
        {
            playExcecutedClip = null;
        }
    }

    /// <summary>
    /// Callback for when our Move reports updated playtime progress
    /// </summary>
    /// <param name="playTime">the playtime relative to 0, not including playStartedFrame</param>
    private void HandlePlayProgressed(float playTime)
    {
        // Progress is reported from the play start, so the start frame is added back, e.g. 0.5s
        // after starting at frame 30 at 30 FPS is 1.5s.
        playTime += ((float)playStartedFrame / ((float)AnimationManager.Instance.selectedAnimationClip.FPS));

        lastExpressedPlaytime = playTime;
        EventsManager.Instance.SendEvent(new UIEvent_ScrubToPlaytime(playTime));

        selectedFrame = AnimationTimeUtils.PlaytimeToFrame(playTime);

    }

    /// <summary>
    /// Returns the current expressed playtime, which may be between frames on playback
    /// </summary>
    /// <returns></returns>
    public float GetCurrentPlaytime()
    {
        // During and just after playback the exact sub-frame playtime is returned; it is cleared
        // when play ends.
        if (lastExpressedPlaytime != null)
        {
            return (float)lastExpressedPlaytime;
        }

        return (float)selectedFrame / (float)AnimationManager.Instance.selectedAnimationClip.FPS;
    }

    public bool shouldJogToCurrent;

    /// <summary>
    /// Used for an annoying hack to put a jog back to where it should have been after a load frame
    /// </summary>
    public void LateUpdate()
    {
        // The jog is deferred to LateUpdate and runs once per request.
        if (shouldJogToCurrent)
        {
            JogToCurrentPlaytime(false, true);
            shouldJogToCurrent = false;
        }
    }

    private enum ScrubState
    {
        None = 0,
        PrePlayJog = 1,
        Playing = 2,
        LockedScrub = 3,
        FreeScrub = 4,
    }
}
