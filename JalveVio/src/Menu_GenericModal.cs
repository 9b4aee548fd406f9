/*
 * Displays one GenericModalData. Configure sets the texts, turns on exactly the button objects
 * that the button type uses, and shows the close button according to showClose. Each button
 * handler runs its optional action and then sends the hide event, so every choice closes the
 * modal. When keyboard input is allowed, Update maps Enter to the confirm button.
 */
using TMPro;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.EventSystems;

using static GenericModalData;


/// <summary>
/// The GenericModal is a UI classes that can show a custom title and body text, 1-3 buttons, 
/// all of which have user definable text and follow a user definable action.
/// This script is the generic modal menu itself
/// Further details on the GenericModal can be found in these two scripts:
/// GenericModalSpawner.cs
/// GenericModalData.cs
/// </summary>
public class Menu_GenericModal : BaseMenu
{
    /// <summary>
    /// Null until the first Configure; Update checks for this before reading it.
    /// </summary>
    private GenericModalData data;

    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private TextMeshProUGUI bodyText;

    [SerializeField] private TextMeshProUGUI buttonOneText;
    [SerializeField] private GameObject buttonOneGameobject;

    [SerializeField] private TextMeshProUGUI buttonLeftText;
    [SerializeField] private GameObject buttonLeftGameobject;
    [SerializeField] private TextMeshProUGUI buttonRightText;
    [SerializeField] private GameObject buttonRightGameobject;

    [SerializeField] private TextMeshProUGUI buttonThreeText;
    [SerializeField] private GameObject buttonThreeGameobject;

    [SerializeField] private GameObject buttonCloseGameobject;

    public void Configure(GenericModalData data)
    {
        this.data = data;

        titleText.text = data.titleText;
        bodyText.text = data.bodyText;

        // The three-button layout reuses the left and right buttons and adds a third, while the
        // one-button layout uses its own separate button object.
        switch (data.buttonType)
        {
            case ButtonType.NoButton:
                buttonOneGameobject.SetActive(false);
                buttonLeftGameobject.SetActive(false);
                buttonRightGameobject.SetActive(false);
                buttonThreeGameobject.SetActive(false);
                break;
            case ButtonType.OneButton:
                buttonOneGameobject.SetActive(true);
                buttonLeftGameobject.SetActive(false);
                buttonRightGameobject.SetActive(false);
                buttonThreeGameobject.SetActive(false);
                buttonOneText.text = data.buttonOneText;
                break;
            case ButtonType.TwoButtons:
                buttonOneGameobject.SetActive(false);
                buttonLeftGameobject.SetActive(true);
                buttonRightGameobject.SetActive(true);
                buttonThreeGameobject.SetActive(false);
                buttonLeftText.text = data.buttonLeftText;
                buttonRightText.text = data.buttonRightText;
                break;
            case ButtonType.ThreeButtons:
                buttonOneGameobject.SetActive(false);
                buttonLeftGameobject.SetActive(true);
                buttonRightGameobject.SetActive(true);
                buttonThreeGameobject.SetActive(true);
                buttonLeftText.text = data.buttonLeftText;
                buttonRightText.text = data.buttonRightText;
                buttonThreeText.text = data.buttonThreeText;
                break;
        }

        // The close button is shown or hidden independently of the button type.
        buttonCloseGameobject.SetActive(data.showClose);
    }

    /// <summary>
    /// The close action, if set, runs before the hide event is sent. With no action set, this only
    /// hides the modal; the other button handlers below work the same way.
    /// </summary>
    public void HandleClose()
    {
        if (data.onCloseAction != null)
            data.onCloseAction();

        EventsManager.Instance.SendEvent(new UIEvent_HideGenericModal());
    }

    public void HandleButtonOne()
    {
        if (data.onButtonOneAction != null)
            data.onButtonOneAction();

        EventsManager.Instance.SendEvent(new UIEvent_HideGenericModal());
    }

    public void HandleButtonLeft()
    {
        if (data.onButtonLeftAction != null)
            data.onButtonLeftAction();

        EventsManager.Instance.SendEvent(new UIEvent_HideGenericModal());
    }

    public void HandleButtonRight()
    {
        if (data.onButtonRightAction != null)
            data.onButtonRightAction();

        EventsManager.Instance.SendEvent(new UIEvent_HideGenericModal());
    }

    public void HandleButtonThree()
    {
        if (data.onButtonThreeAction != null)
            data.onButtonThreeAction();

        EventsManager.Instance.SendEvent(new UIEvent_HideGenericModal());
    }

    /// <summary>
    /// Whenever this menu receives a show event, it reconfigures from that event's data, even if it
    /// is already showing.
    /// </summary>
    public override void HandleEvent(JalveVio.Core.Events.BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);
        if (baseEvent is UIEvent_ShowGenericModal)
        {
            UIEvent_ShowGenericModal event_data = baseEvent as UIEvent_ShowGenericModal;
            Configure(event_data.modalData);
        }
    }

    /// <summary>
    /// Only Enter and keypad Enter are read. The selected UI object is cleared first. Then a
    /// one-button modal triggers button one, and a two-button modal triggers the right button,
    /// which is OK in the confirmation preset. Modals with no buttons or three buttons ignore
    /// Enter.
    /// </summary>
    void Update()
    {
        if (data != null && data.allowKeyboardInput)
        {
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                EventSystem.current.SetSelectedGameObject(null);

                if (data.buttonType == ButtonType.OneButton)
                    HandleButtonOne();
                else if (data.buttonType == ButtonType.TwoButtons)
                    HandleButtonRight();
            }
        }
    }
}
