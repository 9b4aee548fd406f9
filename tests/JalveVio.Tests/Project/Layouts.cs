/*
 * Builds bare menu hierarchies in the test scene, wiring each component's scene references by name
 * through Fields.Set and Child. A menu prefab sits under an inactive holder, and its spawner
 * receives it through the "menuPrefab" field. ToolsFile and ModeTabs are built on an inactive
 * object and activated only after wiring, so their references are already in place when they come
 * alive. Tab looks up one of the built tabs by its mode type.
 */
using System.Collections.Generic;
using JalveVio.Bottango.UI;
using JalveVio.Core.CoreAnimation;
using JalveVio.Core.UI;
using TMPro;
using UnityEngine;
using static JalveVio.Tests.Fields;

namespace JalveVio.Tests
{
    /// <summary>Plain menu layouts the tests put in the scene.</summary>
    static class Layouts
    {
        public static MenuSpawner_Home Home(GameObject root)
        {
            GameObject menu = Prefab(root, "Home Menu");
            HomeMenu home = menu.AddComponent<HomeMenu>();
            GameObject fade = Child(menu, "Gradient");
            DirtyCoreTweenAlpha tween = fade.AddComponent<DirtyCoreTweenAlpha>();
            // The tween's canvas group and sprite list are set by field name, so the layout holds
            // them as a scene would.
            Set(tween, "canvasGroup", fade.AddComponent<CanvasGroup>());
            Set(tween, "sprites", new List<SpriteRenderer>());
            home.gradientTween = tween;
            home.hasRecentParent = Child(menu, "Recent");
            home.noRecentParent = Child(menu, "No Recent");
            // The recent cell template lives under hasRecentParent, so the tests filter it out
            // when they look for real recent cells.
            home.recentCellTemplate = Child(home.hasRecentParent, "Cell");
            HomeMenuRecentCell cell = home.recentCellTemplate.AddComponent<HomeMenuRecentCell>();
            cell.nameText = Child(home.recentCellTemplate, "Name").AddComponent<TextMeshProUGUI>();
            cell.pathText = Child(home.recentCellTemplate, "Path").AddComponent<TextMeshProUGUI>();
            home.versionUpdateText = Child(menu, "Update").AddComponent<TextMeshProUGUI>();
            home.currentVersionText = Child(menu, "Version").AddComponent<TextMeshProUGUI>();
            // Each update state list gets one child object, so the menu has something to show or
            // hide for each version state.
            home.update_UnknownObjects.Add(Child(menu, "Checking"));
            home.update_CurrentObjects.Add(Child(menu, "Current"));
            home.update_AvailableObjects.Add(Child(menu, "Available"));
            return Spawner<MenuSpawner_Home>(root, home);
        }

        public static ExceptionPanelSpawner Exceptions(GameObject root)
        {
            GameObject menu = Prefab(root, "Exception Panel");
            ExceptionPanel panel = menu.AddComponent<ExceptionPanel>();
            Set(panel, "stackTraceText", Child(menu, "Trace").AddComponent<TMP_InputField>());
            Set(panel, "copyConfirmation", Child(menu, "Copied").AddComponent<CanvasGroup>());
            Set(panel, "saveButton", Child(menu, "Save"));
            Set(panel, "savePathText", Child(menu, "Path").AddComponent<TextMeshProUGUI>());
            Set(panel, "autosaveSection", Child(menu, "Autosave"));
            return Spawner<ExceptionPanelSpawner>(root, panel);
        }

        public static ToolsFile File(GameObject root)
        {
            GameObject go = Child(root, "Tools File");
            // The object stays inactive while the component and its references are added, and is
            // activated at the end.
            go.SetActive(false);
            ToolsFile file = go.AddComponent<ToolsFile>();
            Set(file, "fileName", Child(go, "Name").AddComponent<TextMeshProUGUI>());
            Set(file, "saveImage", Child(go, "Saved"));
            Set(file, "saveUnsavedWorkImage", Child(go, "Unsaved"));
            go.SetActive(true);
            return file;
        }

        public static ModeTabs Tabs(GameObject root)
        {
            GameObject go = Child(root, "Mode Tabs");
            go.SetActive(false);
            ModeTabs tabs = go.AddComponent<ModeTabs>();
            // One tab is made for every ModeType value and named after it, so Tab can later find
            // each tab by its modeType.
            foreach (ModeTabs.ModeType type in System.Enum.GetValues(typeof(ModeTabs.ModeType)))
            {
                ModeTab tab = Child(go, type.ToString()).AddComponent<ModeTab>();
                tab.modeType = type;
                tab.text = tab.gameObject.AddComponent<TextMeshProUGUI>();
                tab.activeColor = Color.white;
                tab.inactiveColor = Color.gray;
                // Audio maps to "audioTab" and Driver to "hardwareTab"; any other value uses its
                // lowercased name plus "Tab", so a value named Foo would map to "fooTab".
                string field = type == ModeTabs.ModeType.Audio ? "audioTab" : type == ModeTabs.ModeType.Driver ? "hardwareTab" : type.ToString().ToLower() + "Tab";
                Set(tabs, field, tab);
            }
            go.SetActive(true);
            return tabs;
        }

        public static ModeTab Tab(ModeTabs tabs, ModeTabs.ModeType type)
        {
            // Array.Find returns null when no tab has that type, and GetComponentsInChildren with
            // no argument skips inactive tabs.
            return System.Array.Find(tabs.GetComponentsInChildren<ModeTab>(), t => t.modeType == type);
        }

        public static T Spawner<T>(GameObject root, BaseMenu prefab) where T : BaseMenuSpawner
        {
            // The spawner object is named after the spawner type and receives the prefab through
            // its "menuPrefab" field.
            T spawner = Child(root, typeof(T).Name).AddComponent<T>();
            Set(spawner, "menuPrefab", prefab);
            return spawner;
        }

        public static GameObject Prefab(GameObject root, string name)
        {
            // The holder named name + " Prefab" is inactive, so the returned menu is inactive in
            // the hierarchy even though its own activeSelf stays true.
            GameObject holder = Child(root, name + " Prefab");
            holder.SetActive(false);
            return Child(holder, name);
        }
    }
}
