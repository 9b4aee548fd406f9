/*
 * Shows the generic modal on its show event and hides it on its hide event. If a modal is already
 * showing, a second request is queued only when its data sets showEvenIfShown.
 */
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;

public class GenericModalSpawner : BaseMenuSpawner
{
    private GenericModalData cachedData;

    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        if (baseEvent is UIEvent_ShowGenericModal)
        {
            if (!IsShown)
            {
                Show();
            }
            else if ((baseEvent as UIEvent_ShowGenericModal).modalData.showEvenIfShown)
            {
                // Sets the base spawner's flag and keeps the data, so that the next Show call
                // configures the new clone with it.
                showOnHideComplete = true;
                cachedData = (baseEvent as UIEvent_ShowGenericModal).modalData; ;
            }
        }
        else if (baseEvent is UIEvent_HideGenericModal)
        {
            Hide();
        }
    }

    /// <summary>
    /// Only queued data is applied here. On a first show, cachedData is null and the spawner does
    /// not configure the clone itself. The cache is cleared after use so the data is applied only
    /// once.
    /// </summary>
    public override void Show(bool animated = true)
    {
        base.Show(animated);

        if (cachedData != null)
        {
            clone.GetComponent<Menu_GenericModal>().Configure(cachedData);
            cachedData = null;
        }
    }

}
