// Stand-in for RTG's SceneGizmo (the view-axes widget of a camera): its look holder and the
// axis-cap click event, raised by ClickAxisCap since no pointer drives it.
using System;
using UnityEngine;

namespace RTG
{
    public class SceneGizmo : GizmoBehaviour
    {
        public SceneGizmoLookAndFeel SharedLookAndFeel { get; } = new SceneGizmoLookAndFeel();

        public event Action<Quaternion> onAxisCapClicked;

        /// <summary>Plays a click on an axis cap: the camera rotation that looks along it.</summary>
        public void ClickAxisCap(Quaternion rotation)
        {
            onAxisCapClicked?.Invoke(rotation);
        }
    }

    public class SceneGizmoLookAndFeel
    {
        public float ScreenSize { get; set; } = 100;
        public Vector2 ScreenOffset { get; set; }
    }
}
