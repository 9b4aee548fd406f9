/*
 * Shows one media entry's name and path and, when enabled, whether its provider considers the
 * entry valid. Configure stores the path, provider and optional click callback, and the other
 * methods all depend on these. Click, delete, path change and refresh are each routed to the
 * IMediaProvider. Delete goes through a confirmation modal before anything is removed. A path
 * change opens a file browser limited to the extensions set by SetValidExtensions.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using JalveVio.Core.Events;
using JalveVio.Core.Utility;

namespace JalveVio.Bottango.UI
{
    public class MediaSubcell : MonoBehaviour
    {
        [SerializeField]
        protected string deleteWarningHeaderText = string.Empty;
        [SerializeField]
        protected string deleteWarningBodyText = string.Empty;

        [SerializeField]
        protected TextMeshProUGUI titleText;
        [SerializeField]
        protected TextMeshProUGUI pathText;
        [SerializeField]
        protected float errorHeight;
        [SerializeField]
        protected float okHeight;
        [SerializeField]
        protected LayoutElement layoutElement;
        [SerializeField]
        protected TextMeshProUGUI errorText;
        [SerializeField]
        protected GameObject okImage;
        [SerializeField]
        protected GameObject errorImage;
        /// <summary>
        /// When false, UpdateView shows only the name and path and never asks the provider for
        /// validity.
        /// </summary>
        [SerializeField]
        protected bool respondToErrorStatus;

        protected MediaPath mediaPath;
        protected IMediaProvider mediaProvider;
        protected System.Action<MediaPath> onClick;
        protected string[] validExtensions;

        /// <summary>
        /// Must run before any other member, since they all read mediaPath and mediaProvider;
        /// onClick may be null, and MediaMenu passes null.
        /// </summary>
        public virtual void Configure( MediaPath mediaPath, IMediaProvider mediaProvider, System.Action<MediaPath> onClick)
        {
            this.mediaPath = mediaPath;
            this.mediaProvider = mediaProvider;
            this.onClick = onClick;
            UpdateView();
        }
    
        public void SetValidExtensions(string[] extensions)
        {
            validExtensions = extensions;
        }

        public virtual void UpdateView()
        {
            titleText.text = mediaPath.GetName(true);
            pathText.text = mediaPath.GetPath(false);

            if (respondToErrorStatus)
            {
                MediaProviderValidMediaResult result = mediaProvider.MediaIsValid(mediaPath);

                // An invalid entry switches to errorHeight, the error icon and the provider's
                // error string; a valid entry hides the error text and uses okHeight.
                if (result.isValid == false)
                {
                    layoutElement.preferredHeight = errorHeight;
                    errorImage.SetActive(true);
                    okImage.SetActive(false);
                    errorText.gameObject.SetActive(true);
                    errorText.text = result.errorString;
                }
                else
                {
                    layoutElement.preferredHeight = okHeight;
                    errorImage.SetActive(false);
                    okImage.SetActive(true);
                    errorText.gameObject.SetActive(false);
                }
            }

        }


        public virtual void HandleClick()
        {
            if (onClick != null)
            {
                onClick(mediaPath);
            }
        }

        /// <summary>
        /// The media is removed only when the user confirms in the generic modal; this method
        /// itself changes nothing.
        /// </summary>
        public virtual void HandleDelete()
        {
            GenericModalData modalData = new GenericModalData(
                deleteWarningHeaderText,
                deleteWarningBodyText,
                () => mediaProvider.RemoveMedia(mediaPath));

            EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(modalData));
        }

        public void HandlePathChangeClick()
        {
            EventsManager.Instance.SendEvent(new UIEvent_FileBrowswerOpened());
            string filepath = Crosstales.FB.FileBrowser.OpenSingleFile("Open File", "", validExtensions);
            // The closed event is scheduled whether or not a file was chosen.
            DelayedCallManager.Instance.NextFrameCall(() => EventsManager.Instance.SendEvent(new UIEvent_FileBrowswerClosed()));
            if (filepath != string.Empty)
            {
                // A user-chosen path is passed with true, while HandleRefresh passes false when it
                // re-submits the same path.
                mediaProvider.UpdateMediaPath(mediaPath, new MediaPath(filepath), true);
            }
        }

        /// <summary>
        /// Re-submits the current path only while it still validates, then redraws so the status
        /// shows the latest check.
        /// </summary>
        public void HandleRefresh()
        {
            if (mediaProvider.MediaIsValid(mediaPath).isValid)
            {
                mediaProvider.UpdateMediaPath(mediaPath, mediaPath, false);
            }
            UpdateView();
        }

        /// <summary>
        /// Re-points this cell without replacing its provider or click handler; MediaMenu calls it
        /// when a media path changes.
        /// </summary>
        public void UpdatePath(MediaPath path)
        {
            mediaPath = path;
            UpdateView();
        }
    }
}
