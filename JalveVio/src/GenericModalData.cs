/*
 * Plain settings for the generic modal: its texts, which buttons show along with their labels and
 * callbacks, and flags read by the spawner and the menu.
 */
using System;

public class GenericModalData
{
    public enum ButtonType
    {
        NoButton,
        OneButton,
        TwoButtons,
        ThreeButtons,
    }

    public string titleText;
    public string bodyText;

    public ButtonType buttonType;

    public bool showClose;

    /// <summary>
    /// Read by the spawner. When a modal is already showing, only data with this flag set is queued
    /// to show next, and other requests are ignored.
    /// </summary>
    public bool showEvenIfShown = false;

    //one button
    public string buttonOneText = null;
    public Action onButtonOneAction = null;

    //two buttons
    public string buttonLeftText = null;
    public Action onButtonLeftAction = null;
    public string buttonRightText = null;
    public Action onButtonRightAction = null;

    //three buttons
    public string buttonThreeText = null;
    public Action onButtonThreeAction = null;

    //close button behavior can be overwritten optinally
    public Action onCloseAction = null;

    //if true, will allow enter/delete presses to close this modal
    public bool allowKeyboardInput = false;

    public GenericModalData() { }

    /// <summary>
    /// Confirmation preset: Cancel on the left with no action, and OK on the right running the
    /// given action. Enter triggers the right button.
    /// </summary>
    public GenericModalData(string title, string body, Action onButtonRightAction)
    {
        titleText = title;
        bodyText = body;
        buttonType = ButtonType.TwoButtons;
        showClose = true;
        buttonLeftText = "Cancel";
        buttonRightText = "OK";
        this.onButtonRightAction = onButtonRightAction;
        allowKeyboardInput = true;
    }

    /// <summary>
    /// Notice preset: a single OK button with no action, which Enter also triggers.
    /// </summary>
    public GenericModalData(string title, string body)
    {
        titleText = title;
        bodyText = body;
        buttonType = ButtonType.OneButton;
        showClose = true;
        buttonOneText = "OK";
        allowKeyboardInput = true;
    }
}
