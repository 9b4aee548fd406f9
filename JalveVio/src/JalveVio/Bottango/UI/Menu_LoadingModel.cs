/*
 * Shows a model loading menu if a custom model load is still running a quarter second after it
 * begins. The spawner caches the load-began event and passes it to the spawned menu's Configure.
 * The menu then tracks progress for each media item and shows both the latest file's percentage
 * and an equal-weighted overall slider.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using JalveVio.Core.Events;
using JalveVio.Core.Utility;
using JalveVio.Core.UI;

namespace JalveVio.Bottango.UI
{
    public class MenuSpawner_LoadingModel : BaseMenuSpawner
    {
        private UIEvent_CustomModelLoadBegan cachedEvent;
        private DelayedCallManager.Call call;

        public override void HandleEvent(BaseEvent baseEvent)
        {
            base.HandleEvent(baseEvent);

            if (baseEvent is UIEvent_CustomModelLoadBegan)
            {
                cachedEvent = baseEvent as UIEvent_CustomModelLoadBegan;
                // Showing waits 0.25 seconds; a load that ends sooner cancels the call, so the
                // menu never appears for that load.
                call = DelayedCallManager.Instance.DelayedCall(0.25f, () => Show());

            }
            else if (baseEvent is UIEvent_CustomModelLoadEnded)
            {
                if (call != null)
                {
                    DelayedCallManager.Instance.CancelCall(call);
                }
                base.Hide(true);
                
            }
        }

        /// <summary>
        /// Hands the cached begin event to the spawned menu, then clears both the event and the
        /// call, so a later end event does not try to cancel a call that has already run.
        /// </summary>
        public override void Show(bool animated = true)
        {
            base.Show(animated);
            clone.GetComponent<Menu_LoadingModel>().Configure(cachedEvent);
            cachedEvent = null;
            call = null;
        }

    }

    public class Menu_LoadingModel : BaseMenu
    {
        [SerializeField]
        private Slider slider;

        [SerializeField]
        private TextMeshProUGUI modelText;

        private CustomModelMedia lastLoadedMedia;

        private Dictionary<CustomModelMedia, float> mediasToProgress = new Dictionary<CustomModelMedia, float>();

        public void Configure(UIEvent_CustomModelLoadBegan spawningEvent)
        {
            foreach (CustomModelMedia media in spawningEvent.mediasLoading)
            {
                mediasToProgress.Add(media, 0);
            }

            lastLoadedMedia = null;
            SetView();
        }

        public override void HandleEvent(BaseEvent baseEvent)
        {
            base.HandleEvent(baseEvent);

            if (baseEvent is UIEvent_CustomModelLoadProgressed progressedEvent)
            {
                lastLoadedMedia = progressedEvent.media;
                // Assigning through the indexer also adds a media item that was not listed in the
                // begin event.
                mediasToProgress[progressedEvent.media] = progressedEvent.progress;
                SetView();
            }
        }
        
        public void SetView()
        {
            if(lastLoadedMedia != null)
            {
                modelText.text = "Loading  " + lastLoadedMedia.mediaPath.GetPath(true) + " " + Mathf.RoundToInt(mediasToProgress[lastLoadedMedia] * 100).ToString() + "%";
            }
            else
            {
                modelText.text = string.Empty;
            }

            // Each media item weighs equally. Two items at 0.5 and 1.0 give 0.5 × 0.5 + 1.0 × 0.5
            // = 0.75. With no items the loop never runs and the slider stays at 0.
            float incrementsPerPerson = 1f / mediasToProgress.Count;

            float totalProgress = 0;
            foreach(CustomModelMedia media in mediasToProgress.Keys)
            {
                totalProgress += mediasToProgress[media] * incrementsPerPerson;
            }

            slider.value = totalProgress;

            // Once the weighted total reaches 1, the per-file text is replaced with the finishing
            // message.
            if(totalProgress >= 1f)
            {
                modelText.text = "Finishing Loading Models. This might take a few seconds...";
            }
        }
    }

}
