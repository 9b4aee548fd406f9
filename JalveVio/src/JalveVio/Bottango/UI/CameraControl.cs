/*
 * Runs an orbit-style editor camera. Each LateUpdate turns mouse input into yaw and pitch (m_x,
 * m_y), pans the camera and Target across a plane facing the camera, and adjusts Distance. Zoom
 * then rebuilds the transform from those values every frame. Pressing F or calling SetZoom tweens
 * Target to the center of the selected parts and may shorten Distance. As an event responder it
 * resets the view when a file opens, ignores keys while the file browser is open, locks during
 * modal stacks, and shows or hides simCamera on simulation events. It also scales and slides the
 * RTG scene gizmo by the canvas scale factor, and tweens the orbit angles when an axis cap is
 * clicked.
 */
using System.Collections.Generic;
using UnityEngine;
using JalveVio.Core.Events;
using DG.Tweening;
using JalveVio.Bottango.Articulation;
using RTG;
using UnityEngine.Rendering;
using JalveVio.Core.UI;
using JalveVio.Ixdevia.UI;

namespace JalveVio.Bottango.UI
{
    public class CameraControl : MonoBehaviour, IEventResponder
    {
        private static CameraControl _instance;

        public static CameraControl Instance
        {
            get
            {
                // Found lazily on first access and cached while the found object stays alive.
                if (_instance == null)
                {
                    _instance = FindObjectOfType<CameraControl>();
                }
                return _instance;
            }
        }

        public bool active;
        private Camera m_camera;
        public Transform Target;
        public Camera simCamera;

        public float offCenterOffset;

        private RTG.SceneGizmo SceneGizmo
        {
            get
            {
                if (_sceneGizmo == null)
                {
                    // Cached after the first lookup, which depends on m_camera having been set in
                    // Awake.
                    _sceneGizmo = RTGizmosEngine.Get.GetSceneGizmoByCamera(GetCamera()) as SceneGizmo;
                }
                return _sceneGizmo;
            }
        }

        public float Distance = 5;
        public float rotXSpeed = 5f;
        public float rotYSpeed = 5f;
        public float panXSpeed = 1.0f;
        public float panYSpeed = 1.0f;
        /// <summary>
        /// Yaw and pitch in degrees. They, not the transform, hold the orbit state: Zoom rewrites
        /// the rotation from them every active frame.
        /// </summary>
        public float m_x = 0.0f;
        public float m_y = 0.0f;
        public float YMinLimit = -360.0f;
        public float YMaxLimit = 360.0f;
        public float DistanceMin = 0.5f;
        public float DistanceMax = 5000f;
        public float DistanceZoom = 3f;
        public CanvasScaleAdjuster canvasScaleAdjuster;

        public float sceneGizmoSize = 125;        
        public Vector2 sceneGizmoOffset = new Vector2(0, -45);
        public Vector2 sceneGizmoOffsetForward = new Vector2(-325, -45);

        private Plane m_dragPlane = new Plane();
        Vector3 m_lastMousePosition;
        bool dragStarted = false;
        private Tween focusTween = null;
        /// <summary>
        /// Set when a left click starts while the UI broker forbids scrolling or dragging. Until
        /// that button is released, LateUpdate ignores all camera input.
        /// </summary>
        bool dragStartedInInvalidLocation = false;
        bool forceZoom = false;

        private bool locked = false;
        private bool offCenter = false;

        bool supressKeyboard = false;
        bool sceneGizmoIsOffset = false;

        Tweener sceneGizmoTweener = null;
        Tweener axisRotationTweenerX = null;
        Tweener axisRotationTweenerY = null;

        SceneGizmo _sceneGizmo = null;


        private void Awake()
        {
            m_camera = GetComponent<Camera>();

            // Registered here and unregistered in OnDestroy, so the camera receives events for its
            // whole lifetime.
            EventsManager.Instance.RegisterResponder(this, true);
                        
            // The sim camera stays hidden until a simulation-complete or divergence-view event
            // shows it.
            simCamera.gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            if (EventsManager.Instance != null)
            {
                EventsManager.Instance.RegisterResponder(this, false);
            }
        }

        void Start()
        {
            SyncAngles();
        }

        public void SyncAngles()
        {
            // Seeds the orbit angles from the current rotation (yaw from the y angle, pitch from
            // x) so the first Zoom does not snap the camera.
            var angles = transform.eulerAngles;
            m_x = angles.y;
            m_y = angles.x;
        }

        public void SetLock(bool locked)
        {
            this.locked = locked;
        }

