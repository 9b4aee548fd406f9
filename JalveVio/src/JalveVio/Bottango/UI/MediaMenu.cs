/*
 * Lists the audio tracks and custom models as subcells cloned from two hidden templates, keyed by
 * MediaPath in mediaToSubcells. Configure builds a cell for every media item the two managers
 * already hold. HandleEvent then keeps the list in step with added, removed and path-changed
 * events, and refreshes all views after a Save As. AddAudioTrack and AddCustomModel open a file
 * browser filtered to each manager's extensions and surround the dialog with opened and closed
 * events. Every add or remove re-evaluates the two empty-list warnings.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

using JalveVio.Core.Events;
using JalveVio.Core.Utility;
using JalveVio.Core.UI;
using Crosstales.FB;

namespace JalveVio.Bottango.UI
{
    public class MediaMenu : BaseMenu
    {
        [SerializeField]
        private GameObject audioTrackSubcellTemplate;

        [SerializeField]
        private GameObject customModelSubcellTemplate;

        [SerializeField]
        private GameObject noAudioWarning;

        [SerializeField]
        private GameObject noModelsWarning;

        /// <summary>
        /// One subcell per media path across both managers; Add throws on a repeated path, so each
        /// path can have only one cell.
        /// </summary>
        private Dictionary<MediaPath, MediaSubcell> mediaToSubcells = new Dictionary<MediaPath, MediaSubcell>();


        public override void Configure()
        {
            base.Configure();

            // The templates stay hidden and are switched on only briefly while AddTrackCell clones
            // them.
            audioTrackSubcellTemplate.gameObject.SetActive(false);
            customModelSubcellTemplate.gameObject.SetActive(false);
            foreach (MediaPath path in AudioManager.Instance.GetAllMedia())
            {
                AddTrackCell(AudioManager.Instance, path, audioTrackSubcellTemplate);
            }
            foreach (MediaPath path in CustomModelManager.Instance.GetAllMedia())
            {
                AddTrackCell(CustomModelManager.Instance, path, customModelSubcellTemplate);
            }

            noAudioWarning.SetActive(AudioManager.Instance.GetAllMedia().Count == 0);
            noModelsWarning.SetActive(CustomModelManager.Instance.GetAllMedia().Count == 0);
        }

        /// <summary>
        /// The opened event goes out before the dialog, and the closed event is deferred to the
        /// next frame through DelayedCallManager. An empty returned path is treated as no file
        /// chosen.
        /// </summary>
        public void AddAudioTrack()
        {
            EventsManager.Instance.SendEvent(new UIEvent_FileBrowswerOpened());
            string filepath = FileBrowser.OpenSingleFile("Open File", "", new string[] { "wav", "ogg" });
            if (filepath != string.Empty)
            {
                AudioManager.Instance.AddMediaFromPath(new MediaPath(filepath));
            }
            DelayedCallManager.Instance.NextFrameCall(() => EventsManager.Instance.SendEvent(new UIEvent_FileBrowswerClosed()));
        }
        public void AddCustomModel()
        {
            EventsManager.Instance.SendEvent(new UIEvent_FileBrowswerOpened());
            string filepath = FileBrowser.OpenSingleFile("Open File", "", new string[] { "fbx", "obj" });
            if (filepath != string.Empty)
            {
                CustomModelManager.Instance.AddMediaFromPath(new MediaPath(filepath));
            }
            DelayedCallManager.Instance.NextFrameCall(() => EventsManager.Instance.SendEvent(new UIEvent_FileBrowswerClosed()));
        }

        public override void HandleEvent(BaseEvent baseEvent)
        {
            base.HandleEvent(baseEvent);

            if(baseEvent is UIEvent_AudioEffectorAdded audioEffectorAddedEvent)
            {
                AddTrackCell(AudioManager.Instance, audioEffectorAddedEvent.audioEffector.mediaPath, audioTrackSubcellTemplate);
            }
            else if (baseEvent is UIEvent_AudioEffectorRemoved audioEffectorRemovedEvent)
            {
                RemoveTrackCell(audioEffectorRemovedEvent.audioEffector.mediaPath);
            }
            else if (baseEvent is UIEvent_CustomModelMediaAdded customModelMediaAddedEvent)
            {
                AddTrackCell(CustomModelManager.Instance, customModelMediaAddedEvent.customModelMedia.mediaPath, customModelSubcellTemplate);
            }
            else if (baseEvent is UIEvent_CustomModelMediaRemoved customModelMediaRemovedEvent)
            {
                RemoveTrackCell(customModelMediaRemovedEvent.customModelMedia.mediaPath);
            }
            else if ( baseEvent is UIEvent_FileSaved fileSavedEvent)
            {
                // Only a Save As refreshes every cell's view; a plain save leaves the cells as
                // they are.
                if (fileSavedEvent.wasSaveAs)
                {
                    foreach(KeyValuePair<MediaPath, MediaSubcell> kvp in mediaToSubcells)
                    {
                        kvp.Value.UpdateView();
                    }
                }
            }
            else if (baseEvent is UIEvent_MediaPathChanged changePathEvent)
            {
                // Moves the existing subcell to the new key. Removing before adding means a new
                // path equal to the original does not hit a duplicate key, and an original path
                // with no cell makes the indexer throw.
                MediaSubcell mediaSubcell = mediaToSubcells[changePathEvent.originalPath];
                mediaToSubcells.Remove(changePathEvent.originalPath);
                mediaToSubcells.Add(changePathEvent.newPath, mediaSubcell);
                mediaSubcell.UpdatePath(changePathEvent.newPath);
            }
        }

        private void AddTrackCell(IMediaProvider mediaProvider, MediaPath path, GameObject template)
        {
            // The template is switched on so the clone starts active and is switched off again
            // after cloning; the clone goes under the template's own parent.
            template.SetActive(true);
            MediaSubcell newSubcell = GameObject.Instantiate(template, template.transform.parent, true).GetComponent<MediaSubcell>();
            newSubcell.Configure(path, mediaProvider, null);

            // Extensions follow the provider: AudioManager accepts wav and ogg, and any other
            // provider accepts fbx and obj, matching the filters in AddAudioTrack and
            // AddCustomModel.
            if(mediaProvider is AudioManager)
            {
                newSubcell.SetValidExtensions(new string[] { "wav", "ogg" });
            }
            else
            {
                newSubcell.SetValidExtensions(new string[] { "fbx", "obj" });
            }

            mediaToSubcells.Add(path, newSubcell);
            template.SetActive(false);

            // The warnings follow the managers' media counts, not the number of cells in
            // mediaToSubcells.
            noAudioWarning.SetActive(AudioManager.Instance.GetAllMedia().Count == 0);
            noModelsWarning.SetActive(CustomModelManager.Instance.GetAllMedia().Count == 0);
        }
        private void RemoveTrackCell(MediaPath path)
        {
            // Unknown paths are ignored, but the warnings are still re-evaluated.
            if (mediaToSubcells.ContainsKey(path))
            {
                Destroy(mediaToSubcells[path].gameObject);
                mediaToSubcells.Remove(path);
            }

            noAudioWarning.SetActive(AudioManager.Instance.GetAllMedia().Count == 0);
            noModelsWarning.SetActive(CustomModelManager.Instance.GetAllMedia().Count == 0);
        }
    }


}
