/*
 * Final export stage. When configured, it builds the export result from the menu's config and
 * lists one cell per generated driver file with its byte size. On Export it asks the user for a
 * folder, checks it for earlier generated files, and then either writes at once or routes the
 * write through an overwrite confirmation modal whose OK runs WriteOutAndClose. A single driver
 * writes straight into the chosen folder, while several drivers each get a subfolder named by
 * GetUniqueNames, in the same order as the cpp files. After writing, the config is recorded as the
 * last export and the export modal is hidden.
 */
using BotTangoSerial;
using Crosstales.FB;
using System;
using System.Collections.Generic;
using System.IO;
using JalveVio.Bottango;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using JalveVio.Core.Utility;
using UnityEngine;

public class ExportAnimationStage_Export : MonoBehaviour
{
    private const string FILE_NAME_H = "GeneratedCommandStreams.h";
    private const string FILE_NAME_CPP = "GeneratedCommandStreams.cpp";

    [SerializeField] private GameObject driverTemplate;

    private AnimationExportMenu exportMenu;

    /// <summary>
    /// Built once in Configure, so edits to the config made later are not reflected until the stage
    /// is configured again. Export and WriteOutAndClose both read this.
    /// </summary>
    private StudioExport.ExportResult exportResult;
    /// <summary>
    /// Folder picked in the last Export. WriteOutAndClose reads it, including when it runs later
    /// from the overwrite modal's OK action.
    /// </summary>
    private string openedFilePath = string.Empty;

    private List<GameObject> spawnedCells = new List<GameObject>();

    public void Configure(AnimationExportMenu exportMenu)
    {
        this.exportMenu = exportMenu;

        exportResult = StudioExport.Build(exportMenu.exportConfig);

        // The template is active while cloning so that each Instantiate copy starts active. It is
        // then hidden again so that only the clones show.
        driverTemplate.SetActive(true);
        foreach (StudioExport.CppResult cppResult in exportResult.cppFiles)
        {
            GameObject newCell = GameObject.Instantiate(driverTemplate, driverTemplate.transform.parent);

            // The label is the size followed by " bytes", so a result of size 1024 shows as "1024
            // bytes".
            newCell.GetComponent<ExportAnimationStage_ExportDriverCell>().Configure(SerialCommsManager.Instance.controllerMetaData[cppResult.controller].Name, cppResult.size + " bytes");
            spawnedCells.Add(newCell);
        }
        driverTemplate.SetActive(false);
    }

    public void OnDisable()
    {
        // Destroying the clones and resetting the list on disable means the next Configure starts
        // from an empty list instead of adding to old cells.
        foreach (GameObject cell in spawnedCells)
        {
            GameObject.Destroy(cell);
        }
        spawnedCells = new List<GameObject>();
    }

    public void Export()
    {
        EventsManager.Instance.SendEvent(new UIEvent_FileBrowswerOpened());

        string currentPath = StudioSaveLoad.FilePath;

        if (currentPath == string.Empty)
            currentPath = "";
        else
            currentPath = Path.GetDirectoryName(currentPath);

        openedFilePath = FileBrowser.OpenSingleFolder("Choose a folder to export generated code", currentPath);

        // The closed event is sent on the next frame rather than immediately after the folder
        // dialog returns.
        DelayedCallManager.Instance.NextFrameCall(() => EventsManager.Instance.SendEvent(new UIEvent_FileBrowswerClosed()));

        // An empty result means the user cancelled, so nothing is written.
        if (openedFilePath == string.Empty)
            return;

        // The existence check uses the same folder layout that WriteOutAndClose writes: per-driver
        // subfolders when there are several cpp files, otherwise the chosen folder itself.
        bool filesAlreadyExist = false;
        if (exportResult.cppFiles.Count > 1)
        {
            List<string> fileNames = GetUniqueNames();
            for (int i = 0; i < exportResult.cppFiles.Count; i++)
            {
                string dir = openedFilePath + "/" + fileNames[i];
                if (File.Exists(dir + "/" + FILE_NAME_H) || File.Exists(dir + "/" + FILE_NAME_CPP))
                    filesAlreadyExist = true;
            }
        }
        else if (File.Exists(openedFilePath + "/" + FILE_NAME_H) || File.Exists(openedFilePath + "/" + FILE_NAME_CPP))
            filesAlreadyExist = true;

        if (filesAlreadyExist)
            EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(
                new GenericModalData("Overwrite exported Code?",
                "The selected directory contains exported code already. Would you like to overwrite the existing exported code?",
                () => WriteOutAndClose())));
        else
            WriteOutAndClose();
    }

    /// <summary>
    /// Each file is opened with append set to false, so existing files are overwritten. Every
    /// driver gets the same header text but its own cpp text. The readme always lands in the top
    /// chosen folder, whether one driver or several were exported.
    /// </summary>
    private void WriteOutAndClose()
    {
        if (exportResult.cppFiles.Count > 1)
        {
            List<string> fileNames = GetUniqueNames();
            for (int i = 0; i < exportResult.cppFiles.Count; i++)
            {
                string dir = openedFilePath + "/" + fileNames[i];
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);

                StreamWriter sr = new StreamWriter(dir + "/" + FILE_NAME_H, false);
                sr.WriteLine(exportResult.hFile);
                sr.Close();

                sr = new StreamWriter(dir + "/" + FILE_NAME_CPP, false);
                sr.WriteLine(exportResult.cppFiles[i].cppFile);
                sr.Close();
            }
        }
        else
        {
            StreamWriter sr = new StreamWriter(openedFilePath + "/" + FILE_NAME_H, false);
            sr.WriteLine(exportResult.hFile);
            sr.Close();

            sr = new StreamWriter(openedFilePath + "/" + FILE_NAME_CPP, false);
            sr.WriteLine(exportResult.cppFiles[0].cppFile);
            sr.Close();
        }

        StreamWriter srReadMe = new StreamWriter(openedFilePath + "/HowToUseThisCode.txt", false);
        var txtAsset = Resources.Load("GeneratedCodeReadMe") as TextAsset;
        srReadMe.WriteLine(txtAsset.text);
        srReadMe.Close();

        // Records this export's config as the project's last exported config. It then hides the
        // export modal, which ends the flow.
        ProjectDefaults.Instance.defaults.lastExportedConfig = exportMenu.exportConfig.Clone();

        EventsManager.Instance.SendEvent(new UIEvent_HideExportModal());
    }

    /// <summary>
    /// Returns one folder name per cpp file, in the same order, so fileNames[i] pairs with
    /// cppFiles[i]. A repeated driver name gets the lowest number suffix not yet taken: three
    /// drivers all named Arm give Arm, Arm1 and Arm2. The check runs against the names built so
    /// far, so a real name that clashes is also suffixed: Arm, Arm, Arm1 gives Arm, Arm1, Arm11.
    /// </summary>
    private List<string> GetUniqueNames()
    {
        List<string> fileNames = new List<string>();
        foreach (StudioExport.CppResult cppResult in exportResult.cppFiles)
        {
            string driverName = SerialCommsManager.Instance.controllerMetaData[cppResult.controller].Name;
            if (fileNames.Contains(driverName))
            {
                int count = 1;
                string base_name = driverName + "{0}";
                string name_to_use = string.Format(base_name, count);

                while (fileNames.Contains(name_to_use))
                {
                    count++;
                    name_to_use = string.Format(base_name, count);
                }
                fileNames.Add(name_to_use);
            }
            else
            {
                fileNames.Add(driverName);
            }
        }
        return fileNames;
    }
}
