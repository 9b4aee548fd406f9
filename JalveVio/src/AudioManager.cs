/*
 * Manages the project's audio tracks: it loads .ogg or .wav files from disk, wraps each in a
 * BotAudioEffector with its own AudioSource, and keeps them in one shared list.
 * GetUnityAudioBehaviours is the common loader used to add, restore and repoint tracks, and it
 * reports through a success or error callback. Restored effectors are counted as their loads
 * finish; once every one has loaded and the file-opened event has arrived, keyframe lengths are
 * recomputed one time. Events keep media paths in step with the save file's folder. Removing a
 * track also removes its animation tracks and records an undo step.
 */
using System.Collections;
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.Networking;

public class AudioManager : MonoBehaviour, IEventResponder, IMediaProvider
{
    /// <summary>
    /// Object that every new AudioSource component is added to.
    /// </summary>
    [SerializeField] private GameObject audioSourceParent;

    /// <summary>
    /// Shared list that holds every audio track, and the one that the lookups, loaders and removal
    /// below all read.
    /// </summary>
    public List<BotAudioEffector> audioEffectors { get; private set; }

    private static AudioManager _instance;

    /// <summary>
    /// Found by scene search the first time it is read, then cached.
    /// </summary>
    public static AudioManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<AudioManager>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// The list must exist before any restore or add call adds to it.
    /// </summary>
    void Awake()
    {
        audioEffectors = new List<BotAudioEffector>();
        EventsManager.Instance.RegisterResponder(this, true);
    }


