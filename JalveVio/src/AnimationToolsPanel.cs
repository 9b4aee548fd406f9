/*
 * Drives the animation toolbar: play and pause icons, the graph, dope and simulate view toggles,
 * timecode entry, copy and paste, the work area, markers, the simulation badge, the IK lock and
 * track retargeting. Awake subscribes to four selection sets and registers with EventsManager, and
 * OnDestroy undoes both. HandleEvent then keeps the controls in step with broadcast events.
 * Configure must run before use to set the starting view and wire the timecode field. User
 * actions, from button callbacks or from shortcuts polled in Update, read and change
 * AnimationManager state, send UIEvent_AttemptSetPlaytime for navigation, and register StudioUndo
 * command states for edits.
 */
using DG.Tweening;
using System.Collections.Generic;
using System;
using TMPro;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// As an IEventResponder, the panel has HandleEvent called for broadcast events once Awake has
/// registered it.
/// </summary>
public class AnimationToolsPanel : MonoBehaviour, IEventResponder
{
    // Basic Control References
    [SerializeField]
    private GameObject playIcon = null;
    /// <summary>
    /// pauseIcon and playIcon are kept mutually exclusive: every branch that shows one hides the
    /// other.
    /// </summary>
    [SerializeField]
    private GameObject pauseIcon = null;
    [SerializeField]
    private JalveVioToggle graphToggle = default(JalveVioToggle);
    [SerializeField]
    private JalveVioToggle dopeToggle = default(JalveVioToggle);
    [SerializeField]
    private JalveVioToggle simToggle = default(JalveVioToggle);
    /// <summary>
    /// Highlight that slides under the active view toggle. The Set* handlers tween it to the
    /// toggle's anchoredPosition over 0.25s, and Configure snaps it to the dope toggle without a
    /// tween.
    /// </summary>
    [SerializeField]
    private RectTransform viewSelection = null;
    [SerializeField]
    private StudioStringInputField timeCodeInput = null;
    /// <summary>
    /// Shown only while the graph view is active, as are graphYSlider, scaleGraphYButton and
    /// axisDragLockSelector.
    /// </summary>
    [SerializeField]
    private AnimationKeyframeHandleSelector handleSelector = null;
    [SerializeField]
    private GameObject graphYSlider = null;
    [SerializeField]
    private JalveVioButton copyButton = default(JalveVioButton);
    [SerializeField]
    private JalveVioButton pasteButton = default(JalveVioButton);
    [SerializeField]
    private GameObject scaleGraphYButton = null;
    /// <summary>
    /// UpdateSimStatus shows this badge tinted simCouldnt or simCleared, and hides it once a
    /// simulation is ready.
    /// </summary>
    [SerializeField]
    private Image simStatusBadge = default(Image);
    [SerializeField]
    private GameObject clearSimBadge = null;
    [SerializeField]
    private GameObject simTypeDropdownParent = null;
    /// <summary>
    /// UpdateSimStatus resets this to index 0 when a simulation is ready. SetSimViewType maps index
    /// 0 to the divergence view and index 1 to sim-only.
    /// </summary>
    [SerializeField]
    private TMP_Dropdown simTypeDropdown = default(TMP_Dropdown);
    [SerializeField]
    private AnimationPanel animationPanel = null;
    /// <summary>
    /// Its fillAmount follows the normalizedProgress of each UIEvent_SimulationUpdated.
    /// UpdateSimStatus hides it again when a simulation begins, completes or is cleared.
    /// </summary>
    [SerializeField]
    private Image simProgressImage = default(Image);
    [SerializeField]
    private JalveVioButton deleteMarkersButton = default(JalveVioButton);
    [SerializeField]
    private AnimationTracksView animationTracksView = null;
    /// <summary>
    /// OnDestroy resets the KeyframeDragHandler X and Y locks that go with this selector.
    /// </summary>
    [SerializeField]
    private AnimationKeyframeAxisDragLockSelector axisDragLockSelector = null;
    [SerializeField]
    private GameObject ikLockParent = null;
    [SerializeField]
    private JalveVioToggle ikLockToggle = default(JalveVioToggle);
    /// <summary>
    /// Alpha is 1 when the selected IK chain is anim-locked and 0 otherwise.
    /// </summary>
    [SerializeField]
    private CanvasGroup ikSelectorImage = null;
    /// <summary>
    /// Shown only while a single track other than an AudioAnimationTrack is selected; see
    /// UpdateRetargetStatus.
    /// </summary>
    [SerializeField]
    private GameObject retargetParent = null;

    /// <summary>
    /// Badge tint when simulation is possible but no results are ready.
    /// </summary>
    [SerializeField]
    Color simCleared = Color.black;
    /// <summary>
    /// Badge tint when SimulationManager reports that it could not simulate.
    /// </summary>
    [SerializeField]
    Color simCouldnt = Color.black;

    /// <summary>
    /// Set while a modal stack is open, by UIEvent_ModalStackStarted and UIEvent_ModalStackEnded.
    /// Update ignores every shortcut while it is true.
    /// </summary>
    bool supressKeyboard = false;

    /// <summary>
    /// Reads StudioSelectionManager.Instance and EventsManager.Instance without null checks, so
    /// both singletons must exist before this component awakes.
    /// </summary>
    public void Awake()
    {
        StudioSelectionManager.Instance.KeyframeSelectionSet.onSelectionChanged += OnKeyframeSelectionChanged;
        StudioSelectionManager.Instance.AnimationTrackSelectionSet.onSelectionChanged += OnTrackSelectionChanged;
        StudioSelectionManager.Instance.AnimationMarkerSelectionSet.onSelectionChanged += OnMarkerSelectionChanged;
        StudioSelectionManager.Instance.PartSelectionSet.onSingleItemSelectionChanged += onSingleItemSelectionChanged;

        EventsManager.Instance.RegisterResponder(this, true);
    }

    /// <summary>
    /// The null checks let teardown finish when a manager instance is already gone. Each
    /// subscription made in Awake is removed here.
    /// </summary>
    public void OnDestroy()
    {
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }

        if (StudioSelectionManager.Instance != null)
        {
            StudioSelectionManager.Instance.KeyframeSelectionSet.onSelectionChanged -= OnKeyframeSelectionChanged;
            StudioSelectionManager.Instance.AnimationTrackSelectionSet.onSelectionChanged -= OnTrackSelectionChanged;
            StudioSelectionManager.Instance.AnimationMarkerSelectionSet.onSelectionChanged -= OnMarkerSelectionChanged;
            StudioSelectionManager.Instance.PartSelectionSet.onSingleItemSelectionChanged -= onSingleItemSelectionChanged;
        }

