/*
 * Assembles the main scene in code. One root object stays inactive while each manager is added as
 * its own child, named after its type, and wired to the objects it reads; then the root is
 * switched on. Private fields are filled by reflection through Set, and public ones are assigned
 * directly. Child and Rect make plain and UI children, and Blank adds a mesh and a Standard
 * material. The prefab builders place their templates under inactive holder objects, so the
 * templates sit in the hierarchy without running. Each call to Build makes a separate root with
 * its own full set of components.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.Transitionable;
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
            // The root is deactivated before any component is added, which holds back Awake and
            // OnEnable on every child until the activation at the end, so all the fields set below
            // are in place when those run.
            root.SetActive(false);
            // Each Add makes a new child named after the component type, so the hierarchy shows
            // one object per manager.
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
            // CustomModelManager and CustomModelSpawner share one object, and the spawner gets a
            // separate Custom Models child as its spawn parent.
            CustomModelSpawner customModelSpawner = Add<CustomModelManager>(root).gameObject.AddComponent<CustomModelSpawner>();
            Set(customModelSpawner, "spawnParent", Child(root, "Custom Models"));
            KeyframeDragHandler keyframeDragHandler = Add<KeyframeDragHandler>(root);
            // The ruler is built before the panel, the graph and the drag handler because all
            // three are handed this same TimeStampView.
            TimeStampView timeStampView = BuildTimeStampView(root);
            Set(Add<AnimationPanel>(root), "timeStampView", timeStampView);
            AnimationKeyframesView_Graph graphView = Add<AnimationKeyframesView_Graph>(root);
            graphView.yMinMaxPosition = new Vector2(0, 100);
            Set(graphView, "timeStampView", timeStampView);
            Set(keyframeDragHandler, "timeStampView", timeStampView);
            Set(keyframeDragHandler, "graphView", graphView);
            Add<SaveMonoBehaviour>(root);
            Add<APIManager>(root);

            // The camera sits 5 units back and 1 up from the origin and keeps its identity
            // rotation, so it faces along +Z; its Target is an empty Camera Target child of the
            // root.
            Camera camera = Add<Camera>(root);
            camera.transform.position = new Vector3(0, 1, -5);
            CameraControl cameraControl = camera.gameObject.AddComponent<CameraControl>();
            cameraControl.Target = Child(root, "Camera Target").transform;
            // A second Camera, on its own child, is given to CameraControl as simCamera.
            cameraControl.simCamera = Add<Camera>(root);
            cameraControl.active = true;
            // Canvas, CanvasScaler and CanvasScaleAdjuster share the Canvas object; the adjuster
            // is reached through CameraControl and is handed the scaler.
            GameObject canvas = Child(root, "Canvas");
            canvas.AddComponent<Canvas>();
            cameraControl.canvasScaleAdjuster = canvas.AddComponent<CanvasScaleAdjuster>();
            cameraControl.canvasScaleAdjuster.canvasScaler = canvas.AddComponent<CanvasScaler>();

            AudioManager audioManager = Add<AudioManager>(root);
            Set(audioManager, "audioSourceParent", Child(root, "Audio Sources"));

            PartSpawner partSpawner = Add<PartSpawner>(root);
            partSpawner.sceneCamera = camera;
            partSpawner.cameraControl = cameraControl;
            partSpawner.partTopLevelParent = Child(root, "Parts").transform;
            // The PartDepot's partSpawn is the same Parts transform the spawner uses as its
            // top-level parent, so both refer to one object.
            Set(partDepot, "partSpawn", partSpawner.partTopLevelParent);
            partSpawner.viewPrefab = BuildPartViewPrefab(root);

            // The EULA spawner sits on the canvas object itself, and its menu prefab is built
            // under an inactive holder.
            MenuSpawner_EULA eulaSpawner = canvas.AddComponent<MenuSpawner_EULA>();
            Set(eulaSpawner, "menuPrefab", BuildEULAMenuPrefab(root));
            // Add with the canvas as parent puts the indicator on a child of the canvas, not of
            // the root; its API Light child serves as both the active parent and the Image whose
            // colour is set.
            APIStatusIndicator apiStatus = Add<APIStatusIndicator>(canvas);
            GameObject apiLight = Child(apiStatus.gameObject, "API Light");
            Set(apiStatus, "activeParent", apiLight);
            Set(apiStatus, "lightImage", apiLight.AddComponent<Image>());
            Set(apiStatus, "activeColor", Color.green);
            Set(apiStatus, "inactiveColor", Color.gray);
            Set(apiStatus, "tweenTime", 0.5f);

            // This activation runs the held-back Awake and OnEnable calls of everything under the
            // root, now that all the wiring is done.
            root.SetActive(true);
            return root;
        }

        /// <summary>
        /// The part view prefab: a PartSerializationDepot with blank placeholder models.
        /// </summary>
        static GameObject BuildPartViewPrefab(GameObject root)
        {
            GameObject prefabs = Child(root, "Prefabs");
            // The Prefabs holder is inactive, so the templates under it, including the returned
            // Part View, do not run while they sit here.
            prefabs.SetActive(false);
            GameObject view = Child(prefabs, "Part View");
            PartSerializationDepot depot = view.AddComponent<PartSerializationDepot>();
            depot.modelParent = Child(view, "Model");
            depot.mat = new Material(Shader.Find("Standard"));
            depot.servoModelPrefab = MotorModel(prefabs, "Servo Model");
            depot.stepperModelPrefab = MotorModel(prefabs, "Stepper Model");
            depot.customMotorModelPrefab = MotorModel(prefabs, "Custom Motor Model");
            depot.jointModelPrefab = Blank(prefabs, "Joint Model");
            depot.eventModelPrefab = EventModel(prefabs);
            depot.poseBlendModelPrefab = PoseBlendModel(prefabs);
            depot.ikTargetPrefab = Blank(prefabs, "IK Target");
            // The IK target template gets an IKModelView whose orientationHint is a child of the
            // target itself.
            Set(depot.ikTargetPrefab.AddComponent<IKModelView>(), "orientationHint", Child(depot.ikTargetPrefab, "Orientation Hint"));
            depot.targetPosePrefab = Blank(prefabs, "Target Pose");
            depot.targetPosePrefab.AddComponent<RectTransform>();
            TargetPoseViewModel poseModel = depot.targetPosePrefab.AddComponent<TargetPoseViewModel>();
            // Each of the four names is both the child object's name and the TargetPoseViewModel
            // field that receives that child's Image.
            foreach (string image in new[] { "targetImage", "targetCenter", "selectedCenter", "selectedImage" })
            {
                Set(poseModel, image, Child(depot.targetPosePrefab, image).AddComponent<Image>());
            }
            depot.highlightProfile = new HighlightPlus.HighlightProfile();
            // Layer 0 is Unity's Default layer; layer 8 is the first user layer.
            depot.normalLayer = 0;
            depot.priorityLayer = 8;
            return view;
        }

        /// <summary>
        /// The EULA menu in its plainest form: its two accept buttons and the accept toggle.
        /// </summary>
        static EULAMenu BuildEULAMenuPrefab(GameObject root)
        {
            GameObject holder = Child(root, "Menu Prefabs");
            // The holder is inactive, so the menu template's components do not run while it sits
            // here.
            holder.SetActive(false);
            GameObject menuObject = Child(holder, "EULA Menu");
            EULAMenu menu = menuObject.AddComponent<EULAMenu>();
            // The two button fields take the GameObjects themselves, while acceptToggle takes the
            // JalveVioToggle component.
            Set(menu, "AcceptButtonNoView", Child(menuObject, "Accept (not yet)"));
            Set(menu, "AcceptButtonYesView", Child(menuObject, "Accept"));
            Set(menu, "acceptToggle", Child(menuObject, "Agree").AddComponent<JalveVioToggle>());
            return menu;
        }

        static GameObject Child(GameObject parent, string name)
        {
            GameObject child = new GameObject(name);
            // Passing false for worldPositionStays leaves the new object's local position,
            // rotation and scale at identity under the parent instead of changing them to keep a
            // world pose.
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        static GameObject Blank(GameObject parent, string name)
        {
            GameObject blank = Child(parent, name);
            blank.AddComponent<MeshFilter>();
            // Each blank gets its own new Standard material, assigned through sharedMaterial.
            blank.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            return blank;
        }

        /// <summary>
        /// A motor model: its MotorViewPrefab with the horn, the coloured renderer and the
        /// billboarded jog slider.
        /// </summary>
        static GameObject MotorModel(GameObject parent, string name)
        {
            GameObject model = Blank(parent, name);
            MotorViewPrefab prefab = model.AddComponent<MotorViewPrefab>();
            Set(prefab, "rotationPoint", Child(model, "Horn").transform);
            Set(prefab, "mainMat", new System.Collections.Generic.List<MeshRenderer> { model.GetComponent<MeshRenderer>() });
            Set(prefab, "secondaryMat", new System.Collections.Generic.List<MeshRenderer>());
            GameObject slider = Child(model, "Slider");
            Set(prefab, "slideBillboard", slider.AddComponent<StudioBillboard>());
            // The billboard, the slider canvas and the Slider all sit on one Slider child, and the
            // canvas is handed that Slider component.
            MotorSliderViewCanvas canvas = slider.AddComponent<MotorSliderViewCanvas>();
            Set(canvas, "slider", slider.AddComponent<Slider>());
            Set(prefab, "motorSliderViewCanvas", canvas);
            return model;
        }

        /// <summary>
        /// The event model: its EventCasterViewPrefab with the canvas, the three control groups and
        /// their transitions.
        /// </summary>
        static GameObject EventModel(GameObject parent)
        {
            GameObject model = Child(parent, "Event Model");
            EventCasterViewPrefab prefab = model.AddComponent<EventCasterViewPrefab>();
            // The canvas and raycaster sit on the model object; each of the three groups is a
            // child holding its control, and the on-off and trigger tweens sit one level further
            // down.
            prefab.canvas = model.AddComponent<Canvas>();
            prefab.raycaster = model.AddComponent<GraphicRaycaster>();
            prefab.selectionTween = Child(model, "Selection").AddComponent<ConvenientTransitionableObject>();
            prefab.curveGroup = Child(model, "Curve");
            prefab.curveSlider = prefab.curveGroup.AddComponent<Slider>();
            prefab.onOffGroup = Child(model, "On Off");
            prefab.onOffTween = Child(prefab.onOffGroup, "On").AddComponent<ConvenientTransitionableObject>();
            prefab.triggerGroup = Child(model, "Trigger");
            prefab.triggerTransition = Child(prefab.triggerGroup, "Fired").AddComponent<ConvenientTransitionableObject>();
            return model;
        }

        /// <summary>
        /// The pose blend model: its PoseBlendViewPrefab with the 1D slider, the 2D dragger, their
        /// end anchors and a weight point template for each.
        /// </summary>
        static GameObject PoseBlendModel(GameObject parent)
        {
            // Rect is used instead of Child so the model and its layout parts get RectTransforms,
            // which the anchor casts below rely on.
            GameObject model = Rect(parent, "Pose Blend Model");
            PoseBlendViewPrefab prefab = model.AddComponent<PoseBlendViewPrefab>();
            prefab.canvas = model.AddComponent<Canvas>();
            prefab.raycaster = model.AddComponent<GraphicRaycaster>();
            prefab.selectionTween = Child(model, "Selection").AddComponent<ConvenientTransitionableObject>();
            prefab.oneDParent = Rect(model, "1D");
            prefab.twoDParent = Rect(model, "2D");
            prefab.pos1D0 = (RectTransform)Rect(prefab.oneDParent, "Start").transform;
            prefab.pos1D1 = (RectTransform)Rect(prefab.oneDParent, "End").transform;
            // Start anchors stay at the default (0, 0), so the 1D control spans 100 units up and
            // the 2D control spans 100 by 100.
            prefab.pos1D1.anchoredPosition = new Vector2(0, 100);
            prefab.pos2D0 = (RectTransform)Rect(prefab.twoDParent, "Start").transform;
            prefab.pos2D1 = (RectTransform)Rect(prefab.twoDParent, "End").transform;
            prefab.pos2D1.anchoredPosition = new Vector2(100, 100);
            prefab.oneDSlider = prefab.oneDParent.AddComponent<Slider>();
            prefab.twoDDragger = Rect(prefab.twoDParent, "Knob").AddComponent<PoseBlend2DDragger>();
            prefab.twoDDragger.anchor0 = prefab.pos2D0;
            prefab.twoDDragger.anchor1 = prefab.pos2D1;
            prefab.twoDDragger.dragPositionParent = (RectTransform)prefab.twoDParent.transform;
            prefab.twoDDragger.knobDisabledGroup = prefab.twoDDragger.gameObject.AddComponent<CanvasGroup>();
            // Each weight point template gets the same two anchors as its control and drags within
            // that control's parent.
            prefab.weightPointTemplate1D = WeightPoint(prefab.oneDParent, prefab.pos1D0, prefab.pos1D1);
            prefab.weightPointTemplate2D = WeightPoint(prefab.twoDParent, prefab.pos2D0, prefab.pos2D1);
            // Both lists start empty, so the template has no clear clickables or colour modifiers.
            prefab.clearClickables = new System.Collections.Generic.List<Graphic>();
            prefab.colorizable = new System.Collections.Generic.List<ColorModifier>();
            return model;
        }

        static GameObject WeightPoint(GameObject parent, RectTransform anchor0, RectTransform anchor1)
        {
            GameObject point = Rect(parent, "Weight Point");
            PoseBlendTargetView view = point.AddComponent<PoseBlendTargetView>();
            view.outline = Child(point, "Outline").AddComponent<Image>();
            view.fill = Child(point, "Fill").AddComponent<Image>();
            view.icon = Child(point, "Icon").AddComponent<Image>();
            view.dragPositionParent = (RectTransform)parent.transform;
            view.anchor0 = anchor0;
            view.anchor1 = anchor1;
            view.selectionTween = Child(point, "Selection").AddComponent<TweenedTransitionableObject>();
            // The selection tween gets empty tweener arrays and an empty event list, so it carries
            // no tweens of its own.
            Set(view.selectionTween, "introTweeners", new JalveVio.Core.CoreAnimation.DirtyCoreTweener[0]);
            Set(view.selectionTween, "outroTweeners", new JalveVio.Core.CoreAnimation.DirtyCoreTweener[0]);
            Set(view.selectionTween, "eventTweeners", new System.Collections.Generic.List<TweenedTransitionableObject.TweenerListWrapper>());
            return point;
        }

        /// <summary>
        /// The timeline ruler: a 330 wide viewport (300 of ruler at zoom 0), its label templates and
        /// spacers. The animate panel configures and draws it when it comes up.
        /// </summary>
        static TimeStampView BuildTimeStampView(GameObject root)
        {
            TimeStampView view = Add<TimeStampView>(root);
            GameObject content = Rect(view.gameObject, "Content");
            // Each of the five names is both the child's name and the TimeStampView field it
            // fills; every template has a TimeStampMarker wired to its own LayoutElement and
            // starts inactive.
            foreach (string template in new[] { "template0", "templateStandard", "templateFinal", "templateSpacer", "dummySpacer" })
            {
                GameObject marker = Rect(content, template);
                Set(marker.AddComponent<JalveVio.Bottango.UI.TimeStampMarker>(), "layoutElement", marker.AddComponent<LayoutElement>());
                marker.SetActive(false);
                Set(view, template, marker);
            }
            Set(view, "graphOffsetSpacer", Rect(content, "Graph Offset"));
            // spawnParent and scrollContent both point at the same Content transform.
            Set(view, "spawnParent", content.transform);
            Set(view, "scrollContent", content.transform);
            RectTransform viewPort = (RectTransform)Rect(view.gameObject, "Viewport").transform;
            viewPort.sizeDelta = new Vector2(330, 100);
            Set(view, "viewPort", viewPort);
            Set(view, "scrollRect", view.gameObject.AddComponent<ScrollRect>());
            Set(view, "workArea", Rect(content, "Work Area").AddComponent<WorkArea>());
            Set(view, "markersParent", Rect(content, "Markers"));
            return view;
        }

        static GameObject Rect(GameObject parent, string name)
        {
            // Passing typeof(RectTransform) to the constructor creates the object with a
            // RectTransform in place of a plain Transform, which the RectTransform casts in this
            // class depend on.
            GameObject child = new GameObject(name, typeof(RectTransform));
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        static T Add<T>(GameObject root) where T : Component
        {
            // Each call makes a new child, so adding a type twice, as with Camera, gives two
            // separate objects that share the type's name.
            return Child(root, typeof(T).Name).AddComponent<T>();
        }

        static void Set(object target, string field, object value)
        {
            // The lookup finds an instance field, public or not, on the target's runtime type;
            // private fields declared on a base class are not found. If no field matches, GetField
            // returns null and the SetValue call throws.
            target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).SetValue(target, value);
        }
    }
}
