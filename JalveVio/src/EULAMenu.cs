/*
 * Gates use of the app on a license agreement. The toggle shows the accept-ready button only after
 * the agreement page has been opened. Accepting stores EULA_VERSION_KEY in PlayerPrefs under
 * EULA_VERSION_AGREED and dismisses the menu. Trying to accept without viewing dismisses the menu
 * and shows a modal whose button brings it back.
 */
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;

/// <summary>
/// UI component class that handles the EULA Menu.
/// </summary>
public class EULAMenu : BaseMenu
{
    /// <summary>
    /// Changing this value makes every earlier stored agreement stop matching, so MenuSpawner_EULA
    /// shows the menu again at startup.
    /// </summary>
    public const string EULA_VERSION_KEY = "EULA_1.1";
    public const string EULA_VERSION_AGREED = "EULA_ACCEPTED";

    [SerializeField]
    private GameObject AcceptButtonNoView;
    [SerializeField]
    private GameObject AcceptButtonYesView;

    [SerializeField]
    private JalveVioToggle acceptToggle;

    /// <summary>
    /// Set when the agreement page is opened and never reset, so it lasts for the life of this menu
    /// instance.
    /// </summary>
    private bool eulaOpened = false;

    public override void Configure()
    {
        AcceptButtonNoView.SetActive(true);
        AcceptButtonYesView.SetActive(false);
        acceptToggle.SetState(false, false);
    }

    public void HandleClickNoView()
    {
        GenericModalData modalData = new GenericModalData("Agree To End User License Agreement", "In order to use Bottango, you must read then agree to the End User License Agreement.");
        modalData.showClose = false;
        modalData.onButtonOneAction = delegate
        {
            EventsManager.Instance.SendEvent(new UIEvent_ShowEULA());
        };
        EventsManager.Instance.SendEvent(new UIEvent_DismissEULA());
        EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(modalData));
    }

    public void HandleView()
    {
        Application.OpenURL("http://www.studio-app.example/eula");
        eulaOpened = true;
    }

    public void HandleClickYesView()
    {
        PlayerPrefs.SetString(EULA_VERSION_AGREED, EULA_VERSION_KEY);
        EventsManager.Instance.SendEvent(new UIEvent_DismissEULA());
    }

    public void HandleToggleClick(bool value)
    {
        if (value && !eulaOpened)
        {
            HandleClickNoView();
        }else if (value && eulaOpened)
        {
            AcceptButtonNoView.SetActive(false);
            AcceptButtonYesView.SetActive(true);
        }
        else
        {
            AcceptButtonNoView.SetActive(true);
            AcceptButtonYesView.SetActive(false);
        }
    }
}