        if (KeyframeDragHandler.Instance != null)
        {
            // Clears both axis drag locks so keyframe dragging is unrestricted once the panel is
            // destroyed.
            KeyframeDragHandler.Instance.LockX = false;
            KeyframeDragHandler.Instance.LockY = false;
        }
    }

    #region Event Handling

    /// <summary>
    /// Dispatches on the runtime event type. Only the first matching branch runs, and event types
    /// not listed are ignored.
    /// </summary>
    public void HandleEvent(BaseEvent baseEvent)
    {
        // A pre-play jog counts as playback, so the pause icon shows while jogging.
        if (baseEvent is UIEvent_AnimationPrePlayJogBegan
            || baseEvent is UIEvent_AnimationBeganPlaying)
        {
            pauseIcon.SetActive(true);
            playIcon.SetActive(false);
        }
        else if (baseEvent is UIEvent_AnimationStoppedPlaying)
        {
            pauseIcon.SetActive(false);
            playIcon.SetActive(true);
        }
        else if (baseEvent is UIEvent_AnimationPrePlayJogEnded)
        {
            // When the jog ends, the play icon returns only if the player is not actually playing.
            // A jog that led into playback keeps the pause icon.
            if (!AnimationManager.Instance.animationPlayer.Playing)
            {
                pauseIcon.SetActive(false);
                playIcon.SetActive(true);
            }
        }
        else if (baseEvent is UIEvent_AnimationViewEnteredGraph)
        {
            // Entering the graph view turns on its tools and sets all three toggles, so the panel
            // stays correct even when the event came from elsewhere.
            handleSelector.gameObject.SetActive(true);
            dopeToggle.SetState(false, true);
            graphToggle.SetState(true, true);
            simToggle.SetState(false, true);
            graphYSlider.SetActive(true);
            scaleGraphYButton.SetActive(true);
            axisDragLockSelector.gameObject.SetActive(true);
        }
        else if (baseEvent is UIEvent_AnimationViewEnteredDope)
        {
            handleSelector.gameObject.SetActive(false);
            graphToggle.SetState(false, true);
            dopeToggle.SetState(true, true);
            simToggle.SetState(false, true);
            graphYSlider.SetActive(false);
            scaleGraphYButton.SetActive(false);
            axisDragLockSelector.gameObject.SetActive(false);
        }
        else if (baseEvent is UIEvent_AnimationViewEnteredSimulate)
        {
            // Unlike the other two view branches, this one does not change axisDragLockSelector
            // visibility.
            handleSelector.gameObject.SetActive(false);
            dopeToggle.SetState(false, true);
            graphToggle.SetState(false, true);
            simToggle.SetState(true, true);
            graphYSlider.SetActive(false);
            scaleGraphYButton.SetActive(false);
        }
        else if (baseEvent is UIEvent_ModalStackStarted)
        {
            supressKeyboard = true;
        }
        else if (baseEvent is UIEvent_ModalStackEnded)
        {
            supressKeyboard = false;
        }
        else if (baseEvent is UIEvent_SimulationComplete
            || baseEvent is UIEvent_SimulationCleared
            || baseEvent is UIEvent_SimulationBegan)
        {
            // Any change to the simulation lifecycle re-evaluates the badge, the dropdown and the
            // clear button together.
            UpdateSimStatus();
        }
        else if (baseEvent is UIEvent_SimulationUpdated updateSimEvent)
        {
            simProgressImage.gameObject.SetActive(true);

            simProgressImage.fillAmount = updateSimEvent.normalizedProgress;

        }
        else if (baseEvent is UIEvent_AnimationMarkersAdded
            || baseEvent is UIEvent_AnimationMarkersRemoved
            || baseEvent is UIEvent_AnimationTrackExpansionChanged)
        {
            // Adding or removing markers, or expanding or collapsing a track, can change whether
            // DeleteMarkers would find anything, so the button state is recomputed.
            UpdateDeleteMarkersButtonState();
        }
    }

    #endregion

    /// <summary>
    /// Puts the panel in its starting state: play icon shown, dope view active, graph-only tools
    /// hidden. It then refreshes every derived state once, because the selection callbacks fire
    /// only on later changes.
    /// </summary>
    public void Configure()
    {
        playIcon.SetActive(true);
        pauseIcon.SetActive(false);

        // The getter shows the short frame string while the field is focused and the long form
        // otherwise. The setter parses with TryParseStringToFrames and sends
        // UIEvent_AttemptSetPlaytime only on success, so invalid text leaves the playhead where it
        // is.
        timeCodeInput.Configure(
            () => { return timeCodeInput.Focused ? 
                    TimecodeTextHelper.FramesToString(AnimationManager.Instance.SelectedFrame) : 
                    TimecodeTextHelper.FramesToLongString(AnimationManager.Instance.SelectedFrame); },
            s => {
                int frame = 0;
                if (TimecodeTextHelper.TryParseStringToFrames(s, true, out frame))
                {
                    EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime(frame));
                }
            },
            () => { return null; },
            (ICommandState cs, string s) => { return; });
        // The setter runs only when focus ends, not on every keystroke.
        timeCodeInput.onlySetOnFocusEnd = true;

        // On focus, the displayed long form is swapped for the short editable form and the caret
        // moves to the start of the text.
        timeCodeInput.OnFocusStart += () => {
            timeCodeInput.inputField.text = TimecodeTextHelper.FramesToString(AnimationManager.Instance.SelectedFrame);
            timeCodeInput.inputField.MoveTextStart(true);
        };

        handleSelector.Configure();
        handleSelector.gameObject.SetActive(false);
        dopeToggle.SetState(true, false);
        graphToggle.SetState(false, false);
        simToggle.SetState(false, true);

        // Snapped directly rather than tweened, so no animation plays on setup.
        viewSelection.anchoredPosition = (dopeToggle.transform as RectTransform).anchoredPosition;

        // Copy needs at least one selected keyframe, and paste needs a non-empty copied-keyframes
        // list. Both are refreshed later by OnKeyframeSelectionChanged and Copy.
        copyButton.desiredInteractableState = StudioSelectionManager.Instance.KeyframeSelectionSet.currentSelection.Count > 0;
        pasteButton.desiredInteractableState = AnimationManager.Instance.copyPaste.copiedKeyframes.Count > 0;

        graphYSlider.SetActive(false);
        scaleGraphYButton.SetActive(false);
        axisDragLockSelector.gameObject.SetActive(false);
        axisDragLockSelector.Configure();

        UpdateDeleteMarkersButtonState();
        UpdateSimStatus();
        UpdateIKStatus();
        UpdateRetargetStatus();
    }

    #region Button Handling

    /// <summary>
    /// Keyframe selection affects the copy button, and it may change the delete-markers state as
    /// well.
    /// </summary>
    private void OnKeyframeSelectionChanged(List<ISelectable> selectedItems, List<ISelectable> newlySelected, List<ISelectable> unselected)
    {
        copyButton.desiredInteractableState = StudioSelectionManager.Instance.KeyframeSelectionSet.currentSelection.Count > 0;
        UpdateDeleteMarkersButtonState();
    }

    /// <summary>
    /// Parses the string the same way as the timecode setter. Text that does not parse is ignored,
    /// and a parsed frame is only requested, not clamped here.
    /// </summary>
    public void TrySetSelectedFrame(String inputString)
    {
        int frame = 0;
        if (TimecodeTextHelper.TryParseStringToFrames(inputString, true, out frame))
        {
            EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime(frame));
        }
    }

    /// <summary>
    /// Toggles playback. A running pre-play jog counts as playing, so clicking during a jog stops
    /// it. Space in Update uses the same rule.
    /// </summary>
    public void HandlePlayClicked()
    {
        if (AnimationManager.Instance.animationPlayer.Playing || AnimationManager.Instance.animationPlayer.PrePlayJogging)
        {
            AnimationManager.Instance.animationPlayer.StopPlay();
        }
        else
        {
            AnimationManager.Instance.animationPlayer.StartPlay();
        }
    }

    /// <summary>
    /// The on argument is ignored. If the graph view is not active, the view event is broadcast;
    /// this panel's own HandleEvent then updates the toggles and the highlight tweens. If it is
    /// already active, the toggle is forced back on, so clicking the active toggle cannot leave no
    /// view selected.
    /// </summary>
    public void SetGraph(bool on)
    {
        if (!animationPanel.InGraph)
        {
            EventsManager.Instance.SendEvent(new UIEvent_AnimationViewEnteredGraph());
            (viewSelection.DOAnchorPos((graphToggle.transform as RectTransform).anchoredPosition, 0.25f)).SetEase(Ease.OutQuad);
        }
        else
        {
            graphToggle.SetState(true, false);
        }
    }

    /// <summary>
    /// Same pattern as SetGraph, for the dope view.
    /// </summary>
    public void SetDope(bool on)
    {
        if (!animationPanel.InDope)
        {
            EventsManager.Instance.SendEvent(new UIEvent_AnimationViewEnteredDope());
            (viewSelection.DOAnchorPos((dopeToggle.transform as RectTransform).anchoredPosition, 0.25f)).SetEase(Ease.OutQuad);
        }
        else {
            dopeToggle.SetState(true, false);
        }
    }

    /// <summary>
    /// Same pattern as SetGraph, for the simulate view.
    /// </summary>
    public void SetSim(bool on)
    {
        if (!animationPanel.InSimulate)
        {
            EventsManager.Instance.SendEvent(new UIEvent_AnimationViewEnteredSimulate());
            (viewSelection.DOAnchorPos((simToggle.transform as RectTransform).anchoredPosition, 0.25f)).SetEase(Ease.OutQuad);
        }
        else {
            simToggle.SetState(true, false);
        }
    }

    /// <summary>
    /// Moves the playhead to the nearest point after the current frame among several kinds. The
    /// candidates are frame 0, the clip end, the work-area bounds, each leaf track's next keyframe,
    /// and markers later than the current frame on the clip and on expanded tracks. For example, at
    /// frame 10 with keyframes at 4, 12 and 30, a work area from 0 to 60 and a duration of 120, the
    /// candidates are 0, 120, 60, 12 and 30, and 12 is chosen.
    /// </summary>
    public void GoToNextKeyframe()
    {
        if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
        {
            GoToNextFrame();
            return;
        }

        int startingFrame = AnimationManager.Instance.SelectedFrame;
        int? closest = null;

        List<int> candidateFrames = new List<int>();

        // Clip bounds are always added, even when not ahead of the playhead, because the selection
        // loop filters by frame > startingFrame.
        candidateFrames.Add(0);
        candidateFrames.Add(AnimationManager.Instance.selectedAnimationClip.durationInFrames);

        // The Contains checks only prevent duplicates in the list; the minimum chosen later would
        // be the same either way.
        if (!candidateFrames.Contains(AnimationManager.Instance.animationPlayer.workAreaStart))
        {
            candidateFrames.Add(AnimationManager.Instance.animationPlayer.workAreaStart);
        }
        if (!candidateFrames.Contains(AnimationManager.Instance.animationPlayer.workAreaEnd))
        {
            candidateFrames.Add(AnimationManager.Instance.animationPlayer.workAreaEnd);
        }

        List<BotAnimationTrack> tracks = new List<BotAnimationTrack>();
        // Dimensional tracks are replaced by their internal tracks, so every axis's keyframes
        // count as stops.
        foreach (BotAnimationTrack branchOrLeaf in AnimationManager.Instance.selectedAnimationClip.animationTracks)
        {
            if (branchOrLeaf is DimensionalAnimationTrack dopeTrack)
            {
                tracks.AddRange(dopeTrack.GetAllInternalTracks());
            }
            else
            {
                tracks.Add(branchOrLeaf);
            }
        }


        foreach(BotAnimationTrack track in tracks)
        {
            // The lookup takes seconds, so the frame is divided by FPS as floats; frame 48 at 24
            // FPS gives 2.0. The float casts avoid integer division truncating the time.
            BotKeyframe keyframe = track.GetKeyframeOrLater((float)AnimationManager.Instance.SelectedFrame / (float)AnimationManager.Instance.selectedAnimationClip.FPS);
            // GetKeyframeOrLater can return a keyframe on the current frame. In that case the
            // following keyframe is used, so repeated presses advance.
            if(keyframe !=null && keyframe.Frame == startingFrame)
            {
                keyframe = track.GetKeyframeAfterKeyframe(keyframe);
            }

            if (keyframe != null && !candidateFrames.Contains(keyframe.Frame))
            {
                candidateFrames.Add(keyframe.Frame);
            }

            // Track markers count only when the track is expanded in animationTracksView.
            if (animationTracksView.GetExpandedTracks().Contains(track))
            {
                foreach (AnimationMarker marker in track.markers)
                {
                    if(marker.frame > startingFrame && !candidateFrames.Contains(marker.frame))
                    {
                        candidateFrames.Add(marker.frame);
                    }
                }
            }

        }

        // Clip-level markers always count, whatever the expansion state.
        foreach (AnimationMarker marker in AnimationManager.Instance.selectedAnimationClip.markers)
        {
            if (marker.frame > startingFrame && !candidateFrames.Contains(marker.frame))
            {
                candidateFrames.Add(marker.frame);
            }
        }

        foreach(int candidateFrame in candidateFrames)
        {
            if(candidateFrame > startingFrame)
            {
                if (closest == null || candidateFrame < closest)
                {
                    closest = candidateFrame;
                }
            }
        }

        // If no candidate lies ahead, the current frame is sent again and the playhead does not
        // move.
        EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime(closest ?? startingFrame));
    }

    public void GoToNextFrame()
    {
        EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime(AnimationManager.Instance.SelectedFrame + 1));
    }

    public void GoToPreviousFrame()
    {
        EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime(AnimationManager.Instance.SelectedFrame - 1));
    }

    /// <summary>
    /// Mirror of GoToNextKeyframe that picks the largest candidate below the current frame. It
    /// calls GetKeyframeOrEarlier on each top-level track without expanding dimensional tracks, and
    /// it does not add the clip duration as a candidate. For example, at frame 40 with a work area
    /// from 20 to 80 and a keyframe at 33, the candidates are 20, 80, 0 and 33, and 33 is chosen.
    /// </summary>
    public void GoToPrevKeyframe()
    {
        if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
        {
            GoToPreviousFrame();
            return;
        }

        int startingFrame = AnimationManager.Instance.SelectedFrame;
        int? closest = null;

        List<int> candidateFrames = new List<int>();

        candidateFrames.Add(AnimationManager.Instance.animationPlayer.workAreaStart);
        candidateFrames.Add(AnimationManager.Instance.animationPlayer.workAreaEnd);

        if (!candidateFrames.Contains(0))
        {
            candidateFrames.Add(0);
        }


        foreach (BotAnimationTrack track in AnimationManager.Instance.selectedAnimationClip.animationTracks)
        {
            BotKeyframe keyframe = track.GetKeyframeOrEarlier((float)AnimationManager.Instance.SelectedFrame / (float)AnimationManager.Instance.selectedAnimationClip.FPS);
            // If the keyframe found is on the current frame, the one before it is used, so
            // repeated presses keep moving back.
            if (keyframe != null && keyframe.Frame == startingFrame)
            {
                keyframe = track.GetKeyframeBeforeKeyframe(keyframe);
            }

            if (keyframe != null && !candidateFrames.Contains(keyframe.Frame))
            {
                candidateFrames.Add(keyframe.Frame);
            }


            if (animationTracksView.GetExpandedTracks().Contains(track))
            {
                foreach (AnimationMarker marker in track.markers)
                {
                    if (marker.frame < startingFrame && !candidateFrames.Contains(marker.frame))
                    {
                        candidateFrames.Add(marker.frame);
                    }
                }
            }
        }

        foreach (AnimationMarker marker in AnimationManager.Instance.selectedAnimationClip.markers)
        {
            if (marker.frame < startingFrame && !candidateFrames.Contains(marker.frame))
            {
                candidateFrames.Add(marker.frame);
            }
        }

        foreach (int candidateFrame in candidateFrames)
        {
            if (candidateFrame < startingFrame)
            {
                if (closest == null || candidateFrame > closest)
                {
                    closest = candidateFrame;
                }
            }
        }

        // With nothing earlier, for example at frame 0, the current frame is re-sent.
        EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime(closest ?? startingFrame));
    }

    /// <summary>
    /// Polls shortcuts each frame, but not while a modal is open or any input field has focus, so
    /// typing does not trigger them. Each key is tested in its own if, so several actions can run
    /// in the same frame.
    /// </summary>
    public void Update()
    {
        if (supressKeyboard || InputFieldSelectionHelper.AnyInputFieldSelected())
        {
            return;
        }

        if (Input.GetKeyDown(KeyCode.K))
        {
            // Alt+K steps a single frame. GoToNextKeyframe makes the same Alt check itself, so
            // both paths step one frame.
            if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
            {
                GoToNextFrame();
            }
            else
            {
                GoToNextKeyframe();
            }
        }
        if (Input.GetKeyDown(KeyCode.J))
        {
            if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
            {
                GoToPreviousFrame();
            }
            else
            {
                GoToPrevKeyframe();
            }
        }

        if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            GoToPreviousFrame();
        }

        if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            GoToNextFrame();
        }

        // Either Control or Command counts as the modifier, which covers Windows and macOS
        // keyboards.
        if (Input.GetKeyDown(KeyCode.C))
        {
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) ||
                Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand))
            {
                Copy();
            }
        }

        if (Input.GetKeyDown(KeyCode.V))
        {
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) ||
                Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand))
            {
                Paste();
            }
        }



        // [ and ] set the work area start and end at the playhead.
        if (Input.GetKeyDown(KeyCode.LeftBracket))
        {
            SetWorkAreaStart();
        }

        if (Input.GetKeyDown(KeyCode.RightBracket))
        {
            SetWorkAreaEnd();
        }

        if (Input.GetKeyDown(KeyCode.M))
        {
            AddMarker();
        }

        // Same toggle rule as HandlePlayClicked.
        if (Input.GetKeyDown(KeyCode.Space))
        {
            if (AnimationManager.Instance.animationPlayer.Playing || AnimationManager.Instance.animationPlayer.PrePlayJogging)
            {
                AnimationManager.Instance.animationPlayer.StopPlay();
            }
            else
            {
                AnimationManager.Instance.animationPlayer.StartPlay();
            }
        }

        if (Input.GetKeyDown(KeyCode.Backspace) || Input.GetKeyDown(KeyCode.Delete))
        {
            HandleDelete();
        }
    }

    /// <summary>
    /// Deletes by priority. If keyframes or markers are selected, both kinds are removed in one
    /// press, each with its own undo entry. Only when neither is selected are the selected tracks
    /// removed instead.
    /// </summary>
    void HandleDelete()
    {
        if (StudioSelectionManager.Instance.KeyframeSelectionSet.currentSelection.Count > 0 ||
            StudioSelectionManager.Instance.AnimationMarkerSelectionSet.currentSelection.Count > 0)
        {
            if (StudioSelectionManager.Instance.KeyframeSelectionSet.currentSelection.Count > 0)
            {
                List<BotKeyframe> keyframes = new();

                foreach (ISelectable selectable in StudioSelectionManager.Instance.KeyframeSelectionSet.currentSelection)
                {
                    // The as cast adds null for any entry that is not a BotKeyframe.
                    keyframes.Add(selectable as BotKeyframe);
                }

                if (keyframes.Count > 0)
                {
                    // Groups the keyframes by owning track, so removal and undo work per track.
                    Dictionary<BotAnimationTrack, List<BotKeyframe>> frameTracks = AnimationManager.Instance.selectedAnimationClip.GetTracksForKeyframes(keyframes);

                    // Collects the movement keyframes just before and after each deleted keyframe
                    // on its track, skipping keyframes that are also being deleted. addedNeighbors
                    // ensures each neighbor is recorded once when two deletions share it.
                    List<KeyframeInsertionNeighbor> insertionNeighbors = new();
                    List<BotKeyframe> addedNeighbors = new();
                    foreach (KeyValuePair<BotAnimationTrack, List<BotKeyframe>> trackToFrames in frameTracks)
                    {
                        foreach (BotKeyframe keyframe in trackToFrames.Value)
                        {
                            var neighbors = trackToFrames.Key.GetKeyframeNeighbors(keyframe);
                            if (neighbors.left != null &&
                                neighbors.left is MovementKeyframe moveKeyframe &&
                                !addedNeighbors.Contains(neighbors.left) &&
                                !trackToFrames.Value.Contains(neighbors.left))
                            {
                                insertionNeighbors.Add(new KeyframeInsertionNeighbor(moveKeyframe));
                                addedNeighbors.Add(neighbors.left);
                            }

                            if (neighbors.right != null &&
                                neighbors.right is MovementKeyframe moveKeyframeRight &&
                                !addedNeighbors.Contains(neighbors.right) &&
                                !trackToFrames.Value.Contains(neighbors.right))
                            {
                                insertionNeighbors.Add(new KeyframeInsertionNeighbor(moveKeyframeRight));
                                addedNeighbors.Add(neighbors.right);
                            }
                        }

                    }

                    // Removal comes after the neighbor search, because GetKeyframeNeighbors is
                    // queried with keyframes that are still in their tracks.
                    foreach (BotAnimationTrack branchOrLeaf in frameTracks.Keys)
                    {
                        branchOrLeaf.RemoveKeyframes(frameTracks[branchOrLeaf]);
                    }


                    if (insertionNeighbors.Count > 0)
                    {
                        List<BotKeyframe> bezierKeyframes = new();
                        // Each surviving neighbor has its auto bezier rebalanced and then Capture
                        // is called. The neighbor objects were built before removal, and all of
                        // them go to the undo state.
                        foreach (KeyframeInsertionNeighbor neighbor in insertionNeighbors)
                        {
                            neighbor.keyframe.ReballanceAutoBezier(false);
                            neighbor.Capture();
                            bezierKeyframes.Add(neighbor.keyframe);
                        }

                        // Regroups the changed neighbors by track, so one
                        // UIEvent_AnimationKeyframesChanged is sent per track.
                        Dictionary<BotAnimationTrack, List<BotKeyframe>> tempFrameTracks = AnimationManager.Instance.selectedAnimationClip.GetTracksForKeyframes(bezierKeyframes);
                        foreach (BotAnimationTrack track in tempFrameTracks.Keys)
                        {
                            EventsManager.Instance.SendEvent(new UIEvent_AnimationKeyframesChanged(track, tempFrameTracks[track]));
                        }

                    }


                    StudioUndo.Instance.RegisterCommandState(new KeyframesRemovedCommandState(frameTracks, insertionNeighbors));
                }
            }

            if (StudioSelectionManager.Instance.AnimationMarkerSelectionSet.currentSelection.Count > 0)
            {
                List<AnimationMarker> markers = new();
                foreach (ISelectable selectable in StudioSelectionManager.Instance.AnimationMarkerSelectionSet.currentSelection)
                {
                    markers.Add(selectable as AnimationMarker);
                }

                // A marker with no parentTrack belongs to the clip. The others are grouped by
                // track, because clip and track markers are deleted through different owners.
                Dictionary<BotAnimationTrack, List<AnimationMarker>> markerTracks = new ();
                List<AnimationMarker> clipMarkers = new();
                foreach (AnimationMarker marker in markers)
                {
                    if (marker.parentTrack == null)
                    {
                        clipMarkers.Add(marker);
                    }
                    else
                    {
                        if (!markerTracks.ContainsKey(marker.parentTrack))
                        {
                            markerTracks.Add(marker.parentTrack, new());
                        }

                        markerTracks[marker.parentTrack].Add(marker);
                    }
                }

                if (clipMarkers.Count > 0)
                {
                    AnimationManager.Instance.selectedAnimationClip.DeleteMarkers(clipMarkers);
                }

                foreach (BotAnimationTrack track in markerTracks.Keys)
                {
                    track.DeleteMarkers(markerTracks[track]);
                }

                StudioUndo.Instance.RegisterCommandState(new AnimationMarkersDeletedCommandState(markerTracks, clipMarkers, AnimationManager.Instance.selectedAnimationClip));
            }
        }
        else if(StudioSelectionManager.Instance.AnimationTrackSelectionSet.currentSelection.Count > 0)
        {
            // Each track is stored with its index in its parent clip's track list, so the undo
            // state can record where it was.
            Dictionary<BotAnimationTrack, int> tracksToRemove = new();
            foreach (ISelectable selectable in StudioSelectionManager.Instance.AnimationTrackSelectionSet.currentSelection)
            {
                BotAnimationTrack track = selectable as BotAnimationTrack;
                tracksToRemove.Add(track, track.parentClip.animationTracks.IndexOf(track));
            }

            List<BotAnimationTrack> tracksList = new();
            foreach (BotAnimationTrack track in tracksToRemove.Keys)
            {
                tracksList.Add(track);
            }

            AnimationManager.Instance.RemoveTracks(tracksList);

            // Registered after RemoveTracks, with the original indices captured before removal.
            StudioUndo.Instance.RegisterCommandState(new AnimationTracksRemovedCommandState(tracksToRemove));
        }
    }


    /// <summary>
    /// After copying, the paste button is re-enabled only if something was actually copied.
    /// </summary>
    public void Copy()
    {
        AnimationManager.Instance.copyPaste.CopySelectedFrames();
        pasteButton.desiredInteractableState = AnimationManager.Instance.copyPaste.copiedKeyframes.Count > 0;
    }
    public void Paste()
    {
        AnimationManager.Instance.copyPaste.PasteCopiedFrames();
    }


    /// <summary>
    /// Set the current frame as the start of the work area.
    /// </summary>
    public void SetWorkAreaStart()
    {
        // No-op when the playhead is on the clip's last frame, so the start is never placed there.
        if (AnimationManager.Instance.animationPlayer.selectedFrame == AnimationManager.Instance.selectedAnimationClip.durationInFrames)
        {
            return;
        }

        // Keeps the current work-area length when the new start reaches or passes the end. Take
        // start 10, end 30 (a length of 20) and a duration of 100. With the playhead at 50, the
        // range becomes 50 to 70. At 90, 90 + 20 exceeds 100, so the end clamps to 100. At 20 only
        // the start moves, giving 20 to 30.
        int difference = AnimationManager.Instance.animationPlayer.workAreaEnd - AnimationManager.Instance.animationPlayer.workAreaStart;
        AnimationManager.Instance.animationPlayer.workAreaStart = AnimationManager.Instance.animationPlayer.selectedFrame;
        if (AnimationManager.Instance.animationPlayer.selectedFrame >= AnimationManager.Instance.animationPlayer.workAreaEnd)
        {
            if (AnimationManager.Instance.SelectedFrame + difference > AnimationManager.Instance.selectedAnimationClip.durationInFrames)
            {
                AnimationManager.Instance.animationPlayer.workAreaEnd = AnimationManager.Instance.selectedAnimationClip.durationInFrames;
            }
            else
            {
                AnimationManager.Instance.animationPlayer.workAreaEnd = AnimationManager.Instance.animationPlayer.workAreaStart + difference;
            }
        }

        EventsManager.Instance.SendEvent(new UIEvent_AnimtionViewPlayRangeChanged());
    }

    /// <summary>
    /// Set the current frame as the end of the work area.
    /// </summary>
    public void SetWorkAreaEnd()
    {
        // No-op when the playhead is on frame 0, so the end is never placed there.
        if (AnimationManager.Instance.animationPlayer.selectedFrame == 0)
        {
            return;
        }

        // Mirror of SetWorkAreaStart. Take start 40 and end 60 (a length of 20). With the playhead
        // at 30, the range becomes 10 to 30. At 10, 10 - 20 is below 0, so the start clamps to 0.
        // At 50 only the end moves, giving 40 to 50.
        int difference = AnimationManager.Instance.animationPlayer.workAreaEnd - AnimationManager.Instance.animationPlayer.workAreaStart;
        AnimationManager.Instance.animationPlayer.workAreaEnd = AnimationManager.Instance.animationPlayer.selectedFrame;
        if (AnimationManager.Instance.animationPlayer.selectedFrame <= AnimationManager.Instance.animationPlayer.workAreaStart)
        {
            if (AnimationManager.Instance.SelectedFrame - difference < 0)
            {
                AnimationManager.Instance.animationPlayer.workAreaStart = 0;
            }
            else
            {
                AnimationManager.Instance.animationPlayer.workAreaStart = AnimationManager.Instance.animationPlayer.workAreaEnd - difference;
            }

        }

        EventsManager.Instance.SendEvent(new UIEvent_AnimtionViewPlayRangeChanged());
    }

    #endregion

    /// <summary>
    /// Three states. If simulation is impossible, the badge shows the simCouldnt tint. If it is
    /// possible but not ready, the badge shows the simCleared tint. If it is ready, the badge is
    /// hidden, the view dropdown and clear button appear, and the dropdown resets to index 0
    /// without raising its change callback. The progress image is hidden in all three.
    /// </summary>
    private void UpdateSimStatus()
    {
        if (!SimulationManager.Instance.CouldSimulate)
        {
            simStatusBadge.gameObject.SetActive(true);
            simStatusBadge.color = simCouldnt;
            simTypeDropdownParent.SetActive(false);
            clearSimBadge.SetActive(false);
        }
        else if (!SimulationManager.Instance.SimulationReady)
        {
            simStatusBadge.gameObject.SetActive(true);
            simStatusBadge.color = simCleared;
            simTypeDropdownParent.SetActive(false);
            clearSimBadge.SetActive(false);
        }
        else
        {
            simStatusBadge.gameObject.SetActive(false);
            simTypeDropdownParent.SetActive(true);
            clearSimBadge.SetActive(true);

            simTypeDropdown.SetValueWithoutNotify(0);
        }

        simProgressImage.gameObject.SetActive(false);
    }

    /// <summary>
    /// One button with three outcomes: start a simulation when possible and none is ready, clear it
    /// when one is ready, otherwise show a modal explaining the requirement.
    /// </summary>
    public void Simulate()
    {
        if (SimulationManager.Instance.CouldSimulate && !SimulationManager.Instance.SimulationReady)
        {
            SimulationManager.Instance.BeginSimulation();
        }
        else if (SimulationManager.Instance.SimulationReady)
        {
            SimulationManager.Instance.ClearSim();
        }
        else
        {
            GenericModalData data = new GenericModalData("Can't Simulate", "Simulation requires at least one Physics Chain with joints in the project.");
            EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(data));
        }
    }

    /// <summary>
    /// Maps the dropdown index to a view event. Values other than 0 and 1 send nothing.
    /// </summary>
    public void SetSimViewType(int viewType)
    {
        switch (viewType)
        {
            case 0:
                EventsManager.Instance.SendEvent(new UIEvent_SimulationViewChanged_Divergence());
                break;
            case 1:
                EventsManager.Instance.SendEvent(new UIEvent_SimulationViewChanged_SimOnly());

                break;
        }
    }

    #region Markers

    /// <summary>
    /// With tracks selected, a marker is added to each of them at the playhead. Otherwise a single
    /// clip-level marker is added. Tracks whose AddMarker returns null are skipped, and an undo
    /// state is registered only if at least one marker was created.
    /// </summary>
    public void AddMarker()
    {
        List<ISelectable> selectedTracks = StudioSelectionManager.Instance.AnimationTrackSelectionSet.currentSelection;

        if (selectedTracks.Count > 0)
        {
            Dictionary<BotAnimationTrack, List<AnimationMarker>> tracksToMarkers = new ();
            foreach (ISelectable selectableTrack in selectedTracks)
            {
                AnimationMarker newMarker = (selectableTrack as BotAnimationTrack).AddMarker(AnimationManager.Instance.animationPlayer.selectedFrame);
                if (newMarker != null)
                {
                    tracksToMarkers.Add(selectableTrack as BotAnimationTrack, new() { newMarker });
                }
            }

            if (tracksToMarkers.Count > 0)
            {
                StudioUndo.Instance.RegisterCommandState(new AnimationMarkersCreatedCommandState(tracksToMarkers, AnimationManager.Instance.selectedAnimationClip, new()));
            }
        }
        else
        {
            AnimationMarker newMarker = AnimationManager.Instance.selectedAnimationClip.AddMarker(AnimationManager.Instance.animationPlayer.selectedFrame);
            if(newMarker != null)
            {
                StudioUndo.Instance.RegisterCommandState(new AnimationMarkersCreatedCommandState(new(), AnimationManager.Instance.selectedAnimationClip, new() { newMarker }));
            }
        }
    }

    /// <summary>
    /// Deletes the selected markers. With none selected, it falls back: if tracks are selected, all
    /// markers on those of them that are expanded; if no tracks are selected, every clip-level
    /// marker. The undo state is registered even when both lists end up empty.
    /// </summary>
    public void DeleteMarkers()
    {
        List<AnimationMarker> animationMarkers = new List<AnimationMarker>();
        foreach(ISelectable selected in StudioSelectionManager.Instance.AnimationMarkerSelectionSet.currentSelection)
        {
            animationMarkers.Add(selected as AnimationMarker);
        }

        Dictionary<BotAnimationTrack, List<AnimationMarker>> markerTracks = new();
        List<AnimationMarker> clipMarkers = new();

        if (animationMarkers.Count == 0)
        {
            if(StudioSelectionManager.Instance.AnimationTrackSelectionSet.currentSelection.Count > 0)
            {
                foreach (ISelectable track in StudioSelectionManager.Instance.AnimationTrackSelectionSet.currentSelection)
                {
                    if (animationTracksView.GetExpandedTracks().Contains(track as BotAnimationTrack))
                    {
                        if((track as BotAnimationTrack).markers.Count > 0)
                        {
                            List<AnimationMarker> trackMarkers = new();
                            // The markers are copied into a new list rather than passing the
                            // track's own list to DeleteMarkers.
                            trackMarkers.AddRange((track as BotAnimationTrack).markers);
                            markerTracks.Add(track as BotAnimationTrack, trackMarkers);
                        }
                    }
                }
            }
            else
            {
                clipMarkers.AddRange(AnimationManager.Instance.selectedAnimationClip.markers);
            }
        }
        else
        {
            foreach (AnimationMarker marker in animationMarkers)
            {
                if (marker.parentTrack == null)
                {
                    clipMarkers.Add(marker);
                }
                else
                {
                    if (!markerTracks.ContainsKey(marker.parentTrack))
                    {
                        markerTracks.Add(marker.parentTrack, new());
                    }

                    markerTracks[marker.parentTrack].Add(marker);
                }
            }
        }

        if (clipMarkers.Count > 0)
        {
            AnimationManager.Instance.selectedAnimationClip.DeleteMarkers(clipMarkers);
        }

        foreach (BotAnimationTrack track in markerTracks.Keys)
        {
            track.DeleteMarkers(markerTracks[track]);
        }

        StudioUndo.Instance.RegisterCommandState(new AnimationMarkersDeletedCommandState(markerTracks, clipMarkers, AnimationManager.Instance.selectedAnimationClip));
    }

    /// <summary>
    /// Applies the same fallback rules as DeleteMarkers, so the button is enabled exactly when that
    /// method would find at least one marker.
    /// </summary>
    void UpdateDeleteMarkersButtonState()
    {
        if (StudioSelectionManager.Instance.AnimationMarkerSelectionSet.currentSelection.Count > 0)
        {
            deleteMarkersButton.desiredInteractableState = true;
        }
        else
        {
            if(StudioSelectionManager.Instance.AnimationTrackSelectionSet.currentSelection.Count > 0)
            {
                foreach (ISelectable track in StudioSelectionManager.Instance.AnimationTrackSelectionSet.currentSelection)
                {
                    if(animationTracksView.GetExpandedTracks().Contains(track as BotAnimationTrack) && (track as BotAnimationTrack).markers.Count > 0)
                    {
                        deleteMarkersButton.desiredInteractableState = true;
                        // Returns at the first expanded track that has markers; the false
                        // assignment below runs only if none qualifies.
                        return;
                    }
                }
                deleteMarkersButton.desiredInteractableState = false;
            }
            else
            {
                if (AnimationManager.Instance.selectedAnimationClip.markers.Count > 0)
                {
                    deleteMarkersButton.desiredInteractableState = true;
                }
                else
                {
                    deleteMarkersButton.desiredInteractableState = false;
                }
            }
        }
    }


    #endregion

    #region Retarget Animation

    /// <summary>
    /// Starts retargeting only when exactly one track is selected. The candidate parts depend on
    /// the track's type. Candidates that already have a track in the clip, or that another
    /// animatable obscures, are dropped. The user then picks from the rest through part indication
    /// while a hint with a cancel action is shown.
    /// </summary>
    public void RetargetSelectedTrack()
    {
        BotAnimationTrack selectedTrack = StudioSelectionManager.Instance.AnimationTrackSelectionSet.GetSingleSelectedItemIfOnlySelected() as BotAnimationTrack;
        if (selectedTrack == null)
        {
            return;
        }

        List<Part> possibleTargets = new();

        if (selectedTrack is MovementAnimationTrack)
        {
            possibleTargets.AddRange(PartDepot.Instance.GetParts<Motor>());
            possibleTargets.AddRange(PartDepot.Instance.GetParts<ArticulationJoint>());
            possibleTargets.AddRange(PartDepot.Instance.GetParts<CurvedEventCaster>());
        }
        else if (selectedTrack is DimensionalAnimationTrack)
        {
            possibleTargets.AddRange(PartDepot.Instance.GetParts<PoseBlend>());
        }
        else if (selectedTrack is OnOffAnimationTrack)
        {
            possibleTargets.AddRange(PartDepot.Instance.GetParts<OnOffEventCaster>());
        }
        else if (selectedTrack is TriggerAnimationTrack)
        {
            possibleTargets.AddRange(PartDepot.Instance.GetParts<TriggerEventCaster>());
        }

        List<ISelectable> cleanedValidParts = new();
        foreach (Part possibleTarget in possibleTargets)
        {
            if (AnimationManager.Instance.selectedAnimationClip.GetAnimationTrackForAnimatable(possibleTarget as IAnimatable) == null && 
                AnimationManager.Instance.selectedAnimationClip.GetAnimatableThatObscuresAnimatable(possibleTarget as IAnimatable) == null)
            {
                // A dimensional track may only move to a pose blend with the same set of X, Y and
                // Z internal tracks. A throwaway track is created from the candidate just to
                // compare which axes are null.
                if(selectedTrack is DimensionalAnimationTrack)
                {
                    bool isNullTrackXForSelected = (selectedTrack as DimensionalAnimationTrack).internalTrackX == null;
                    bool isNullTrackYForSelected = (selectedTrack as DimensionalAnimationTrack).internalTrackY == null;
                    bool isNullTrackZForSelected = (selectedTrack as DimensionalAnimationTrack).internalTrackZ == null;

                    BotAnimationTrack tempForCheck = (possibleTarget as IAnimatable).CreateNewTrack(AnimationManager.Instance.selectedAnimationClip);
                    bool isNullTrackXForTemp = (tempForCheck as DimensionalAnimationTrack).internalTrackX == null;
                    bool isNullTrackYForTemp = (tempForCheck as DimensionalAnimationTrack).internalTrackY == null;
                    bool isNullTrackZForTemp = (tempForCheck as DimensionalAnimationTrack).internalTrackZ == null;

                    if(isNullTrackXForSelected != isNullTrackXForTemp ||
                        isNullTrackYForSelected != isNullTrackYForTemp ||
                        isNullTrackZForSelected != isNullTrackZForTemp)
                    {
                        continue;
                    }
                }

                cleanedValidParts.Add(possibleTarget);
            }
        }

        // Runs when the user picks a part. The pick is accepted only if it is in the filtered
        // list. The old and new animatable are recorded in separate maps for the undo state. The
        // hint is ended in every case, including a null pick.
        Action<ISelectable> postSelect = (ISelectable selected) => {
            if (selected != null && cleanedValidParts.Contains(selected))
            {
                Dictionary<BotAnimationTrack, IAnimatable> oldAnims = new Dictionary<BotAnimationTrack, IAnimatable>();
                oldAnims.Add(selectedTrack, selectedTrack.animatable);
                selectedTrack.animatable = selected as IAnimatable;

                Dictionary<BotAnimationTrack, IAnimatable> newAnims = new Dictionary<BotAnimationTrack, IAnimatable>();
                newAnims.Add(selectedTrack, selectedTrack.animatable);

                StudioUndo.Instance.RegisterCommandState(new AnimationTracksRetargetedCommandState(oldAnims, newAnims));
            }

            EventsManager.Instance.SendEvent(new UIEvent_EndHint());
        };

        StudioSelectionManager.Instance.PartSelectionSet.BeginIndication(cleanedValidParts, postSelect);

        // Cancelling from the hint stops the part indication begun above.
        Action onCancel = () => {
            StudioSelectionManager.Instance.PartSelectionSet.CancelIndication();
        };

        EventsManager.Instance.SendEvent(new UIEvent_ShowHint("Retarget this animation track", "Select a Part to set as the new target of this animation track.", onCancel));


    }

    /// <summary>
    /// Track selection decides both the delete-markers fallback and whether retarget is offered.
    /// </summary>
    void OnTrackSelectionChanged(List<ISelectable> selectedItems, List<ISelectable> newlySelected, List<ISelectable> unselected)
    {
        UpdateDeleteMarkersButtonState();
        UpdateRetargetStatus();
    }

    void OnMarkerSelectionChanged(List<ISelectable> selectedItems, List<ISelectable> newlySelected, List<ISelectable> unselected)
    {
        UpdateDeleteMarkersButtonState();
    }


    #endregion

    #region IK Status

    /// <summary>
    /// The IK lock control appears only when a single IKChain is the only selected part. The toggle
    /// is set from the chain's animLocked and the image alpha is snapped to match, with no fade.
    /// </summary>
    void UpdateIKStatus()
    {
        ISelectable selectable = StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected();
        if(selectable != null && selectable is IKChain)
        {
            IKChain chain = selectable as IKChain;
            ikLockParent.SetActive(true);
            ikLockToggle.SetState(chain.animLocked, false);
            ikSelectorImage.alpha = chain.animLocked ? 1 : 0;
        }
        else
        {
            ikLockParent.SetActive(false);
        }
    }

    #endregion

    #region Retarget Track

    public void UpdateRetargetStatus()
    {
        ISelectable selectable = StudioSelectionManager.Instance.AnimationTrackSelectionSet.GetSingleSelectedItemIfOnlySelected();
        // The as cast yields null for a non-track item, and null is not an AudioAnimationTrack, so
        // any single selection other than an audio track shows the control.
        if(selectable != null && (selectable as BotAnimationTrack) is not AudioAnimationTrack)
        {
            retargetParent.SetActive(true);
        }
        else
        {
            retargetParent.SetActive(false);
        }
    }

    #endregion

    #region IK Lock

    /// <summary>
    /// Applies the toggle only when exactly one IKChain part is selected. It stores the lock on the
    /// chain, fades the indicator over 0.25s and broadcasts UIEvent_IKLockChanged with the chain
    /// and its new state.
    /// </summary>
    public void HandleIKLockToggle(bool on)
    {
        ISelectable selectable = StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected();
        if(selectable != null && selectable is IKChain)
        {
            IKChain chain = selectable as IKChain;
            chain.animLocked = on;
            ikSelectorImage.DOFade(chain.animLocked ? 1 : 0, 0.25f).SetEase(Ease.OutQuad);
            EventsManager.Instance.SendEvent(new UIEvent_IKLockChanged(chain, on));
        }
    }

    /// <summary>
    /// Any single-item part selection change re-evaluates whether the IK lock control applies.
    /// </summary>
    private void onSingleItemSelectionChanged(ISelectable selectedItem)
    {
        UpdateIKStatus();
    }

    #endregion
}