    private void OnDestroy()
    {
        // Unregistering is skipped when no events manager instance is available.
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public void Clear()
    {
        // Only the list is replaced; the deserialization flags and scrub coroutines keep their
        // values.
        audioEffectors = new List<BotAudioEffector>();
    }

    /// <summary>
    /// Set by the file-opened event; half of the condition for the one-time length pass.
    /// </summary>
    bool deserializationComplete;
    /// <summary>
    /// Set once every restored effector has reported, whether it loaded or failed.
    /// </summary>
    bool allEffectorsLoaded;
    /// <summary>
    /// Maps each restored effector to whether its clip length differs from the length it held
    /// before; its count is compared with the effector list to detect that all loads are done.
    /// </summary>
    Dictionary<BotAudioEffector, bool> audioEffectorsToLengthChangedAfterDeserialization = new Dictionary<BotAudioEffector, bool>();
    /// <summary>
    /// Guards TryEvaluateDeserializationLength so the keyframe update runs at most once.
    /// </summary>
    bool lengthEvaluationAfterDeserialzitionComplete;
    /// <summary>
    /// Running scrub preview per effector, so a new scrub can stop the previous one.
    /// </summary>
    Dictionary<BotAudioEffector, Coroutine> scrubbingCoroutiones = new Dictionary<BotAudioEffector, Coroutine>();

    /// <summary>
    /// Loads the clip for an effector read from a save file. With evaluateLength set, each result,
    /// success or error, is counted; for example, with 3 restored effectors the third callback
    /// brings the count to 3 and triggers the length check.
    /// </summary>
    public void RestoreAudioEffector(BotAudioEffector audioEffector, bool evaluateLength)
    {
        audioEffectors.Add(audioEffector);

        // Must run before the load starts, because it creates the driver that the clip callback
        // stops.
        audioEffector.InitAsRestored();

        StartCoroutine(GetUnityAudioBehaviours(audioEffector.mediaPath,
                (AudioClip audioClip, AudioSource audioSource, MediaPath path) =>
                {
                    bool lengthChanged = audioEffector.RecieveUnityAudioBehaviours(audioClip, audioSource, path);

                    EventsManager.Instance.SendEvent(new UIEvent_AudioEffectorAdded(audioEffector));

                    if (evaluateLength)
                    {
                        // Dictionary.Add throws if the same effector reports twice.
                        audioEffectorsToLengthChangedAfterDeserialization.Add(audioEffector, lengthChanged);
                        if (audioEffectorsToLengthChangedAfterDeserialization.Count == audioEffectors.Count)
                        {
                            allEffectorsLoaded = true;
                            TryEvaluateDeserializationLength();
                        }
                    }
                },
                (string error) => {
                    audioEffector.RecieveErrorOnClipAndSource(error);

                    if (evaluateLength)
                    {
                        // A failed load counts as loaded with no length change, so one missing
                        // file does not block the length check for the others.
                        audioEffectorsToLengthChangedAfterDeserialization.Add(audioEffector, false);
                        if (audioEffectorsToLengthChangedAfterDeserialization.Count == audioEffectors.Count)
                        {
                            allEffectorsLoaded = true;
                            TryEvaluateDeserializationLength();
                        }
                    } 
                }));
    }

    /// <summary>
    /// Refuses a second track for a path that is already loaded; otherwise loads it and creates a
    /// new effector through FinishAddAudioEffectorFromPath.
    /// </summary>
    public void AddMediaFromPath(MediaPath mediaPath)
    {
        foreach (BotAudioEffector audioEffector in audioEffectors)
        {
            if (audioEffector.mediaPath == mediaPath)
            {
                EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(new GenericModalData("Audio Track Already Exists", "An audio track already exists that has this path.")));
                return;
            }
        }

        StartCoroutine(GetUnityAudioBehaviours(mediaPath, FinishAddAudioEffectorFromPath,
            (string error) =>
            {
                EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(new GenericModalData("Error creating audio track", error)));
            }));
    }

    /// <summary>
    /// Coroutine that reads a local file through UnityWebRequest and calls onError with a message
    /// or onComplete with the clip and a new AudioSource. The file type comes only from the
    /// extension that GetExtension returns: ".ogg" or ".wav". Any other value fails at once, before
    /// any request is made.
    /// </summary>
    private IEnumerator GetUnityAudioBehaviours(MediaPath path, System.Action<AudioClip, AudioSource, MediaPath> onComplete, System.Action<string> onError)
    {
        AudioType type = AudioType.UNKNOWN;

        string extension = path.GetExtension();
        if (extension == ".ogg")
        {
            type = AudioType.OGGVORBIS;
        }
        else if (extension == ".wav")
        {
            type = AudioType.WAV;
        }
        else
        {
            onError.Invoke("The extension of the file must be .OGG or .WAV");
            yield break;
        }

        // UnityWebRequest needs a URI, so the local path is prefixed with the file scheme.
        string uriPath = "file://" + path.GetPath(true);

        using (UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(uriPath, type))
        {
            yield return www.SendWebRequest();
            if (www.result != UnityWebRequest.Result.Success)
            {
                var error = "Unable to locate audio file at path: " + path?.ToString();
                onError.Invoke(error);
            } 
            else
            {
                // Exception warnings are switched off only while the clip is decoded, and each of
                // the three exits below switches them back on.
                EventsManager.Instance.SendEvent(new UIEvent_SupressExceptionWarnings(true));
                AudioClip clip = null;
                try
                {
                    clip = DownloadHandlerAudioClip.GetContent(www);
                }
                catch
                {
                    onError.Invoke("Cannot parse audio file. Are you sure it's actually an .OGG or .WAV file?");
                    EventsManager.Instance.SendEvent(new UIEvent_SupressExceptionWarnings(false));
                    yield break;
                }

                // A clip that came back without error can still be unusable, so its load state is
                // checked as well.
                if (clip == null || clip.loadState != AudioDataLoadState.Loaded)
                {
                    onError.Invoke("Cannot parse audio file. Are you sure it's actually an .OGG or .WAV file?");
                    EventsManager.Instance.SendEvent(new UIEvent_SupressExceptionWarnings(false));
                    yield break;
                }

                EventsManager.Instance.SendEvent(new UIEvent_SupressExceptionWarnings(false));
                // When the decoded clip is already held by an effector, no AudioSource is added
                // and neither callback runs.
                BotAudioEffector existingEffector = GetAudioEffectorForAudioClip(clip);

                if (existingEffector == null)
                {
                    AudioSource source = audioSourceParent.AddComponent<AudioSource>();
                    // A spatialBlend of 0 makes the sound fully 2D, so it ignores listener
                    // position.
                    source.spatialBlend = 0;
                    source.clip = clip;
                    source.playOnAwake = false;
                    onComplete.Invoke(clip, source, path);
                }
            }
        }
    }

    /// <summary>
    /// Success path for a new track: it registers the track, announces it to the UI and records an
    /// undo step.
    /// </summary>
    private void FinishAddAudioEffectorFromPath(AudioClip clip, AudioSource audioSource, MediaPath path)
    {
        var audioEffector = new BotAudioEffector(clip, audioSource, path);
        audioEffectors.Add(audioEffector);
        EventsManager.Instance.SendEvent(new UIEvent_AudioEffectorAdded(audioEffector));
        StudioUndo.Instance.RegisterCommandState(new AudioEffectorCreatedCommandState(audioEffector));
    }

    private BotAudioEffector GetAudioEffectorForAudioClip(AudioClip clip)
    {
        foreach (BotAudioEffector audioEffector in audioEffectors)
        {
            if (audioEffector.audioClip == clip)
            {
                return audioEffector;
            }
        }
        return null;
    }

    /// <summary>
    /// Plays a short burst of audio from a scrubbed keyframe position. The driver is stopped first
    /// so that its keyframe is cleared; ExpressTarget then treats the target as a new keyframe and
    /// seeks to its offset, even when the keyframe is the same one as before.
    /// </summary>
    public void PlayScrubPreview(IAnimatableDriverTarget driverTarget)
    {
        var audioDriverTarget = driverTarget as AudioDriverTarget;

        if (audioDriverTarget.parentKeyframe != null)
        {

            var effector = driverTarget.GetAnimatableDriver().GetAnimatable() as BotAudioEffector;
            if (scrubbingCoroutiones.ContainsKey(effector))
            {
                StopCoroutine(scrubbingCoroutiones[effector]);
            }

            var audioDriver = driverTarget.GetAnimatableDriver() as BotAudioAnimatableDriver;

            audioDriver.HandleStop();

            driverTarget.GetAnimatableDriver().ExpressTarget(driverTarget);
            
            // A new preview replaces the effector's previous coroutine entry, and that coroutine
            // was stopped above.
            scrubbingCoroutiones[effector] = StartCoroutine(DriveScrubPreview(audioDriver, 0.1f));
        }
    }

    /// <summary>
    /// Makes sure playback is running, then stops it after the given time, which is 0.1 s for
    /// scrubbing.
    /// </summary>
    private IEnumerator DriveScrubPreview(BotAudioAnimatableDriver audioDriver, float duration)
    {
        audioDriver.UpdatePlayStatus();
        yield return new WaitForSeconds(duration);
        audioDriver.HandleStop();
    }

    /// <summary>
    /// Does nothing until both the all-loaded and file-opened flags are set, so it can be called
    /// from either side in any order. For each effector whose clip length changed, it updates the
    /// length of every audio keyframe on that effector's tracks in all animation clips.
    /// </summary>
    private void TryEvaluateDeserializationLength()
    {
        if (lengthEvaluationAfterDeserialzitionComplete)
        {
            return;
        }

        if (allEffectorsLoaded && deserializationComplete) 
        {
            foreach(var kvp in audioEffectorsToLengthChangedAfterDeserialization) 
            {
                if (kvp.Value) 
                {
                    foreach (BotAnimationClip clip in AnimationManager.Instance.animationClips)
                    {
                        var track = clip.GetAnimationTrackForAnimatable(kvp.Key);
                        if (track != null) 
                        {
                            foreach(BotKeyframe keyframe in track.keyframes) 
                            {
                                // Keyframes on an audio effector's track are treated as audio
                                // keyframes.
                                var audioKeyframe = keyframe as AudioKeyframe;
                                audioKeyframe.UpdateLength();
                            }
                        }
                    }
                }
            }

            lengthEvaluationAfterDeserialzitionComplete = true;
        }
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        switch (baseEvent)
        {
            // Opening a file completes deserialization, which may trigger the pending length pass.
            // Media paths are then updated for the file's folder.
            case UIEvent_FileOpened _:
                deserializationComplete = true;
                TryEvaluateDeserializationLength();
                foreach (var audioEffector in audioEffectors)
                {
                    audioEffector.mediaPath.UpdatePathOnSaveFileChangedDirectory();
                }
                break;
            // Saving can change the save file's folder, so the stored media paths are updated to
            // match.
            case UIEvent_FileSaved _:
                foreach (var audioEffector in audioEffectors)
                {
                    audioEffector.mediaPath.UpdatePathOnSaveFileChangedDirectory();
                }
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Returns the first effector whose media path is equal under MediaPath's == comparison, or
    /// null.
    /// </summary>
    public BotAudioEffector GetAudioEffectorForPath(MediaPath path)
    {
        foreach (var audioEffector in audioEffectors)
        {
            if (audioEffector.mediaPath == path)
            {
                return audioEffector;
            }
        }

        return null;
    }

    public List<MediaPath> GetAllMedia()
    {
        List<MediaPath> paths = new List<MediaPath>();
        foreach (var audioEffector in audioEffectors)
        {
            paths.Add(audioEffector.mediaPath);
        }

        return paths;
    }

    /// <summary>
    /// Returns the manager's own list, so changes made by the caller are seen by the manager.
    /// </summary>
    public List<BotAudioEffector> GetAllAudioEffectors()
    {
        return audioEffectors;
    }

    public MediaProviderValidMediaResult MediaIsValid(MediaPath mediaPath)
    {
        var audioEffector = GetAudioEffectorForPath(mediaPath);
        return new MediaProviderValidMediaResult(!audioEffector.hasError, audioEffector.errorString);
    }

    /// <summary>
    /// Loads the new file and, on success, switches the existing effector to the new clip, source
    /// and path. It then announces the change and, when asked, records an undo step. On failure the
    /// effector is left unchanged and a modal is shown.
    /// </summary>
    public void UpdateMediaPath(MediaPath originalPath, MediaPath newPath, bool registerCommand)
    {
        var effector = GetAudioEffectorForPath(originalPath);

        StartCoroutine(GetUnityAudioBehaviours(newPath,
                (AudioClip audioClip, AudioSource audioSource, MediaPath path) =>
                {
                    // Built before the effector receives the new clip and path; the new path is
                    // set on the command afterwards.
                    var pathChangedCommand = new AudioEffectorPathChangedCommandState(effector);
                    effector.RecieveUnityAudioBehaviours(audioClip, audioSource, path);
                    pathChangedCommand.newPath = newPath;

                    EventsManager.Instance.SendEvent(new UIEvent_MediaPathChanged(originalPath, newPath, this));

                    if (registerCommand)
                    {
                        StudioUndo.Instance.RegisterCommandState(pathChangedCommand);
                    }
                },
                (string error) =>
                {
                    EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(new GenericModalData("Error creating audio track", error)));
                }));
    }

    /// <summary>
    /// Destroys the effector's AudioSource and removes it from the list. It then gathers every
    /// animation track that animates it, across all clips and without duplicates, removes them and
    /// marks the save as dirty if any were found.
    /// </summary>
    public void RemoveMedia(MediaPath mediaPath)
    {
        var effector = GetAudioEffectorForPath(mediaPath);
        // Built before the tracks go, so it records them for undo.
        var deletedCommand = new AudioEffectorDeletedCommandState(effector);
        if (effector != null) 
        {
            if (effector.audioSource != null) 
            {
                Destroy(effector.audioSource);
            }
        }

        audioEffectors.Remove(effector);

        List<BotAnimationTrack> tracksToRemove = new List<BotAnimationTrack>();
        foreach (BotAnimationClip clip in AnimationManager.Instance.animationClips)
        {
            foreach (BotAnimationTrack track in clip.animationTracks)
            {
                if (track.animatable == effector && !tracksToRemove.Contains(track))
                {
                    tracksToRemove.Add(track);
                }
            }
        }

        AnimationManager.Instance.RemoveTracks(tracksToRemove);
        // RemoveTracks above takes tracks out of the selected clip only.
        foreach (BotAnimationClip clip in AnimationManager.Instance.animationClips)
        {
            clip.RemoveTracks(tracksToRemove);
        }
        if (tracksToRemove.Count > 0)
        {
            StudioSaveLoad.SetSaveStateDirty();
        }

        EventsManager.Instance.SendEvent(new UIEvent_AudioEffectorRemoved(effector));
        StudioUndo.Instance.RegisterCommandState(deletedCommand);
    }
}
