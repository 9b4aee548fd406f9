/*
 * Opens the media selection modal for custom models with no preselected paths; choosing a path
 * spawns parts for it and then closes the modal. The draggedOut flag is not used.
 */
using System.Collections.Generic;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;

public class CreateCellCustomModel : CreateCell
{
    public override void DoCreate(bool draggedOut)
    {
        EventsManager.Instance.SendEvent(new UIEvent_ShowMediaSelectModal(CustomModelManager.Instance, new List<MediaPath>(), (MediaPath mediaPath) =>
        {
            CustomModelManager.Instance.SpawnPartsForMediaPath(mediaPath);
            EventsManager.Instance.SendEvent(new UIEvent_HideMediaSelectModal());
        }, null, "Choose a Custom Model", "Choose the model to use for a new structure part."));
    }
}
