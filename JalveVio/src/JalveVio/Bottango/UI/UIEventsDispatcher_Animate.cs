/*
 * Keeps the part, animation track and keyframe selections in step with each other while the
 * animate view is active. On activation it caches the current tool, switches to View (or Move when
 * a lone IKChain is selected), builds IK equivalents for every IKChain, jogs playback and
 * subscribes three selection handlers; deactivation unsubscribes them and restores the tool. Each
 * handler copies its change into the other selection sets and raises an ignore flag around those
 * writes, so the change events they fire do not bounce back. HandleEvent records whether the graph
 * view is showing and flags keyframe removals so that the next keyframe selection change is
 * skipped.
 */
using System.Collections.Generic;
using TMPro;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.UI;

namespace JalveVio.Bottango.UI
{
    public class UIEventsDispatcher_Animate : UIEventsDispatcher
    {
        /// <summary>
        /// Each flag is set just before a handler writes into another selection set and cleared
        /// right after. While it is set, the handler for that set returns at once instead of
        /// propagating the change again.
        /// </summary>
        private bool ignorePartSelectionChanges = false;
        private bool ignoreTrackSelectionChanges = false;
        private bool ignoreKeyframeSelectionChanges = false;

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        /// <summary>
        /// Tool that was active before activation; SetThisDispatcherInactive sets it back.
        /// </summary>
        ToolsManager.Tool cachedTool;
        public override void SetThisDispatcherActive()
        {
            cachedTool = ToolsManager.Instance.activeTool;
            ToolsManager.Instance.SetActiveTool(ToolsManager.Tool.View);
            // Move replaces View only when the single selected part is an IKChain.
            if (StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected() is IKChain)
                ToolsManager.Instance.SetActiveTool(ToolsManager.Tool.Move);

            DeleteBlockerHack.Instance.blockDelete = true;

            List<IKChain> chains = PartDepot.Instance.GetParts<IKChain>();
            foreach (IKChain chain in chains)
            {
                // Chains are built before the jog so the pose applied at the current playtime
                // includes them; IKManager.ClearAllChains runs on deactivation.
                IKManager.Instance.BuildChainEquivilent(chain);
            }
            AnimationManager.Instance.animationPlayer.JogToCurrentPlaytime(false, true, null);

            // These subscriptions are removed in SetThisDispatcherInactive; activating twice
            // without deactivating would register each handler twice.
            StudioSelectionManager.Instance.AnimationTrackSelectionSet.onSelectionChanged += OnAnimationTrackSelectionChanged;
            StudioSelectionManager.Instance.PartSelectionSet.onSelectionChanged += OnPartSelectionChanged;
            StudioSelectionManager.Instance.KeyframeSelectionSet.onSelectionChanged += OnKeyframeSelectionChanged;
            base.SetThisDispatcherActive();
        }

