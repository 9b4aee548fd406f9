/*
 * Shows the app version, opens the EULA and privacy pages in the browser, and closes by sending a
 * dismiss-about event rather than hiding itself.
 */
using TMPro;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using JalveVio.Bottango.UI;
using UnityEngine;

public class AboutMenu : BaseMenu
{
    [SerializeField]
    private TextMeshProUGUI versionText;

    public override void Configure()
    {
        versionText.text = Application.version;
    }

    public void OpenEULA()
    {
        Application.OpenURL("http://www.studio-app.example/eula");
    }

    public void OpenPrivacy()
    {
        Application.OpenURL("http://www.studio-app.example/privacy");
    }

    public void Close()
    {
        EventsManager.Instance.SendEvent(new UIEvent_DismissAbout());
    }
}
