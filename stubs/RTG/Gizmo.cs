// Stand-in for RTG's Gizmo: holds its behaviours, enabled state and the drag in progress. No
// pointer drives it; BeginDrag/DragOffset/DragRotation/DragScale/EndDrag play the engine's part
// (asking the behaviours, updating DragInfo, notifying them and raising PostDragBegin/End).
using System.Collections.Generic;
using UnityEngine;

namespace RTG
{
    public delegate void GizmoPostDragBeginHandler(Gizmo gizmo, int handleId);
    public delegate void GizmoPostDragEndHandler(Gizmo gizmo, int handleId);

    public class GizmoDragInfo
    {
        public GizmoDragChannel DragChannel;
        public Vector3 RelativeOffset;
        public Quaternion RelativeRotation = Quaternion.identity;
        public Vector3 RelativeScale = Vector3.one;
        /// <summary>This step's offset along the dragged axis.</summary>
        public float RelativeUnrotatedOffset;
        /// <summary>This step's rotation about the dragged axis, in degrees.</summary>
        public float RelativeUnrotatedRotation;
    }

    public class Gizmo
    {
        private readonly List<GizmoBehaviour> behaviours = new List<GizmoBehaviour>();

        public event GizmoPostDragBeginHandler PostDragBegin;
        public event GizmoPostDragEndHandler PostDragEnd;

        public bool IsEnabled { get; private set; } = true;
        public bool IsDragged { get; private set; }
        public int DragHandleId { get; private set; } = GizmoHandleId.None;
        public GizmoDragInfo DragInfo { get; } = new GizmoDragInfo();
        public Vector3 Position { get; set; }
        public Quaternion Rotation { get; set; } = Quaternion.identity;

        public T AddBehaviour<T>() where T : GizmoBehaviour, new()
        {
            T behaviour = new T();
            behaviour.Gizmo = this;
            behaviours.Add(behaviour);
            return behaviour;
        }

        public T GetFirstBehaviourOfType<T>() where T : GizmoBehaviour
        {
            foreach (GizmoBehaviour behaviour in behaviours)
            {
                if (behaviour is T found)
                {
                    return found;
                }
            }
            return null;
        }

        public void SetEnabled(bool isEnabled)
        {
            if (!isEnabled && IsDragged)
            {
                EndDrag();
            }
            IsEnabled = isEnabled;
        }

        /// <summary>Starts a drag on a handle if the gizmo is enabled and every behaviour agrees.</summary>
        public bool BeginDrag(int handleId)
        {
            if (!IsEnabled || IsDragged)
            {
                return false;
            }
            foreach (GizmoBehaviour behaviour in behaviours)
            {
                if (!behaviour.OnGizmoCanBeginDrag(handleId))
                {
                    return false;
                }
            }
            IsDragged = true;
            DragHandleId = handleId;
            RTGizmosEngine.Get.DraggedGizmo = this;
            foreach (GizmoBehaviour behaviour in new List<GizmoBehaviour>(behaviours))
            {
                behaviour.OnGizmoDragBegin(handleId);
            }
            PostDragBegin?.Invoke(this, handleId);
            return true;
        }

        /// <summary>One drag step moving by offset (world), unrotatedOffset along the handle's axis.</summary>
        public void DragOffset(Vector3 offset, float unrotatedOffset)
        {
            DragInfo.DragChannel = GizmoDragChannel.Offset;
            DragInfo.RelativeOffset = offset;
            DragInfo.RelativeUnrotatedOffset = unrotatedOffset;
            UpdateDrag();
        }

        /// <summary>One drag step rotating by rotation (world), unrotatedRotation degrees about the handle's axis.</summary>
        public void DragRotation(Quaternion rotation, float unrotatedRotation)
        {
            DragInfo.DragChannel = GizmoDragChannel.Rotation;
            DragInfo.RelativeRotation = rotation;
            DragInfo.RelativeUnrotatedRotation = unrotatedRotation;
            UpdateDrag();
        }

        /// <summary>One drag step scaling by the per-axis factor.</summary>
        public void DragScale(Vector3 scaleFactor)
        {
            DragInfo.DragChannel = GizmoDragChannel.Scale;
            DragInfo.RelativeScale = scaleFactor;
            UpdateDrag();
        }

        public void EndDrag()
        {
            if (!IsDragged)
            {
                return;
            }
            int handleId = DragHandleId;
            foreach (GizmoBehaviour behaviour in new List<GizmoBehaviour>(behaviours))
            {
                behaviour.OnGizmoDragEnd(handleId);
            }
            IsDragged = false;
            DragHandleId = GizmoHandleId.None;
            DragInfo.DragChannel = GizmoDragChannel.None;
            if (RTGizmosEngine.Get.DraggedGizmo == this)
            {
                RTGizmosEngine.Get.DraggedGizmo = null;
            }
            PostDragEnd?.Invoke(this, handleId);
        }

        private void UpdateDrag()
        {
            if (!IsDragged)
            {
                return;
            }
            foreach (GizmoBehaviour behaviour in new List<GizmoBehaviour>(behaviours))
            {
                behaviour.OnGizmoDragUpdate(DragHandleId);
            }
        }
    }
}