        /// <summary>
        /// Set by the graph/dope entered events; while true, keyframe selection does not drive
        /// track selection.
        /// </summary>
        bool inGraph;
        /// <summary>
        /// One-shot flag: the next keyframe selection change after a removal is swallowed and the
        /// flag is cleared.
        /// </summary>
        bool removedKeyframesToConsume;
        public override void HandleEvent(BaseEvent baseEvent)
        {
            switch (baseEvent)
            {
                case UIEvent_AnimationViewEnteredGraph _:
                    inGraph = true;
                    return;
                case UIEvent_AnimationViewEnteredDope _:
                    inGraph = false;
                    return;
                // For a newly selected clip, track and keyframe handlers are muted, keyframes are
                // cleared and the part handler is rerun so tracks and solo state are rebuilt
                // against the new clip before drawing is signalled.
                case UIEvent_BotAnimationClipSelected _:

                    EventsManager.Instance.SendEvent(new UIEvent_ResetForAnimationClip());

                    ignoreTrackSelectionChanges = true;
                    ignoreKeyframeSelectionChanges = true;


                    StudioSelectionManager.Instance.KeyframeSelectionSet.ClearSelection();


                    // Both change lists are empty, so the keyframe-removal loop inside does
                    // nothing; tracks are rebuilt from SelectionUtil.CurrentSelectionToParts
                    // rather than the list passed here.
                    OnPartSelectionChanged(StudioSelectionManager.Instance.PartSelectionSet.currentSelection, new List<ISelectable>(), new List<ISelectable>());

                    ignoreTrackSelectionChanges = false;
                    ignoreKeyframeSelectionChanges = false;


                    EventsManager.Instance.SendEvent(new UIEvent_ReadyToDrawBotAnimationClip());
                    break;

                case UIEvent_AnimationKeyframesRemovedFromTrack _:
                    removedKeyframesToConsume = true;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Makes the Part behind each selected track the part selection, then removes the keyframes
        /// of every unselected track from the keyframe selection.
        /// </summary>
        private void OnAnimationTrackSelectionChanged(List<ISelectable> selectedItems, List<ISelectable> newlySelected, List<ISelectable> unselected)
        {
            if (ignoreTrackSelectionChanges) return;
            

            List<ISelectable> list = new List<ISelectable>();
            foreach (ISelectable selectable in selectedItems)
            {
                if (selectable is BotAnimationTrack)
                {
                    BotAnimationTrack track = selectable as BotAnimationTrack;
                    if(track.animatable != null && track.animatable is Part)
                        list.Add(track.animatable as Part);
                }
            }
            // With a lone IKChain selected, the part selection is left as it is so the chain stays
            // selected.
            if (StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected() is IKChain) { }
            else
            {
                ignorePartSelectionChanges = true;
                StudioSelectionManager.Instance.PartSelectionSet.SetSelection(list);
                ignorePartSelectionChanges = false;
            }
            ignoreKeyframeSelectionChanges = true;

            List<ISelectable> list2 = new List<ISelectable>();
            // Each unselected item is treated as a BotAnimationTrack.
            foreach (ISelectable selectable in unselected)
            {
                BotAnimationTrack track = selectable as BotAnimationTrack;
                foreach (BotKeyframe keyframe in track.keyframes)
                {
                    list2.Add(keyframe);
                }
            }
            StudioSelectionManager.Instance.KeyframeSelectionSet.RemoveFromSelection(list2);

            ignoreKeyframeSelectionChanges = false;
        }

        /// <summary>
        /// Every selected IAnimatable part is mapped to its track in the selected clip, and that
        /// track is both selected and soloed; if two parts resolve to the same track it is added
        /// once.
        /// </summary>
        private void OnPartSelectionChanged(List<ISelectable> selectedItems, List<ISelectable> newlySelected, List<ISelectable> unselected)
        {
            if (ignorePartSelectionChanges) return;

            List<ISelectable> tracks = new List<ISelectable>();
            List<BotAnimationTrack> soloableTracks = new List<BotAnimationTrack>();
            foreach (Part part in SelectionUtil.CurrentSelectionToParts())
            {
                if (part is IAnimatable)
                {
                    BotAnimationTrack track = AnimationManager.Instance.selectedAnimationClip.GetAnimationTrackForAnimatable(part as IAnimatable);
                    if (track != null && !tracks.Contains(track))
                        tracks.Add(track);
                    if (track != null && !soloableTracks.Contains(track))
                        soloableTracks.Add(track);
                }
            }

            ignoreTrackSelectionChanges = true;
            StudioSelectionManager.Instance.AnimationTrackSelectionSet.SetSelection(tracks);
            AnimationManager.Instance.soloTracks.SetSoloedTracks(soloableTracks);
            ignoreTrackSelectionChanges = false;
            ignoreKeyframeSelectionChanges = true;

            // Keyframes on the tracks of parts that were just unselected are dropped from the
            // keyframe selection.
            List<ISelectable> list2 = new List<ISelectable>();
            foreach (ISelectable selectable in unselected)
            {
                if (selectable is IAnimatable)
                {
                    BotAnimationTrack track = AnimationManager.Instance.selectedAnimationClip.GetAnimationTrackForAnimatable(selectable as IAnimatable);
                    if (track != null)
                    {
                        foreach (BotKeyframe keyframe in track.keyframes)
                        {
                            if (!list2.Contains(keyframe))
                                list2.Add(keyframe); ;
                        }
                    }
                }
            }
            StudioSelectionManager.Instance.KeyframeSelectionSet.RemoveFromSelection(list2);

            ignoreKeyframeSelectionChanges = false;
        }

        private void OnKeyframeSelectionChanged(List<ISelectable> selectedItems, List<ISelectable> newlySelected, List<ISelectable> unselected)
        {
            // Order of checks: the ignore flag first, then the pending removal flag is consumed,
            // and only then is the graph view checked.
            if (ignoreKeyframeSelectionChanges) return;
            if(removedKeyframesToConsume)
            {
                removedKeyframesToConsume = false;
                return;
            }
            if (inGraph) return;
            List<ISelectable> tracks = new List<ISelectable>();
            List<BotAnimationTrack> soloableTracks = new List<BotAnimationTrack>();
            foreach (ISelectable selectable in selectedItems)
            {
                BotAnimationTrack track = (selectable as BotKeyframe).animationTrack;
                // A keyframe on a MovementAnimationTrack that has a parentDimensionalTrack selects
                // and solos the parent track instead.
                if (track is MovementAnimationTrack && (track as MovementAnimationTrack).parentDimensionalTrack != null)
                    track = (track as MovementAnimationTrack).parentDimensionalTrack;

                if (!tracks.Contains(track))
                    tracks.Add(track);
                if (!soloableTracks.Contains(track))
                    soloableTracks.Add(track);
            }
            // This write is not guarded by ignoreTrackSelectionChanges, so
            // OnAnimationTrackSelectionChanged runs and updates the part selection from these
            // tracks.
            StudioSelectionManager.Instance.AnimationTrackSelectionSet.SetSelection(tracks);
            AnimationManager.Instance.soloTracks.SetSoloedTracks(soloableTracks);
        }

        /// <summary>
        /// Stops movement, restores the cached tool, unsubscribes the three handlers and clears all
        /// IK chains.
        /// </summary>
        public override void SetThisDispatcherInactive()
        {
            MovementManager.Instance.Stop();
            ToolsManager.Instance.SetActiveTool(cachedTool);
            StudioSelectionManager.Instance.AnimationTrackSelectionSet.onSelectionChanged -= OnAnimationTrackSelectionChanged;
            StudioSelectionManager.Instance.PartSelectionSet.onSelectionChanged -= OnPartSelectionChanged;
            StudioSelectionManager.Instance.KeyframeSelectionSet.onSelectionChanged -= OnKeyframeSelectionChanged;
            IKManager.Instance.ClearAllChains();
        }
    }
}
