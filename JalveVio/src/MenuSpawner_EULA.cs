/*
 * Shows and hides the EULA menu on its events. At initial app setup it shows the menu unless
 * PlayerPrefs holds an agreement matching EULAMenu.EULA_VERSION_KEY.
 */
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;

/// <summary>
/// UI component class that handles the spawning of the EULA Menu.
/// </summary>
public class MenuSpawner_EULA : BaseMenuSpawner
{
    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        if (baseEvent is UIEvent_ShowEULA)
        {
            Show();
        }
        else if (baseEvent is UIEvent_DismissEULA)
        {
            Hide();
        }
        else if (baseEvent is UIEvent_AppInitialConfig)
        {
            // A missing entry, or one saved under an older key value, fails the match.
            if (PlayerPrefs.GetString(EULAMenu.EULA_VERSION_AGREED) == string.Empty || PlayerPrefs.GetString(EULAMenu.EULA_VERSION_AGREED) != EULAMenu.EULA_VERSION_KEY)
            {
                Show();
            }
        }
    }

    [ContextMenu("Reset EULA")]
    public void ResetEULA()
    {
        PlayerPrefs.DeleteKey(EULAMenu.EULA_VERSION_AGREED);
    }

    [ContextMenu("Reset All")]
    public void ResetAll()
    {
        // Clears every PlayerPrefs entry, not just the agreement.
        PlayerPrefs.DeleteAll();
    }
}
