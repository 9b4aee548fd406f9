/*
 * Shows an error report built from a logged condition and stack trace, and lets the user copy it
 * to the clipboard, quit the application or export an autosave. Configure assembles the report and
 * decides whether the autosave section appears. UpdateSave then shows either an export button or
 * the path of the exported autosave.
 */
using DG.Tweening;
using TMPro;
using JalveVio.Bottango.UI;
using JalveVio.Core.UI;
using UnityEngine;

public class ExceptionPanel : BaseMenu
{
    [SerializeField] TMP_InputField stackTraceText;
    [SerializeField] CanvasGroup copyConfirmation;
    [SerializeField] GameObject saveButton = default;
    [SerializeField] TextMeshProUGUI savePathText = default;
    [SerializeField] GameObject autosaveSection = default;

    /// <summary>
    /// Keeps the assembled report so Copy copies it rather than whatever the input field currently
    /// holds.
    /// </summary>
    string errorText = string.Empty;

    public void Configure(string condition, string stackTrace, bool showAutoSave)
    {
        string version = "Bottango version: " + Application.version;
        string platform = "Platform: ";
        platform += "OS X";

        // Report lines are joined with CRLF: a header line, version, platform, the log condition,
        // then the stack trace.
        errorText = "You can e-mail this error to error@support.example to help improve Bottango.\r\n" + version + "\r\n" + platform + "\r\n" + condition + "\r\n" + stackTrace;
        stackTraceText.text = errorText;
        // The autosave section appears only when the caller asks for it and an autosave exists.
        if (showAutoSave && StudioSaveLoad.HasAutosave())
        {
            autosaveSection.SetActive(true);       
            UpdateSave();
        }
        else
        {
            autosaveSection.SetActive(false);
        }
    }

    public void OnQuit()
    {
        Application.Quit();
    }

    public void Copy()
    {
        // A TextEditor instance is the route used here to put errorText on the system clipboard.
        TextEditor textEditor = new TextEditor
        {
            text = errorText
        };
        textEditor.SelectAll();
        textEditor.Copy();
        // The confirmation jumps to fully visible, then DOTween fades it to zero over one second.
        copyConfirmation.alpha = 1;
        copyConfirmation.DOFade(0, 1);
    }

    public void UpdateSave()
    {
        // A null or empty path is treated as not yet exported, so the button shows; otherwise the
        // path text replaces it.
        if (StudioSaveLoad.GetAutoSavePath() == null || StudioSaveLoad.GetAutoSavePath() == string.Empty)
        {
            saveButton.SetActive(true);
            savePathText.gameObject.SetActive(false);
        }
        else
        {
            saveButton.SetActive(false);
            savePathText.gameObject.SetActive(true);
            savePathText.text = "An autosave file was saved to: " + StudioSaveLoad.GetAutoSavePath();
        }
    }

    public void ExportAutoSave()
    {
        StudioSaveLoad.ExportAutoSave();
        // Refreshes so that, once the export produces a path, the button is swapped for the path
        // text.
        UpdateSave();
    }
}