        void LateUpdate()
        {
            // While locked, nothing runs, including Zoom, so the transform is left exactly as it
            // is.
            if (locked)
                return;

            bool anyInputFieldSelected = InputFieldSelectionHelper.AnyInputFieldSelected();

            if (dragStartedInInvalidLocation)
            {
                if (Input.GetMouseButtonUp(0))
                {
                    dragStartedInInvalidLocation = false;
                }
                return;
            }
            else
            {
                // Only a press made in this frame starts an ignored drag; the rest of this frame
                // still runs.
                if (!UIInteractionPermissionBroker.instance.OKToScroll() || !UIInteractionPermissionBroker.instance.OKToStartDrag())
                {
                    if (Input.GetMouseButtonDown(0))
                    {
                        dragStartedInInvalidLocation = true;
                    }
                }
            }

            // && binds tighter than ||, so forceZoom triggers focusing even while an input field
            // is selected or the keyboard is suppressed. forceZoom stays set until a selection
            // exists.
            if (!anyInputFieldSelected && !supressKeyboard && Input.GetKeyDown(KeyCode.F) || forceZoom)
            {
                if (StudioSelectionManager.Instance.PartSelectionSet.currentSelection.Count > 0)
                {
                    Vector3 center = GetCommonCenter();
                    if (offCenter)
                    {
                        center.y += offCenterOffset;
                    }
                    // Only Target is tweened. The camera follows because Zoom places it relative
                    // to Target every frame.
                    focusTween = Target.transform.DOMove(center, 0.35f).SetEase(Ease.OutQuad);

                    Part lastSelected = StudioSelectionManager.Instance.PartSelectionSet.currentSelection[0] as Part;
                    // Distance only ever shrinks here. Example: zoom scale 2 with DistanceZoom 3
                    // gives 6, so a Distance of 10 tweens to 6 and a Distance of 5 is left alone.
                    // A first selection that is not a Part skips this.
                    if (lastSelected != null && lastSelected.partView.GetZoomScale() * DistanceZoom < Distance)
                    {
                        DOTween.To(() => { return Distance; }, x => { Distance = x; }, lastSelected.partView.GetZoomScale() * DistanceZoom, 0.35f).SetEase(Ease.OutQuad);
                    }

                    forceZoom = false;
                }
            }

            // Releasing any button ends the pan drag, so the next pan sets a fresh anchor.
            if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1) || Input.GetMouseButtonUp(2))
            {
                dragStarted = false;
            }

