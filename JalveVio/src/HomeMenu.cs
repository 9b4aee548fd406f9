/*
 * Runs the start screen. Configure locks the camera, lists recent projects from StudioSaveLoad as
 * cloned cells, and sets the update area from the ProjectDefaults version state. That area is
 * refreshed again whenever a version-check event arrives. Buttons start a new project, open one
 * from disk, clear recents, load the example or open external pages. The camera lock set in
 * Configure is only released in Hide, so the two must stay paired.
 */
using System.Collections.Generic;
using TMPro;
using JalveVio.Bottango.UI;
using JalveVio.Core.CoreAnimation;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// UI component class that handles the Home Menu.
/// </summary>
public class HomeMenu : BaseMenu
{
    public DirtyCoreTweenAlpha gradientTween;
    public GameObject hasRecentParent;
    public GameObject noRecentParent;
    public GameObject recentCellTemplate;
    /// <summary>
    /// Snapshot taken in Configure; it is not reread when recents are cleared.
    /// </summary>
    private StudioSaveLoad.RecentProjects recentProjects;

    /// <summary>
    /// These three lists are sets of objects toggled together by UpdateUpdateSection, one set per
    /// version outcome, with Update and Preview sharing the available set.
    /// </summary>
    public List<GameObject> update_UnknownObjects = new List<GameObject>();
    public List<GameObject> update_CurrentObjects = new List<GameObject>();
    public List<GameObject> update_AvailableObjects = new List<GameObject>();

    public TextMeshProUGUI versionUpdateText;
    public TextMeshProUGUI currentVersionText;

    public override void Configure()
    {
        CameraControl.Instance.SetLock(true);

        recentProjects = StudioSaveLoad.GetRecentProjects();

        // Exactly one of the two parents is active, chosen by whether any recent path exists.
        if (recentProjects.recentItems.Count == 0)
        {
            noRecentParent.SetActive(true);
            hasRecentParent.SetActive(false);
        }
        else
        {
            noRecentParent.SetActive(false);
            hasRecentParent.SetActive(true);
        }

        // The template is activated so each clone starts active, then deactivated below so the
        // template itself stays hidden; clones go under the template's own parent.
        recentCellTemplate.SetActive(true);

        foreach (var path in recentProjects.recentItems)
        {
            GameObject newObject = Instantiate(recentCellTemplate, recentCellTemplate.transform.parent);
            HomeMenuRecentCell homeMenuCell = newObject.GetComponent<HomeMenuRecentCell>();
            homeMenuCell.Configure(path);
        }

        recentCellTemplate.SetActive(false);

        UpdateUpdateSection();

        base.Configure();
    }

    public override void Hide(bool animated, System.Action onComplete)
    {
        base.Hide(animated, onComplete);

        // Unlocked after the base hide is started, undoing the lock taken in Configure.
        CameraControl.Instance.SetLock(false);
    }

    public void NewProject()
    {
        // The menu is not hidden here; MenuSpawner_Home hides it when it receives this event.
        EventsManager.Instance.SendEvent(new UIEvent_NewProjectLoaded());
        LogManager.Instance.Log("--- NEW PROJECT ---");
    }

    public void OpenProject()
    {
        // Clearing the UI selection keeps the pressed button from staying selected.
        EventSystem.current.SetSelectedGameObject(null);
        StudioSaveLoad.OpenAProject();
    }

    public void ClearRecents()
    {
        StudioSaveLoad.ClearRecentProjects();
        // Only the two views switch; recentProjects and the cloned cells are left as they are.
        noRecentParent.SetActive(true);
        hasRecentParent.SetActive(false);
    }

    public void OpenExample()
    {
        StudioSaveLoad.DeserializeExampleProject();
    }

    public void FadeInGradient()
    {
        gradientTween.Play(true, null, true);
    }

    public void OpenDocumentation()
    {
        Application.OpenURL("http://studio-app.example/#comp-kdyrjx854");
    }

    public void ShowAbout()
    {
        EventsManager.Instance.SendEvent(new UIEvent_ShowAbout());
    }

    public void HandleUpdateClick()
    {
        Application.OpenURL("http://studio-app.example/#comp-kdyrjx854");
    }

    public void HandleVideoClick()
    {
        Application.OpenURL("https://www.youtube.com/watch?v=VIDEO_ID");
    }

    public void HandleDiscordClick()
    {
        Application.OpenURL("https://discord.gg/INVITE_CODE");
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        if (baseEvent is UIEvent_VersionCheckUpdated)
        {
            UpdateUpdateSection();
        }
    }

    public void UpdateUpdateSection()
    {
        // Written before the state checks, so it shows in every state, Unknown included.
        currentVersionText.text = "Version " + Application.version;

        // Each branch hides the other sets before showing its own, and a state other than these
        // four changes nothing. versionUpdateText is written only for Update and Preview, so
        // otherwise it keeps its previous text.
        if (ProjectDefaults.Instance.versionState == ProjectDefaults.VersionState.Unknown)
        {
            foreach (var update_button in update_CurrentObjects)
            {
                update_button.SetActive(false);
            }
            foreach (var update_button in update_AvailableObjects)
            {
                update_button.SetActive(false);
            }


            foreach (var update_check in update_UnknownObjects)
            {
                update_check.SetActive(true);
            }
        }else if (ProjectDefaults.Instance.versionState == ProjectDefaults.VersionState.Current)
        {
            foreach (var update_button in update_AvailableObjects)
            {
                update_button.SetActive(false);
            }
            foreach (var update_check in update_UnknownObjects)
            {
                update_check.SetActive(false);
            }

            foreach (var update_button in update_CurrentObjects)
            {
                update_button.SetActive(true);
            }
        }
        else if (ProjectDefaults.Instance.versionState == ProjectDefaults.VersionState.Update)
        {
            foreach (var update_check in update_UnknownObjects)
            {
                update_check.SetActive(false);
            }
            foreach (var update_button in update_CurrentObjects)
            {
                update_button.SetActive(false);
            }


            foreach (var update_button in update_AvailableObjects)
            {
                update_button.SetActive(true);
            }

            this.versionUpdateText.text = "Update Available: Version " + ProjectDefaults.Instance.updatableVersion;
        }
        else if(ProjectDefaults.Instance.versionState == ProjectDefaults.VersionState.Preview)
        {
            foreach (var update_check in update_UnknownObjects)
            {
                update_check.SetActive(false);
            }
            foreach (var update_button in update_CurrentObjects)
            {
                update_button.SetActive(false);
            }


            foreach (var update_button in update_AvailableObjects)
            {
                update_button.SetActive(true);
            }

            // Preview reuses the update-available objects and only swaps their label.
            this.versionUpdateText.text = "PREVIEW BUILD";
        }
    }
}
