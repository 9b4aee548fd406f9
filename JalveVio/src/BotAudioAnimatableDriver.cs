/*
 * Plays an audio effector's AudioSource to match animation targets: a target that carries a
 * keyframe and an offset starts or keeps playback, and one without a keyframe pauses it. SetTarget
 * and SetStop change only the stored state (keyframe, start offset and a reset flag);
 * UpdatePlayStatus then applies that state to the source, so the two are called together. Every
 * playback method returns early when the effector has a load error. The movement-speed,
 * home-target and sub-animatable members return null or empty results.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class BotAudioAnimatableDriver : IAnimatableDriver
{
    public BotAudioEffector botAudioEffector;
    

    public float startOffset;
    /// <summary>
    /// Keyframe currently being played; null means playback should stop.
    /// </summary>
    public AudioKeyframe playingKeyframe;

    /// <summary>
    /// True when a different keyframe was set and the source must seek to startOffset, even if it
    /// is already playing.
    /// </summary>
    private bool keyframeReset;

    public BotAudioAnimatableDriver(BotAudioEffector audioEffector) 
    {
        botAudioEffector = audioEffector;
    }

    /// <summary>
    /// Last target with a keyframe that was expressed; SetStop clears it.
    /// </summary>
    protected IAnimatableDriverTarget lastExpressedTarget;

    /// <summary>
    /// Expects an AudioDriverTarget. A target without a parent keyframe stops playback.
    /// </summary>
    public void ExpressTarget(IAnimatableDriverTarget driverTarget)
    {
        if (botAudioEffector.hasError) 
        {
            return;
        }

        var audioDriverTarget = driverTarget as AudioDriverTarget;

        if (audioDriverTarget.parentKeyframe != null)
        {
            SetTarget(audioDriverTarget.parentKeyframe, audioDriverTarget.timeFromStart);
            lastExpressedTarget = driverTarget;
        }
        else
        {
            SetStop();
        }

        UpdatePlayStatus();
    }

    public IAnimatableDriverTarget GetCurrentTarget()
    {
        if (botAudioEffector.hasError)
        {
            return null;
        }

        // Reports the current position as the source's live playback time, not the stored start
        // offset.
        return new AudioDriverTarget(this, playingKeyframe, botAudioEffector.audioSource.time);
    }

    public void HandleStop()
    {
        if (botAudioEffector.hasError)
        {
            return;
        }

        SetStop();
        UpdatePlayStatus();
    }
    public IAnimatableDriverTarget GetHomeTarget()
    {
        return null;
    }

    /// <summary>
    /// Setting the same keyframe again changes nothing, so repeated targets within one keyframe
    /// keep playing without seeking. For example, switching from keyframe A to B with offset 2.5
    /// sets the reset flag and stores 2.5 as the start point.
    /// </summary>
    public void SetTarget(AudioKeyframe keyframe, float offsetFromStart)
    {
        if (playingKeyframe != keyframe)
        {
            keyframeReset = true;
            playingKeyframe = keyframe;
            startOffset = offsetFromStart;
        }
    }

    public void SetStop()
    {
        playingKeyframe = null;
        startOffset = 0;
        keyframeReset = false;
        lastExpressedTarget = null;
    }

    /// <summary>
    /// Three cases: with no keyframe, a playing source is paused. When a new keyframe was set, or
    /// there is a keyframe but the source is not playing, it seeks to startOffset and plays. In any
    /// other state it does nothing.
    /// </summary>
    public void UpdatePlayStatus()
    {
        if (botAudioEffector.hasError)
        {
            return;
        }

        var audioSource = botAudioEffector.audioSource;

        if (audioSource.isPlaying && playingKeyframe == null)
        {
            audioSource.Pause();
        }
        else if ((audioSource.isPlaying && keyframeReset) || (!audioSource.isPlaying && playingKeyframe != null))      
        {
            audioSource.Pause();
            audioSource.time = startOffset;
            audioSource.Play();
            keyframeReset = false;
        }
    }

    public IAnimatable GetAnimatable()
    {
        return botAudioEffector;
    }

    /// <summary>
    /// The effector itself is the only hardware effector, and only when it is set to play on
    /// hardware.
    /// </summary>
    public List<IHardwareEffector> GetHardwareEffectors(bool includeSubAnimatableHardwareEffectors)
    {
        if (botAudioEffector.playOnHardware) 
        {
            List<IHardwareEffector> effectors = new List<IHardwareEffector>();
            effectors.Add(botAudioEffector);
            return effectors;
        }

        return new List<IHardwareEffector>();
        
    }

    public float? GetMaximumSpeedOfMoveInSeconds(IAnimatableDriverTarget startTarget, IAnimatableDriverTarget endTarget)
    {
        return null;
    }

    public float? GetJogSpeedOfMoveInSeconds(IAnimatableDriverTarget startTarget, IAnimatableDriverTarget endTarget)
    {
        return null;
    }

    /// <summary>
    /// Expects an AudioMovementCurve and returns a single new curve that copies its track, start
    /// and duration and carries this driver's current hardware effectors.
    /// </summary>
    public List<IMovementCurve> GetAllMovementCurvesForReferenceMovementCurve(IMovementCurve movementCurve, bool includeSiblingsAndSubanimatables = true)
    {
        
        List<IMovementCurve> movementCurves = new List<IMovementCurve>();
        movementCurves.Add(new AudioMovementCurve((movementCurve as AudioMovementCurve).audioAnimationTrack
                        , (movementCurve as AudioMovementCurve).startTimeInMS
                        , (movementCurve as AudioMovementCurve).durationInMS
                        , GetHardwareEffectors(false)));

        return movementCurves;
        
    }

    public List<IAnimatable> GetAllSubAnimatables(bool includeSiblings)
    {
        return new List<IAnimatable>();
    }

    public List<IAnimatableDriverTarget> GetAllSubAnimatableDriverTargetsForThisAnimatableDriverTarget(IAnimatableDriverTarget thisAnimatableDriverTarget, bool includeSiblings)
    {
        return new List<IAnimatableDriverTarget>();
    }
    public List<IAnimatable> GetAllSiblingAnimatables()
    {
        return new List<IAnimatable>();
    }
}