            if (active)
            {
                if (ShouldOrbit())
                {
                    var mouseX = Input.GetAxis("Mouse X");
                    var mouseY = Input.GetAxis("Mouse Y");

                    // The middle button both orbits and pans; pan takes precedence.
                    if (ShouldPan())
                    {
                        if (!dragStarted)
                        {
                            // The first pan frame only records the anchor, which avoids a jump
                            // from a stale mouse position.
                            m_lastMousePosition = Input.mousePosition;
                            dragStarted = true;
                        }
                        Pan();
                    }

                    else
                    {
                        mouseX *= rotXSpeed;
                        mouseY *= rotYSpeed;

                        m_x += mouseX;
                        // Subtracting makes upward mouse motion lower the pitch angle.
                        m_y -= mouseY;
                        m_y = ClampAngle(m_y, YMinLimit, YMaxLimit);

                        // Cleared so that switching from orbit to pan mid-drag sets a fresh
                        // anchor.
                        dragStarted = false;
                    }
                }

                // Runs every active frame even without input, applying orbit angle changes and
                // Target movement from tweens or panning.
                Zoom();
            }
        }        

        public bool ShouldOrbit()
        {            
            if (((Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt)) && Input.GetMouseButton(0)) || Input.GetMouseButton(1) || Input.GetMouseButton(2))
            {
                return true;
            }

            return false;
        }

        public bool ShouldPan()
        {
            if (Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand) || Input.GetMouseButton(2))
            {
                return true;
            }

            return false;
        }

        public void Zoom()
        {
            Quaternion rotation = Quaternion.Euler(m_y, m_x, 0f);
            transform.rotation = rotation;

            float invertedScrollWheelValue = 0;
            // Scroll input counts only when the broker allows it and the mode is neither Hardware
            // nor Media.
            if (UIInteractionPermissionBroker.instance.OKToScroll() && EventsDispatcherManager.Instance.GetCurrentMode() != EventsDispatcherManager.Mode.Hardware && EventsDispatcherManager.Instance.GetCurrentMode() != EventsDispatcherManager.Mode.Media)
            {
                invertedScrollWheelValue = Input.GetAxis("Mouse ScrollWheel");

                if (m_camera.orthographic)
                {
                    // The orthographic size shrinks in proportion to itself: scroll 0.1 on size 5
                    // gives 4.5, with a floor of 0.01.
                    m_camera.orthographicSize -= invertedScrollWheelValue * m_camera.orthographicSize;
                    if (m_camera.orthographicSize < 0.01f)
                        m_camera.orthographicSize = 0.01f;
                }
            }

            // The step scales with Distance but is at least 1. Scroll 0.1 at Distance 20 gives 18;
            // at Distance 0.5 it gives 0.4, which is clamped up to DistanceMin 0.5. Distance
            // changes in orthographic mode too.
            this.Distance = Mathf.Clamp(this.Distance - invertedScrollWheelValue * Mathf.Max(1, this.Distance), DistanceMin, DistanceMax);
            Vector3 negDistance = new Vector3(0.0f, 0.0f, -Distance);
            // Places the camera Distance units behind Target along the orbit rotation's forward
            // axis.
            Vector3 position = rotation * negDistance + Target.position;
            transform.position = position;
        }

        /// <summary>
        /// Wraps at most one full turn before clamping, so 370 becomes 10 and 730 becomes 370, then
        /// clamped to max.
        /// </summary>
        public static float ClampAngle(float angle, float min, float max)
        {
            if (angle < -360)
            {
                angle += 360;
            }
            if (angle > 360)
            {
                angle -= 360;
            }
            return Mathf.Clamp(angle, min, max);
        }

        //Pan
        private void Pan()
        {
            // The plane passes through Target and faces the camera, so dragging moves things
            // parallel to the screen at Target's depth.
            m_dragPlane = new Plane(m_camera.transform.forward, Target.position);
            Vector3 mousePositionOnPlane, lastMousePositionOnPlane;

            if (GetPointOnDragPlane(Input.mousePosition, out mousePositionOnPlane) 
            && GetPointOnDragPlane(m_lastMousePosition, out lastMousePositionOnPlane))
            {
                // Camera and Target shift by the same delta, so the point under the cursor stays
                // under it. The next Zoom recomputes the position from Target anyway.
                Vector3 dragDelta = mousePositionOnPlane - lastMousePositionOnPlane;
                m_lastMousePosition = Input.mousePosition;
                m_camera.transform.position -= dragDelta;
                Target.position -= dragDelta;
            }
        }

        private bool GetPointOnDragPlane(Vector3 mouse, out Vector3 point)
        {
            Ray ray = m_camera.ScreenPointToRay(mouse);
            float enter;
            // When either ray misses the plane, the pan is skipped for this frame and the anchor
            // is kept.
            if (m_dragPlane.Raycast(ray, out enter))
            {
                point = ray.GetPoint(enter);
                return true;
            }
            point = Vector3.zero;
            return false;
        }

        private Vector3 GetCommonCenter()
        {
            if (StudioSelectionManager.Instance.PartSelectionSet.currentSelection.Count == 1)
            {
                Part part = StudioSelectionManager.Instance.PartSelectionSet.currentSelection[0] as Part;
                return part.partView.transform.position;
            }
            else if (StudioSelectionManager.Instance.PartSelectionSet.currentSelection.Count > 1)
            {
                // For several parts the focus point is the average of their part view positions.
                Vector3 sum = Vector3.zero;
                List<Part> parts = StudioSelectionManager.Instance.PartSelectionSet.currentSelection.SelectablesToParts();
                foreach (var part in parts)
                {
                    sum += part.partView.transform.position;
                }
                sum /= (float)StudioSelectionManager.Instance.PartSelectionSet.currentSelection.Count;
                return sum;
            }

            // An empty selection yields the origin; LateUpdate calls this only when something is
            // selected.
            return Vector3.zero;
        }

        public void SetZoom()
        {
            // The focus happens on the next LateUpdate, under the same rules as pressing F.
            forceZoom = true;
        }

        public Camera GetCamera()
        {
            return m_camera;
        }

        public Transform GetTarget()
        {
            return Target;
        }

        public void HandleEvent(BaseEvent baseEvent)
        {            
            if (baseEvent is UIEvent_ClearForFileOpening)
            {
                // Opening a file recenters Target at the origin with yaw 0 and pitch 25.
                Target.position = Vector3.zero;
                m_x = 0;
                m_y = 25;
            }
            else if (baseEvent is UIEvent_FileBrowswerOpened)
            {
                supressKeyboard = true;
            }
            else if (baseEvent is UIEvent_FileBrowswerClosed)
            {
                supressKeyboard = false;
            }
            else if (baseEvent is UIEvent_NewProjectLoaded || baseEvent is UIEvent_FileOpened)
            {
                // Gizmo size and offset are scaled by the canvas scale factor. The axis-cap
                // handler is subscribed once, guarded by clickActionRegistered, because these
                // events can repeat.
                SceneGizmo.SharedLookAndFeel.ScreenSize = sceneGizmoSize * canvasScaleAdjuster.canvasScaler.scaleFactor;
                SceneGizmo.SharedLookAndFeel.ScreenOffset = sceneGizmoOffset * canvasScaleAdjuster.canvasScaler.scaleFactor;

                if (!clickActionRegistered)
                {
                    SceneGizmo.onAxisCapClicked += OnAxisCapClicked;
                    clickActionRegistered = true;
                }
            }            
            else if (baseEvent is UIEvent_ShowTabInspector
                || baseEvent is UIEvent_SetModeModelSolo
                || baseEvent is UIEvent_SetModeAnimate)
            {
                // Killing the previous tween keeps two tweens from writing ScreenOffset at once.
                if (sceneGizmoTweener != null)
                {
                    sceneGizmoTweener.Kill();
                }
                
                sceneGizmoTweener = DOTween.To(() => { return SceneGizmo.SharedLookAndFeel.ScreenOffset; }, (vector) => { SceneGizmo.SharedLookAndFeel.ScreenOffset = vector; }, sceneGizmoOffsetForward * canvasScaleAdjuster.canvasScaler.scaleFactor, 0.5f).SetEase(Ease.OutQuad);
                // Records which offset is in effect so a DPI change can reapply it instantly.
                sceneGizmoIsOffset = true;
            }
            else if (baseEvent is UIEvent_EndTabInspector
                || baseEvent is UIEvent_SetModeConfigure)
            {
                // Moves back to the normal offset only outside ModelSolo mode and when there is no
                // single selected item.
                if (EventsDispatcherManager.Instance.GetCurrentMode() != EventsDispatcherManager.Mode.ModelSolo
                && StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected() == null)
                {
                    if (sceneGizmoTweener != null)
                    {
                        sceneGizmoTweener.Kill();
                    }
                    sceneGizmoTweener = DOTween.To(() => { return SceneGizmo.SharedLookAndFeel.ScreenOffset; }, (vector) => { SceneGizmo.SharedLookAndFeel.ScreenOffset = vector; }, sceneGizmoOffset * canvasScaleAdjuster.canvasScaler.scaleFactor, 0.5f).SetEase(Ease.OutQuad);
                    sceneGizmoIsOffset = false;
                }
            }
            else if (baseEvent is UIEvent_ScreenDPIChanged)
            {
                // A DPI change stops any slide and snaps size and offset to their final scaled
                // values.
                if (sceneGizmoTweener != null)
                {
                    sceneGizmoTweener.Kill();
                }
                if (SceneGizmo != null)
                {
                    SceneGizmo.SharedLookAndFeel.ScreenSize = sceneGizmoSize * canvasScaleAdjuster.canvasScaler.scaleFactor;
                    SceneGizmo.SharedLookAndFeel.ScreenOffset = (sceneGizmoIsOffset ? sceneGizmoOffsetForward : sceneGizmoOffset) * canvasScaleAdjuster.canvasScaler.scaleFactor;
                }                                
            }
            else if(baseEvent is UIEvent_SimulationComplete)
            {
                simCamera.gameObject.SetActive(true);
            }
            else if(baseEvent is UIEvent_SimulationCleared)
            {
                simCamera.gameObject.SetActive(false);
                // Clearing the simulation also re-enables the main camera.
                m_camera.enabled = true;
            }
            else if(baseEvent is UIEvent_SimulationViewChanged_Divergence)
            {
                simCamera.gameObject.SetActive(true);
            }
            else if(baseEvent is UIEvent_SimulationViewChanged_SimOnly)
            {
                simCamera.gameObject.SetActive(false);
            }
            else if(baseEvent is UIEvent_ModalStackStarted)
            {
                // Uses the same flag as SetLock, so either one can undo the other.
                locked = true;
            }
            else if(baseEvent is UIEvent_ModalStackEnded)
            {
                locked = false;
            }
        }

        public void SetOffCenter(bool offCenter)
        {
            this.offCenter = offCenter;
        }

        private bool clickActionRegistered = false;
        public void OnAxisCapClicked(Quaternion rotation)
        {
            if (axisRotationTweenerX != null)
            {
                axisRotationTweenerX.Kill();
            }
            if (axisRotationTweenerY != null)
            {
                axisRotationTweenerY.Kill();
            }

            // Euler angles come back in the 0–360 range and are tweened to directly. Pitch goes to
            // m_y and yaw to m_x over one second, and Zoom applies them each frame.
            var angles = rotation.eulerAngles;            
            axisRotationTweenerX = DOTween.To(() => { return m_y; }, (f) => { m_y = f; }, angles.x, 1f).SetEase(Ease.InOutQuad);
            axisRotationTweenerY = DOTween.To(() => { return m_x; }, (f) => { m_x = f; }, angles.y, 1f).SetEase(Ease.InOutQuad);
        }
    }
}
