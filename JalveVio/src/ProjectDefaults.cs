/*
 * Unity component that holds the project's default settings and checks the app version at startup.
 * Awake registers it for events and creates fresh defaults. Unless the version marks a preview, it
 * also starts a web request whose reply sets versionState and raises UIEvent_VersionCheckUpdated.
 * Opening a file resets the defaults.
 */
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.Networking;

public class ProjectDefaults : MonoBehaviour, IEventResponder
{
    public const string VERSION_CHECK_URL = "https://versioncheck.example/versioncheck/versioncheck.txt";

    public VersionState versionState;
    public enum VersionState
    {
        Current,
        Update,
        Preview,
        Unknown
    }

    public string updatableVersion = string.Empty;

    private static ProjectDefaults _instance;
    /// <summary>
    /// Found with FindObjectOfType on first use and cached. If none exists it returns null, and the
    /// search runs again on the next call.
    /// </summary>
    public static ProjectDefaults Instance
    {
        get
        {
            if(_instance == null)
            {
                _instance = FindObjectOfType< ProjectDefaults>();
            }
            return _instance;
        }
    }

    public Defaults defaults { get; private set; }

    public class Defaults
    {
        public List<Color> colorPresets = new List<Color>();
        public bool liveOnLaunch = true;
        public int apiPort = 59224;

        public StudioExportConfig lastExportedConfig = null;
        /// <summary>
        /// Drops a stored export config that fails its own check, so later code sees null instead.
        /// </summary>
        public void Validate()
        {
            if (lastExportedConfig != null && !lastExportedConfig.Validate())
            {
                lastExportedConfig = null;
            }
        }
    }

    public void Awake()
    {
        EventsManager.Instance.RegisterResponder(this, true);
        defaults = new Defaults();

        // A version string containing "p" counts as a preview and skips the online check.
        if(Application.version.Contains("p"))
        {
            versionState = VersionState.Preview;
        }
        else
        {
            versionState = VersionState.Unknown;
            StartCoroutine(GetVersionText());
        }
    }

    public void OnDestroy()
    {
        // EventsManager may already be gone during teardown, so unregistering is skipped then.
        if(EventsManager.Instance != null)
            EventsManager.Instance.RegisterResponder(this, false);
    }

    public void SetDefaults(Defaults defaults)
    {
        // Validation runs on the incoming object before it is stored.
        defaults.Validate();
        this.defaults = defaults;
    }

    private IEnumerator GetVersionText()
    {
        UnityWebRequest www = UnityWebRequest.Get(VERSION_CHECK_URL);
        yield return www.SendWebRequest();

        // If the request fails, versionState stays Unknown and no event is sent. Any difference
        // from the fetched text, even trailing whitespace, counts as Update.
        if (www.result == UnityWebRequest.Result.Success)
        {
            updatableVersion = www.downloadHandler.text;
            versionState = Application.version == updatableVersion ? VersionState.Current : VersionState.Update;
            EventsManager.Instance.SendEvent(new UIEvent_VersionCheckUpdated(versionState, updatableVersion));
        }
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        if(baseEvent is UIEvent_ClearForFileOpening)
        {
            defaults = new Defaults();
        }
    }
}
