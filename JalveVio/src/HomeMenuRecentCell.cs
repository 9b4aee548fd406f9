using System.IO;
using TMPro;
using UnityEngine;

/// <summary>
/// UI component class that handles a Recent Item on the Home Menu.
/// </summary>
public class HomeMenuRecentCell : MonoBehaviour
{
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI pathText;
    private string path;

    /// <summary>
    /// The name is the file name without extension; the full path is shown beneath it.
    /// </summary>
    public void Configure(string path)
    {
        this.path = path;
        this.nameText.text = Path.GetFileNameWithoutExtension(path);
        this.pathText.text = path;
    }

    public void HandleOpen()
    {
        StudioSaveLoad.DeserializeProjectFromPath(path);
    }
}
