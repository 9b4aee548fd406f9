/*
 * Keeps one spawned view per keyframe for the animation tracks that a subclass chooses to draw,
 * and keeps the keyframeViews dictionary in step with events for added, removed and changed
 * keyframes, solo changes, zoom and undo. Configure must run first to wire box selection, event
 * registration and the selection callback, and HandleDestroy removes those subscriptions. The
 * subclass decides which tracks are drawn and how views are laid out. This class builds maps from
 * track to keyframes and passes them to UpdateKeyframePositions. HandleSetActive and
 * HandleSetInactive awaken or sleep every view, and views created while active are awakened at
 * once.
 */
using System;
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;
using JalveVio.Ixdevia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace JalveVio.Bottango.UI
{
	public abstract class AnimationKeyframesView : MonoBehaviour, IEventResponder
	{
		/// <summary>
		/// When true, only movement-track keyframes get views. The add event, CreateKeyframeViews
		/// and HandleDrawnTracksChanged each check it, while UpdateAllKeyframePositions skips only
		/// audio tracks under it.
		/// </summary>
		[SerializeField] protected bool renderMovementOnly = true;

		[SerializeField] protected ScrollRect scrollRect;
		[SerializeField] protected TimeStampView timeStampView;

		[SerializeField] protected AnimationKeyframeView keyframeViewTemplate;
		[SerializeField] protected AnimationKeyframeView keyframeViewTemplateAudio;
		[SerializeField] protected AnimationKeyframeView keyframeViewTemplateOnOff;
		[SerializeField] protected AnimationKeyframeView keyframeViewTemplateTrigger;
		[SerializeField] protected AnimationTracksView tracksView;
		[SerializeField] protected AnimationPanel animationPanel;
		[SerializeField] protected AnimationTrackColors colors;
		[SerializeField] protected Transform keyframeSpawnParent;
		[SerializeField] protected UIBoxSelection boxSelection;

		protected bool active = false;
		/// <summary>
		/// Maps each keyframe to its single view. CreateKeyframeViews skips keyframes already
		/// present, so a keyframe listed twice gets only one view.
		/// </summary>
		protected Dictionary<BotKeyframe, AnimationKeyframeView> keyframeViews = new Dictionary<BotKeyframe, AnimationKeyframeView>();

		public abstract void DrawSelectedAnimation();

		protected abstract void UpdateKeyframePositions(Dictionary<BotAnimationTrack, List<BotKeyframe>> keyframes);
		protected abstract List<BotAnimationTrack> GetTracksToDraw();
		protected abstract void HandleSoloChanged(List<BotAnimationTrack> addedTracks, List<BotAnimationTrack> removedTracks, List<BotAnimationTrack> soloedTracks);

		#region Initialization
		public virtual void Configure()
		{
			boxSelection.Configure(
				StudioSelectionManager.Instance.KeyframeSelectionSet,
				null,
				null);

			// Registration is what routes events to HandleEvent, and HandleDestroy unregisters
			// this responder.
			EventsManager.Instance.RegisterResponder(this);
			StudioSelectionManager.Instance.KeyframeSelectionSet.onSelectionChanged += HandleKeyframeSelectionChanged;
		}

		#endregion

		#region Event Handling
		public virtual void HandleEvent(BaseEvent baseEvent)
		{
			switch (baseEvent)
			{
				case UIEvent_AnimationTimeFrameZoomChanged _:
					// If the scroll-list matchers have not finished, the scroll update is deferred
					// until they complete. UpdateScrollPosition unsubscribes itself, so each
					// deferral runs it once.
					if (ScrollListMatcherOrchestrator.instance.MatchersComplete)
					{
						UpdateScrollPosition();
					}
					else
					{
						ScrollListMatcherOrchestrator.OnAllMatchersComplete += UpdateScrollPosition;
					}
					return;
				case UIEvent_AnimationKeyframesChanged animationKeyframesUpdated:
					{
						// Only tracks of the selected clip that this view draws are repositioned.
						if (animationKeyframesUpdated.animationTrack.parentClip != AnimationManager.Instance.selectedAnimationClip || !ShouldDrawTrack(animationKeyframesUpdated.animationTrack))
						{
							return;
						}
						UpdateTrackKeyframePositions(animationKeyframesUpdated.animationTrack);
					}
					return;
				case UIEvent_AnimationKeyframesAddedToTrack keyframeAddedEvent:
					{
						// Added keyframes get views only for drawn tracks of the selected clip,
						// and only for movement tracks when renderMovementOnly is set. After the
						// views are created, that one track is repositioned.
						if (keyframeAddedEvent.animationTrack.parentClip != AnimationManager.Instance.selectedAnimationClip || (renderMovementOnly && !(keyframeAddedEvent.animationTrack is MovementAnimationTrack)) || !ShouldDrawTrack(keyframeAddedEvent.animationTrack))
						{
							return;
						}

						CreateKeyframeViews(keyframeAddedEvent.animationTrack, keyframeAddedEvent.keyframesAdded);
						UpdateTrackKeyframePositions(keyframeAddedEvent.animationTrack);
					}
					return;
				case UIEvent_AnimationKeyframesRemovedFromTrack keyframeRemovedEvent:
					{
						// Removal checks only the clip and not ShouldDrawTrack, so views of a
						// track that is no longer drawn are still cleaned up.
						if (keyframeRemovedEvent.animationTrack.parentClip != AnimationManager.Instance.selectedAnimationClip)
						{
							return;
						}

						RemoveKeyframeViews(keyframeRemovedEvent.animationTrack, keyframeRemovedEvent.keyframesRemoved);
					}
					return;
				case UIEvent_SoloTrackSelectionChanged soloSelectionChanged:
					{
						HandleSoloChanged(soloSelectionChanged.addedTracks, soloSelectionChanged.removedTracks, soloSelectionChanged.currentTracks);
					}
					return;
				case UIEvent_UndoStackChanged undo:
					// Positions are refreshed only when the undo stack change is not a Register
					// and the command state is or contains a keyframe edit.
					if (StudioUndo.CommandStateIsOrContainsType<KeyframeEditedCommandState>(undo.commandState) && undo.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Register)
					{
						UpdateAllKeyframePositions();
					}
					return;
			}
		}
		#endregion

		#region Lifecycle Methods
		public virtual void HandleSetActive()
		{
			// Set before the refresh so that CreateKeyframeViews awakens any view it spawns from
			// now on.
			active = true;

			foreach (AnimationKeyframeView keyframeView in keyframeViews.Values)
			{
				keyframeView.Awaken();
			}

			UpdateEverything();
		}

		public virtual void HandleSetInactive()
		{
			foreach (AnimationKeyframeView keyframeView in keyframeViews.Values)
			{
				keyframeView.Sleep();
			}

			active = false;
		}

		public virtual void HandleDestroy()
		{
			foreach (AnimationKeyframeView keyframeView in keyframeViews.Values)
			{
				keyframeView.Destroy();
			}
			// Drops any scroll update that is still deferred from a zoom change.
			ScrollListMatcherOrchestrator.OnAllMatchersComplete -= UpdateScrollPosition;

			// Managers may already be destroyed during shutdown.
			if (EventsManager.Instance != null)
			{
				EventsManager.Instance.RegisterResponder(this, false);
			}

			if (StudioSelectionManager.Instance != null)
			{
				StudioSelectionManager.Instance.KeyframeSelectionSet.onSelectionChanged -= HandleKeyframeSelectionChanged;
			}
		}

		public virtual void Reset()
		{
			// Views are gathered into a list before being destroyed, and the dictionary is then
			// replaced with an empty one. No view exists again until CreateKeyframeViews runs.
			List<AnimationKeyframeView> list = new List<AnimationKeyframeView>();
			foreach (KeyValuePair<BotKeyframe, AnimationKeyframeView> kvp in keyframeViews)
			{
				list.Add(kvp.Value);
			}
			for (int i = 0; i < list.Count; i++)
			{
				// Each view runs its own Destroy cleanup before its GameObject is destroyed, the
				// same pair used in RemoveKeyframeViews.
				list[i].Destroy();
				Destroy(list[i].gameObject);
			}
			keyframeViews = new Dictionary<BotKeyframe, AnimationKeyframeView>();
		}

		public virtual void UpdateEverything()
		{
			UpdateAllKeyframePositions();
		}

		protected virtual void CreateKeyframeViews(BotAnimationTrack animationTrack, List<BotKeyframe> keyframes)
		{
			if (!ShouldDrawTrack(animationTrack))
			{
				return;
			}

			foreach (BotKeyframe keyframe in keyframes)
			{
				if (!keyframeViews.ContainsKey(keyframe))
				{
					GameObject prefab = null;

					// The type switch picks the template, and the first matching case wins. Under
					// renderMovementOnly, every non-movement case moves on to the next keyframe
					// without spawning. For example, an audio track gets no views when the flag is
					// true and audio-template views when it is false.
					switch (animationTrack)
					{
						case MovementAnimationTrack _:
							prefab = keyframeViewTemplate.gameObject;
							break;
						case AudioAnimationTrack _:
							if (renderMovementOnly)
								continue;
							
							prefab = keyframeViewTemplateAudio.gameObject;
							break;
						case OnOffAnimationTrack _:
							if (renderMovementOnly)
								continue;
							
							prefab = keyframeViewTemplateOnOff.gameObject;
							break;
						case TriggerAnimationTrack _:
							if (renderMovementOnly)
								continue;

							prefab = keyframeViewTemplateTrigger.gameObject;
							break;
						case DimensionalAnimationTrack _:
							if (renderMovementOnly)
								continue;

							break;
						default:
							if (renderMovementOnly)
								continue;

							Debug.LogError("Unsupported animation track type");
							break;
					}

					// The view is spawned under keyframeSpawnParent and bound to its keyframe
					// before it is awakened, which happens only while this view is active, and
					// before it is shown.
					AnimationKeyframeView keyframeView = Instantiate(prefab, keyframeSpawnParent).GetComponent<AnimationKeyframeView>();
					keyframeView.Configure(keyframe);

					if (active)
					{
						keyframeView.Awaken();
					}

					keyframeView.gameObject.SetActive(true);
					keyframeViews.Add(keyframe, keyframeView);
				}
			}
		}

		protected virtual void RemoveKeyframeViews(BotAnimationTrack animationTrack, List<BotKeyframe> keyframes)
		{
			foreach (BotKeyframe keyframe in keyframes)
			{
				// Keyframes with no view are skipped, so removing an unknown or already removed
				// keyframe does nothing.
				if (keyframeViews.ContainsKey(keyframe))
				{
					keyframeViews[keyframe].Destroy();
					Destroy(keyframeViews[keyframe].gameObject);
					keyframeViews.Remove(keyframe);
				}
			}
		}

		/// <summary>
		/// Empty hook for subclasses. Configure subscribes it to keyframe selection changes.
		/// </summary>
		protected virtual void HandleKeyframeSelectionChanged(List<ISelectable> selectedItems, List<ISelectable> newlySelected, List<ISelectable> unselected)
		{

		}

		#endregion

		public virtual void HandleViewportClick()
		{
			// A click on empty viewport clears the keyframe, part, track and marker selections and
			// the solo tracks.
			StudioSelectionManager.Instance.KeyframeSelectionSet.ClearSelection();
			StudioSelectionManager.Instance.PartSelectionSet.ClearSelection();
			StudioSelectionManager.Instance.AnimationTrackSelectionSet.ClearSelection();
			StudioSelectionManager.Instance.AnimationMarkerSelectionSet.ClearSelection();
			AnimationManager.Instance.soloTracks.Clear();
		}

		protected virtual void UpdateScrollPosition()
		{
			// Scrolls horizontally so the selected frame's normalized position lines up and keeps
			// the vertical position. The method then unsubscribes itself, asks the matchers to
			// reevaluate and repositions every keyframe.
			scrollRect.normalizedPosition = new Vector2(
			timeStampView.GetNormalizedPositionOfFrame(AnimationManager.Instance.SelectedFrame),
			scrollRect.normalizedPosition.y);

			ScrollListMatcherOrchestrator.OnAllMatchersComplete -= UpdateScrollPosition;
			ScrollListMatcherOrchestrator.instance.ForceReevaluate(false);

			UpdateAllKeyframePositions();
		}

		public virtual void HandleTracksIndexesChanged()
		{
			UpdateAllKeyframePositions();
		}

		public virtual void HandleTrackAdded(BotAnimationTrack track)
		{
			if (ShouldDrawTrack(track))
			{
				// An added track goes through HandleDrawnTracksChanged only if it is drawn, while
				// removed tracks are passed through unfiltered.
				HandleDrawnTracksChanged(new List<BotAnimationTrack>() { track }, new List<BotAnimationTrack>());
			}
		}

		public virtual void HandleTracksRemoved(List<BotAnimationTrack> tracks)
		{
			HandleDrawnTracksChanged(new List<BotAnimationTrack>(), tracks);
		}

		public AnimationKeyframeView GetViewForKeyframe(BotKeyframe keyframe)
		{
			// Throws KeyNotFoundException when the keyframe has no view, for example a keyframe on
			// a track that is not drawn or a non-movement track under renderMovementOnly.
			return keyframeViews[keyframe];
		}

		protected virtual void UpdateAllKeyframePositions()
		{
			// Maps every drawn track to its full keyframe list. Under renderMovementOnly only
			// audio tracks are left out, so other non-movement tracks still pass keyframes that
			// have no views.
			Dictionary<BotAnimationTrack, List<BotKeyframe>> trackKeyframes = new Dictionary<BotAnimationTrack, List<BotKeyframe>>();

			List<BotAnimationTrack> tracks = GetTracksToDraw();

			foreach (BotAnimationTrack animationTrack in tracks)
			{
				if (renderMovementOnly && animationTrack is AudioAnimationTrack)
					continue;

				// Dictionary.Add throws if GetTracksToDraw returns the same track twice.
				trackKeyframes.Add(animationTrack, animationTrack.keyframes);
			}

			UpdateKeyframePositions(trackKeyframes);
		}

		protected virtual void UpdateTrackKeyframePositions(BotAnimationTrack animationTrack)
		{
			Dictionary<BotAnimationTrack, List<BotKeyframe>> trackKeyframes = new Dictionary<BotAnimationTrack, List<BotKeyframe>>();
			// A map with a single entry, so the subclass lays out only this track.
			trackKeyframes.Add(animationTrack, animationTrack.keyframes);
			UpdateKeyframePositions(trackKeyframes);
		}

		protected virtual bool ShouldDrawTrack(BotAnimationTrack track)
		{
			// Calls GetTracksToDraw on every check and does a linear Contains on the result.
			return GetTracksToDraw().Contains(track);
		}

		protected List<BotAnimationTrack> GetSoloedTracks()
		{
			// Returns the manager's live solo list, not a copy.
			return AnimationManager.Instance.soloTracks.soloedTracks;
		}

		protected virtual void HandleDrawnTracksChanged(List<BotAnimationTrack> addedTracks, List<BotAnimationTrack> removedTracks)
		{
			// Removals run before additions, so a track in both lists ends up with fresh views.
			// Non-graphable tracks are skipped under renderMovementOnly, and one full reposition
			// follows.
			foreach (BotAnimationTrack animationTrack in removedTracks)
			{
				if (!animationTrack.IsGraphable() && renderMovementOnly)
					continue;

				RemoveKeyframeViews(animationTrack, animationTrack.keyframes);
			}

			foreach (BotAnimationTrack animationTrack in addedTracks)
			{
				if (!animationTrack.IsGraphable() && renderMovementOnly)
					continue;

				if (ShouldDrawTrack(animationTrack))
				{
					CreateKeyframeViews(animationTrack, animationTrack.keyframes);
				}
			}

			UpdateAllKeyframePositions();
		}
	}
}
