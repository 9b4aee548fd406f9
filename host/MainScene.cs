using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using JalveVio.Core.Utility;
using JalveVio.Ixdevia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace JalveVioHost
{
    /// <summary>
    /// The main scene in its plainest form: the managers the code finds through Instance and
    /// FindObjectOfType, with the scene references they read. Built inactive and then activated, so
    /// every reference is set before the first Awake, as when the engine loads a scene. Menu
    /// layouts are not part of it.
    /// </summary>
    public static class MainScene
    {
        public static GameObject Build()
        {
            GameObject root = new GameObject("Main Scene");
            root.SetActive(false);
            Add<EventsManager>(root);
            Add<DelayedCallManager>(root);
            Add<LogManager>(root);
            Add<ProjectDefaults>(root);
            Add<StudioSelectionManager>(root);
            Add<StudioUndo>(root);
            Add<ToolsManager>(root);
            Add<DeleteBlockerHack>(root);
            Add<EventsDispatcherManager>(root);
            Add<UIEventsDispatcher_Configure>(root);
            Add<UIEventsDispatcher_Animate>(root);
            Add<UIEventsDispatcher_Media>(root);
            Add<UIEventsDispatcher_Hardware>(root);
            Add<UIEventsDispatcher_ModelSolo>(root);
            Add<SerialCommsManager>(root);
            Add<MovementManager>(root);
            Add<AnimationManager>(root);
            PartDepot partDepot = Add<PartDepot>(root);
            Add<IKManager>(root);
            Add<SimulationManager>(root);
            CustomModelSpawner customModelSpawner = Add<CustomModelManager>(root).gameObject.AddComponent<CustomModelSpawner>();
            GameObject customModels = new GameObject("Custom Models");
            customModels.transform.SetParent(root.transform, false);
            Set(customModelSpawner, "spawnParent", customModels);
            Add<KeyframeDragHandler>(root);
            Add<SaveMonoBehaviour>(root);
            Add<APIManager>(root);

            Camera camera = Add<Camera>(root);
            camera.transform.position = new Vector3(0, 1, -5);
            CameraControl cameraControl = camera.gameObject.AddComponent<CameraControl>();
            cameraControl.Target = new GameObject("Camera Target").transform;
            cameraControl.Target.SetParent(root.transform, false);
            cameraControl.simCamera = Add<Camera>(root);
            GameObject canvas = new GameObject("Canvas");
            canvas.transform.SetParent(root.transform, false);
            canvas.AddComponent<Canvas>();
            cameraControl.canvasScaleAdjuster = canvas.AddComponent<CanvasScaleAdjuster>();
            cameraControl.canvasScaleAdjuster.canvasScaler = canvas.AddComponent<CanvasScaler>();

            AudioManager audioManager = Add<AudioManager>(root);
            GameObject audioSourceParent = new GameObject("Audio Sources");
            audioSourceParent.transform.SetParent(root.transform, false);
            Set(audioManager, "audioSourceParent", audioSourceParent);

            PartSpawner partSpawner = Add<PartSpawner>(root);
            partSpawner.sceneCamera = camera;
            partSpawner.cameraControl = cameraControl;
            partSpawner.partTopLevelParent = new GameObject("Parts").transform;
            partSpawner.partTopLevelParent.SetParent(root.transform, false);
            Set(partDepot, "partSpawn", partSpawner.partTopLevelParent);
            partSpawner.viewPrefab = BuildPartViewPrefab(root);

            MenuSpawner_EULA eulaSpawner = canvas.AddComponent<MenuSpawner_EULA>();
            Set(eulaSpawner, "menuPrefab", BuildEULAMenuPrefab(root));

            root.SetActive(true);
            return root;
        }

        /// <summary>
        /// The part view prefab: a PartSerializationDepot with blank placeholder models.
        /// </summary>
        static GameObject BuildPartViewPrefab(GameObject root)
        {
            GameObject prefabs = new GameObject("Prefabs");
            prefabs.transform.SetParent(root.transform, false);
            prefabs.SetActive(false);
            GameObject view = new GameObject("Part View");
            view.transform.SetParent(prefabs.transform, false);
            PartSerializationDepot depot = view.AddComponent<PartSerializationDepot>();
            depot.modelParent = new GameObject("Model");
            depot.modelParent.transform.SetParent(view.transform, false);
            depot.mat = new Material(Shader.Find("Standard"));
            depot.servoModelPrefab = Blank(prefabs, "Servo Model");
            depot.stepperModelPrefab = Blank(prefabs, "Stepper Model");
            depot.customMotorModelPrefab = Blank(prefabs, "Custom Motor Model");
            depot.jointModelPrefab = Blank(prefabs, "Joint Model");
            depot.eventModelPrefab = Blank(prefabs, "Event Model");
            depot.poseBlendModelPrefab = Blank(prefabs, "Pose Blend Model");
            depot.ikTargetPrefab = Blank(prefabs, "IK Target");
            depot.targetPosePrefab = Blank(prefabs, "Target Pose");
            depot.highlightProfile = new HighlightPlus.HighlightProfile();
            depot.normalLayer = 0;
            depot.priorityLayer = 8;
            return view;
        }

        /// <summary>
        /// The EULA menu in its plainest form: its two accept buttons and the accept toggle.
        /// </summary>
        static EULAMenu BuildEULAMenuPrefab(GameObject root)
        {
            GameObject holder = new GameObject("Menu Prefabs");
            holder.transform.SetParent(root.transform, false);
            holder.SetActive(false);
            GameObject menuObject = new GameObject("EULA Menu");
            menuObject.transform.SetParent(holder.transform, false);
            EULAMenu menu = menuObject.AddComponent<EULAMenu>();
            Set(menu, "AcceptButtonNoView", Child(menuObject, "Accept (not yet)"));
            Set(menu, "AcceptButtonYesView", Child(menuObject, "Accept"));
            Set(menu, "acceptToggle", Child(menuObject, "Agree").AddComponent<JalveVioToggle>());
            return menu;
        }

        static GameObject Child(GameObject parent, string name)
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        static GameObject Blank(GameObject parent, string name)
        {
            GameObject blank = new GameObject(name);
            blank.transform.SetParent(parent.transform, false);
            blank.AddComponent<MeshFilter>();
            blank.AddComponent<MeshRenderer>();
            return blank;
        }

        static T Add<T>(GameObject root) where T : Component
        {
            GameObject go = new GameObject(typeof(T).Name);
            go.transform.SetParent(root.transform, false);
            return go.AddComponent<T>();
        }

        static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).SetValue(target, value);
        }
    }
}
