/*
 * Saves, autosaves and loads a project as JSON. Saving builds a ProjectHolder from the live
 * managers and writes it with shared serializer settings that keep type names and object
 * references. Loading reads saveVersion, upconverts the JSON through the version converter chain,
 * applies post-processers for older versions, clears the current project, then restores models,
 * defaults, serial controllers, parts, audio effectors and clips in that order. The opened file
 * path is shared state: it decides whether a save prompts for a path and where the autosave file
 * goes. Recent files are kept as JSON in PlayerPrefs.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;
using Newtonsoft.Json.Linq;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Utility;

public static class StudioSaveLoad
{

    /// <summary>
    /// Written into every save; a file that reads back as "6" goes through VersionConverter_6 and
    /// gets no post-processing.
    /// </summary>
    public const string CURRENT_SAVE_VERSION = "6";

    public const string SAVE_VERSION_KEY = "saveVersion";

    /// <summary>
    /// Path used while loading the bundled example; once that load finishes it is swapped for an
    /// empty path, so the next save asks where to write.
    /// </summary>
    private const string fileNamePathExampleProject = "/Fake Project/Example Project";

    /// <summary>
    /// Empty means no file has been chosen: saves prompt for a path and AutoSave keeps its copy
    /// only in memory.
    /// </summary>
    private static string openedFilePath = string.Empty;

    private static string[] extensions = new string[] { "btngo" };
    public static bool UnsavedChanged
    {
        get
        {
            return _unsavedChanges;
        }
    }
    public static bool FilePathExists
    {
        get
        {
            return openedFilePath != string.Empty;
        }
    }
    public static string FilePath
    {
        get
        {
            return openedFilePath;
        }
    }

    /// <summary>
    /// Lets SetSettings build the shared settings once per run; every save and load path calls
    /// SetSettings before using them.
    /// </summary>
    private static bool settingsSet = false;

    private static void SetSettings()
    {
        if (settingsSet)
        {
            return;
        }

        settings = JsonConvert.DefaultSettings();
        // Type names on every object let saved data come back as the exact subclasses, such as
        // AudioAnimationTrack entries in a clip's track list.
        settings.TypeNameHandling = TypeNameHandling.All;

        settings.Converters.Add(new ColorConverter());
        settings.Converters.Add(new StringEnumConverter());
        settings.Converters.Add(new QuaternionConverter());
        settings.Converters.Add(new VectorConverter());

        settings.TypeNameAssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
        // References are written as $id/$ref, so an object reachable from several places, such as
        // a track's animatable, is stored once and linked elsewhere; this is also why reference
        // loops are allowed.
        settings.PreserveReferencesHandling = Newtonsoft.Json.PreserveReferencesHandling.All;
        settings.ReferenceLoopHandling = ReferenceLoopHandling.Serialize;
        settings.MissingMemberHandling = MissingMemberHandling.Error;
        // Each serializer error logs and shows an "Invalid File" modal; the handler does not mark
        // the error handled, so Json.NET still throws afterwards.
        settings.Error = delegate (System.Object sender, Newtonsoft.Json.Serialization.ErrorEventArgs args)
        {
            UnityEngine.Debug.LogWarning(args.ErrorContext.Error);
            GenericModalData data = new GenericModalData("Invalid File", "This file cannot be read.");
            JalveVio.Core.Events.EventsManager.Instance.SendEvent(new JalveVio.Bottango.UI.UIEvent_ShowGenericModal(data));
        };

        settingsSet = true;
    }

    private static JsonSerializerSettings settings;

    private static bool _unsavedChanges = false;

    /// <summary>
    /// returns false if user pressed canceled
    /// </summary>
    public static bool SerializeProject(bool saveAs)
    {
        SetSettings();

        // A prompt is needed when no file is open yet or when Save As was asked for.
        if (openedFilePath == string.Empty || saveAs)
        {
            string path = string.Empty;
            JalveVio.Core.Events.EventsManager.Instance.SendEvent(new JalveVio.Bottango.UI.UIEvent_FileBrowswerOpened());

            // Save As on an already saved project opens the browser at the current file and
            // suggests its name.
            if (saveAs && openedFilePath != string.Empty)
            {
                path = Crosstales.FB.FileBrowser.SaveFile("Save File", openedFilePath, Path.GetFileNameWithoutExtension(openedFilePath), extensions);
            }
            else
            {
                path = Crosstales.FB.FileBrowser.SaveFile("Untitled Project", "btngo");
            }

            DelayedCallManager.Instance.NextFrameCall(new Action(() => {
                JalveVio.Core.Events.EventsManager.Instance.SendEvent(new JalveVio.Bottango.UI.UIEvent_FileBrowswerClosed());
            }));

            // An empty path means the dialog was cancelled; nothing is written and openedFilePath
            // stays as it was.
            if (path == string.Empty)
            {
                return false; //cancelled the save path
            }

            openedFilePath = path;

            // TrimAutoSave deletes the old autosave file and empties autosavePath, so the AutoSave
            // call generates a fresh autosave name beside the new file and writes it at once.
            if (saveAs)
            {
                TrimAutoSave();
                AutoSave();
            }
        }

        // The project is snapshotted fresh from the managers each time, and the file is
        // overwritten, not appended.
        string jsonString = JsonConvert.SerializeObject(GenerateProjectHolderForProject(), Formatting.Indented, settings);

        StreamWriter writer = new StreamWriter(openedFilePath, false);
        writer.WriteLine(jsonString);
        writer.Close();

        JalveVio.Core.Events.EventsManager.Instance.SendEvent(new JalveVio.Bottango.UI.UIEvent_FileSaved(Path.GetFileNameWithoutExtension(openedFilePath), saveAs));

        // Only reached after the write, so a throwing write leaves the project marked as unsaved.
        _unsavedChanges = false;

        AddRecentItem(openedFilePath);
        return true;
    }

    /// <summary>
    /// Last autosave JSON, kept in memory even when no file is open, so HasAutosave and
    /// ExportAutoSave work for never-saved projects.
    /// </summary>
    private static string autoSave = null;

    private static string autoSavePath;

    public static void AutoSave()
    {
        SetSettings();
        // The in-memory copy is refreshed on every call; the disk copy is written only once the
        // project has a file path.
        autoSave = JsonConvert.SerializeObject(GenerateProjectHolderForProject(), Formatting.Indented, settings);
        if(openedFilePath != string.Empty)
        {
            if (autoSavePath == null || autoSavePath == string.Empty)
            {
                autoSavePath = GenerateAutoSavePath();
            }          

            StreamWriter writer = new StreamWriter(autoSavePath, false);
            writer.WriteLine(autoSave);
            writer.Close();
        }
    }

    private static string GenerateAutoSavePath()
    {
        // Example: for /bots/Walker.btngo this tries Walker_autosave.btngo, then
        // Walker_autosave2.btngo, Walker_autosave3.btngo and so on, taking the first name not yet
        // in the project's folder.
        string newFileName = Path.GetFileNameWithoutExtension(openedFilePath) + "_autosave";
        string newFileNameTry = newFileName;
        int tryCount = 2;
        while(File.Exists(GetFullPath(openedFilePath) + newFileNameTry + ".btngo"))
        {
            newFileNameTry = newFileName + tryCount.ToString();
            tryCount++;
        }

        return GetFullPath(openedFilePath) + newFileNameTry + ".btngo";
    }

    private static string GetFullPath(string path)
    {
        string fileName = Path.GetFileName(path);
        // For an absolute path such as /bots/Walker.btngo this yields /bots/, the folder with its
        // trailing separator, so a file name can be appended directly.
        return Path.GetFullPath(path).Remove(path.Length - fileName.Length);
    }

    public static void TrimAutoSave()
    {
        // A file is deleted only if it ends in .btngo, has _autosave in its path and contains
        // ProjectHolder, which every AutoSave write includes through the root type name.
        if (autoSavePath != null && autoSavePath != string.Empty && File.Exists(autoSavePath) && autoSavePath.EndsWith(".btngo") && autoSavePath.Contains("_autosave"))
        {
            StreamReader reader = new StreamReader(autoSavePath);
            string inFileContents = reader.ReadToEnd();
            reader.Close();

            if (inFileContents.Contains("ProjectHolder"))
            {
                File.Delete(autoSavePath);
            }
        }

        // Emptied whether or not a file was deleted, so the next disk autosave picks a new name.
        autoSavePath = string.Empty;
    }

    public static string GetAutoSavePath()
    {
        return autoSavePath;
    }

    /// <summary>
    /// returns false if user pressed canceled
    /// </summary>
    public static bool ExportAutoSave()
    {
        string path = string.Empty;
        JalveVio.Core.Events.EventsManager.Instance.SendEvent(new JalveVio.Bottango.UI.UIEvent_FileBrowswerOpened());
        path = Crosstales.FB.FileBrowser.SaveFile("Untitled_autosave", "btngo");

        DelayedCallManager.Instance.NextFrameCall(new Action(() => {
            JalveVio.Core.Events.EventsManager.Instance.SendEvent(new JalveVio.Bottango.UI.UIEvent_FileBrowswerClosed());
        }));

        if (path == string.Empty)
        {
            return false; //cancelled the save path
        }

        StreamWriter writer = new StreamWriter(path, false);
        writer.WriteLine(autoSave);
        writer.Close();

        // The exported file becomes the autosave target, so later disk autosaves overwrite it, and
        // TrimAutoSave deletes it only if its path contains _autosave.
        autoSavePath = path;
        return true;
    }

    public static bool HasAutosave()
    {
        return autoSave != null && autoSave != string.Empty;
    }

    public static void OpenAProject()
    {
        string path = string.Empty;
        JalveVio.Core.Events.EventsManager.Instance.SendEvent(new JalveVio.Bottango.UI.UIEvent_FileBrowswerOpened());
        // With no open file the browser gets only the extension; otherwise it starts at the
        // current file.
        if(openedFilePath == string.Empty)
        {
            path = Crosstales.FB.FileBrowser.OpenSingleFile("btngo");
        }
        else
        {
            path = Crosstales.FB.FileBrowser.OpenSingleFile("Open File", openedFilePath, extensions); 
        }
        DelayedCallManager.Instance.NextFrameCall(new Action(() => {
            JalveVio.Core.Events.EventsManager.Instance.SendEvent(new JalveVio.Bottango.UI.UIEvent_FileBrowswerClosed());
        }));

        // A cancelled dialog returns an empty path and leaves the current project untouched.
        if (path != string.Empty)
        {
            DeserializeProjectFromPath(path);
        }
    }

    public static void DeserializeProjectFromPath(string filePathOfProject)
    {
        if(!File.Exists(filePathOfProject))
        {
            GenericModalData data = new GenericModalData("File Missing", "The selected file does not exist and can't be opened");
            JalveVio.Core.Events.EventsManager.Instance.SendEvent(new JalveVio.Bottango.UI.UIEvent_ShowGenericModal(data));
            return;
        }

        string inFileContents;
        StreamReader reader = new StreamReader(filePathOfProject);
        inFileContents = reader.ReadToEnd();
        reader.Close();

        DeserializeProjectFromJson(inFileContents, filePathOfProject);
    }

    public static void DeserializeExampleProject()
    {
        // The example comes from a bundled text resource and loads under the sentinel path, so the
        // end of the load can tell it apart.
        string inFileContents = ((TextAsset)Resources.Load("Example Project", typeof(TextAsset))).text;       

        DeserializeProjectFromJson(inFileContents, fileNamePathExampleProject);
    }
    

    private static void DeserializeProjectFromJson(string Json, string filePathOfProject)
    {
        SetSettings();

        // Kept so a failed parse or conversion restores the path; nothing is cleared until
        // conversion has succeeded.
        string previousOpenedFilePath = openedFilePath;

        ProjectHolder projectHolder = null;
        try
        {
            openedFilePath = filePathOfProject; //set here temporarily in case the first converters need the file path
            string readSaveVersion = string.Empty;
            JObject tempJObject = JObject.Parse(Json);
            JToken tempToken = null;
            // A missing saveVersion leaves the version empty; both factories then warn, the JSON
            // goes through the pre0 converter chain and no post-processing runs.
            tempJObject.TryGetValue(SAVE_VERSION_KEY, out tempToken);
            if (tempToken != null)
            {
                readSaveVersion = tempToken.Value<string>();
            }

            IVersonConverter firstConverter = VersionConverterFactory.GetVersonConverter(readSaveVersion);
           
            // Each converter edits the JObject in place and hands on to the next; the result is
            // then deserialized into a ProjectHolder.
            projectHolder = firstConverter.UpconvertRecursive(tempJObject);

            // Example: a version "3" file runs LoadPostProcess_3, then LoadPostProcess_4, which
            // ends the chain; "pre0" to "2" start at LoadPostProcess_2, and "6" needs none.
            BaseLoadPostProcess firstProcess = LoadPostProcesserFactory.GetLoadPostProcess(readSaveVersion);
            if (firstProcess != null)
            {
                projectHolder = firstProcess.UpconvertRecursive(projectHolder);
            }

        }
        catch (Exception ex)
        {           
            GenericModalData data = new GenericModalData("Invalid File", "This file cannot be read: " + ex.Message);
            UnityEngine.Debug.Log(ex);
            JalveVio.Core.Events.EventsManager.Instance.SendEvent(new JalveVio.Bottango.UI.UIEvent_ShowGenericModal(data));

            openedFilePath = previousOpenedFilePath;//replace here
            return;
        }

        // Clearing empties openedFilePath and sends UIEvent_ClearForFileOpening, which pauses
        // autosave and deletes the old autosave file.
        ClearProject();

        openedFilePath = filePathOfProject; //set again to ensure not cleared after clearing project

        // Restoring waits for the imported models to finish loading, so everything below runs in
        // the callback.
        CustomModelManager.Instance.RecieveDeserializedMedia(projectHolder.importedModels);
        CustomModelManager.Instance.LoadAllUnloadedModels(() =>
        {
            // Before the drivers, whose restore goes live by the opened project's live-on-launch.
            ProjectDefaults.Instance.SetDefaults(projectHolder.projectDefaults);
            SerialCommsManager.Instance.InitAsRestore(projectHolder.serialControllerMetaDatas);
            for (int i = 0; i < projectHolder.parts.Count; i++)
            {
                PartHolder mh = projectHolder.parts[i];
                // Top-level parts get a null parent and their list index as sibling index;
                // DeserializePartHolder then walks their children depth first.
                DeserializePartHolder(mh, null, i);
            }

            for(int i = 0; i < projectHolder.audioEffectors.Count; i ++)
            {
                BotAudioEffector effector = projectHolder.audioEffectors[i];
                AudioManager.Instance.RestoreAudioEffector(effector, true);
            }

            // Runs after parts and audio effectors are restored, so each controller's effector
            // validation sees them.
            foreach(var controller in SerialCommsManager.Instance.GetAllControllers())
            {
                SerialCommsManager.Instance.controllerMetaData[controller].ValidateEffectors();
            }

            // With no clips the animation manager keeps the empty state from ClearProject;
            // otherwise the loaded list replaces it and the first clip is selected.
            if (projectHolder.animationClips.Count > 0)
            {
                AnimationManager.Instance.animationClips = projectHolder.animationClips;
                AnimationManager.Instance.selectedAnimationClip = projectHolder.animationClips[0];
                foreach (var clip in projectHolder.animationClips)
                {
                    clip.InitAsRestored();
                }
            }

            JalveVio.Core.Events.EventsManager.Instance.SendEvent(new JalveVio.Bottango.UI.UIEvent_FileOpened(Path.GetFileNameWithoutExtension(openedFilePath)));
            LogManager.Instance.Log("--- PROJECT LOAD ---");

            // The example has no real file, so its path is dropped, making the next save prompt
            // for one, and it is kept out of recent items.
            if (openedFilePath == fileNamePathExampleProject)
            {
                openedFilePath = string.Empty;
            }
            else
            {
                AddRecentItem(openedFilePath);
            }
        });
    }

    public static void ClearProject()
    {
        MovementManager.Instance.Stop();
        PartDepot.Instance.Clear();
        AnimationManager.Instance.Clear();
        AudioManager.Instance.Clear();
        SerialCommsManager.Instance.Clear();
        // Marks the project clean and forgets its file, so the next save prompts for a path.
        _unsavedChanges = false;
        openedFilePath = string.Empty;
       
        JalveVio.Bottango.UI.EventsDispatcherManager.Instance.SetMode(JalveVio.Bottango.UI.EventsDispatcherManager.Mode.Configure);
        StudioSelectionManager.Instance.Clear();

        JalveVio.Core.Events.EventsManager.Instance.SendEvent(new JalveVio.Bottango.UI.UIEvent_ClearForFileOpening());
        LogManager.Instance.Log("--- PROJECT CLEAR ---");
    }

    private static ProjectHolder GenerateProjectHolderForProject()
    {
        ProjectHolder projectHolder = new ProjectHolder();
        // The model and audio effector lists are the managers' own list objects, assigned by
        // reference; clips are added into the holder's own list.
        projectHolder.importedModels = CustomModelManager.Instance.customModelMedias;

        List<Part> topLevelParts = PartDepot.Instance.GetTopLevelParts();
        foreach (Part part in topLevelParts)
        {
            // Only top-level parts are wrapped; loading rebuilds the tree from each PartHolder's
            // children.
            PartHolder ph = new PartHolder(part);
            projectHolder.parts.Add(ph);
        }

        projectHolder.audioEffectors = AudioManager.Instance.audioEffectors;

        projectHolder.animationClips.AddRange(AnimationManager.Instance.animationClips);

        foreach (var controller in SerialCommsManager.Instance.GetAllControllers())
        {
            projectHolder.serialControllerMetaDatas.Add(SerialCommsManager.Instance.controllerMetaData[controller]);
        }

        projectHolder.projectDefaults.Validate();
        projectHolder.projectDefaults = ProjectDefaults.Instance.defaults;

        projectHolder.saveVersion = CURRENT_SAVE_VERSION;

        return projectHolder;
    }

    private static void DeserializePartHolder(PartHolder partHolder, PartHolder parentParthold, int siblingIndex)
    {
        Part newPart = partHolder.part;

        PartSpawner.Instance.Restore(newPart, parentParthold == null? null : parentParthold.part, siblingIndex);
        for(int i = 0; i < partHolder.children.Count; i++)
        {
            DeserializePartHolder(partHolder.children[i], partHolder, i);
        }
    }

    /// <summary>
    /// Most-recent-first list of project paths, capped at MAX_PROJECTS.
    /// </summary>
    public class RecentProjects
    {        
        private const int MAX_PROJECTS = 15;
        public List<string> recentItems = new List<string>();

        public RecentProjects() { }

        public void AddProject(string project)
        {
            // Example: re-adding a path already in the list moves it to the front; adding a new
            // path to a full list of 15 first drops the oldest, at the end.
            if(recentItems.Contains(project))
            {
                recentItems.Remove(project);
            }

            if(recentItems.Count >= MAX_PROJECTS)
            {
                recentItems.RemoveAt(recentItems.Count -1);
            }

            recentItems.Insert(0, project);
        }

        public void Validate()
        {
            List<string> removeList = new List<string>();
            foreach(var item in recentItems)
            {
                if(!File.Exists(item))
                {
                    removeList.Add(item);
                }
            }

            foreach(var itemP in removeList)
            {
                recentItems.Remove(itemP);
            }
        }
    }

    public static RecentProjects GetRecentProjects()
    {
        // The list is stored as JSON under RecentItems; reading it also prunes missing files and
        // writes the pruned list back.
        string recentItemPrefsValue = PlayerPrefs.GetString("RecentItems", string.Empty);
        if (recentItemPrefsValue != string.Empty)
        {
            RecentProjects recentProjects = JsonConvert.DeserializeObject<RecentProjects>(recentItemPrefsValue);
            recentProjects.Validate();
            PlayerPrefs.SetString("RecentItems", JsonConvert.SerializeObject(recentProjects));
            return recentProjects;
        }
        else
        {
            return new RecentProjects();
        }
    }

    public static void ClearRecentProjects()
    {
        PlayerPrefs.SetString("RecentItems", string.Empty);
    }

    static void AddRecentItem(string path)
    {
        
        // Missing files are pruned on this read, before the new path is added and saved.
        RecentProjects recentProjects = GetRecentProjects();
        recentProjects.AddProject(path);
        PlayerPrefs.SetString("RecentItems", JsonConvert.SerializeObject(recentProjects));
    }

    public static void SetSaveStateDirty()
    {
        // Stays set until the next successful save or ClearProject; the event announces the
        // unsaved state.
        _unsavedChanges = true;
        JalveVio.Core.Events.EventsManager.Instance.SendEvent(new JalveVio.Bottango.UI.UIEvent_SaveStateDirty());
    }
}
