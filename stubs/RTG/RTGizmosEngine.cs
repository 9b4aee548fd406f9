// Stand-in for RTG's RTGizmosEngine: the singleton that creates gizmos, keeps one scene gizmo per
// camera and knows the gizmo being dragged. No pointer exists, so nothing is ever hovered.
using System.Collections.Generic;
using UnityEngine;

namespace RTG
{
    public class RTGizmosEngine
    {
        private static RTGizmosEngine instance;
        private readonly List<Gizmo> gizmos = new List<Gizmo>();
        private readonly Dictionary<Camera, SceneGizmo> sceneGizmos = new Dictionary<Camera, SceneGizmo>();

        public static RTGizmosEngine Get
        {
            get
            {
                if (instance == null)
                {
                    instance = new RTGizmosEngine();
                }
                return instance;
            }
        }

        public bool IsAnyGizmoHovered { get; set; }
        public Gizmo DraggedGizmo { get; internal set; }
        public IReadOnlyList<Gizmo> Gizmos => gizmos;

        public Gizmo CreateGizmo()
        {
            Gizmo gizmo = new Gizmo();
            gizmos.Add(gizmo);
            return gizmo;
        }

        public SceneGizmo GetSceneGizmoByCamera(Camera camera)
        {
            if (camera == null)
            {
                return null;
            }
            if (!sceneGizmos.TryGetValue(camera, out SceneGizmo sceneGizmo))
            {
                sceneGizmo = CreateGizmo().AddBehaviour<SceneGizmo>();
                sceneGizmos.Add(camera, sceneGizmo);
            }
            return sceneGizmo;
        }
    }
}
