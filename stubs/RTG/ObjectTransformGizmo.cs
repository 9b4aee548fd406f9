// Stand-in for RTG's ObjectTransformGizmo: applies the gizmo's drags to a target GameObject. The
// protected MoveObject/RotateObject/ScaleObject really move, rotate and scale the target; the
// project overrides them and calls base.
using System;
using UnityEngine;

namespace RTG
{
    public class ObjectTransformGizmo : GizmoBehaviour
    {
        [Flags]
        public enum Channels
        {
            None = 0,
            Position = 1,
            Rotation = 2,
            Scale = 4
        }

        protected bool _canBeginDrag = true;
        protected bool _canAffectPosition = true;
        protected GameObject _targetObject;
        protected GameObject _targetPivotObject;
        protected GizmoSpace _transformSpace = GizmoSpace.Global;
        protected Channels _channelFlags = Channels.Position | Channels.Rotation | Channels.Scale;

        public GameObject TargetObject => _targetObject;
        public GizmoSpace TransformSpace => _transformSpace;

        public void SetTargetObject(GameObject targetObject)
        {
            _targetObject = targetObject;
            RefreshPositionAndRotation();
        }

        public void SetTargetPivotObject(GameObject pivotObject)
        {
            _targetPivotObject = pivotObject;
            RefreshPositionAndRotation();
        }

        public void SetTransformSpace(GizmoSpace space)
        {
            _transformSpace = space;
            RefreshPositionAndRotation();
        }

        public void SetTransformChannelFlags(Channels flags)
        {
            _channelFlags = flags;
        }

        public void SetCanBeginDrag(bool canBeginDrag)
        {
            _canBeginDrag = canBeginDrag;
        }

        public void SetCanAffectPosition(bool canAffectPosition)
        {
            _canAffectPosition = canAffectPosition;
        }

        /// <summary>Puts the gizmo on the pivot object (or the target), turned with it in local space.</summary>
        public void RefreshPositionAndRotation()
        {
            GameObject pivot = _targetPivotObject != null ? _targetPivotObject : _targetObject;
            if (Gizmo == null || pivot == null)
            {
                return;
            }
            Gizmo.Position = pivot.transform.position;
            Gizmo.Rotation = _transformSpace == GizmoSpace.Local ? pivot.transform.rotation : Quaternion.identity;
        }

        public override bool OnGizmoCanBeginDrag(int handleId)
        {
            return _canBeginDrag && _targetObject != null;
        }

        public override void OnGizmoDragUpdate(int handleId)
        {
            if (_targetObject == null)
            {
                return;
            }
            GizmoDragInfo info = Gizmo.DragInfo;
            Vector3 pivot = _targetPivotObject != null && _canAffectPosition ? _targetPivotObject.transform.position : _targetObject.transform.position;
            switch (info.DragChannel)
            {
                case GizmoDragChannel.Offset:
                    if ((_channelFlags & Channels.Position) != 0 && _canAffectPosition)
                    {
                        MoveObject(_targetObject, info.RelativeOffset);
                    }
                    break;
                case GizmoDragChannel.Rotation:
                    if ((_channelFlags & Channels.Rotation) != 0)
                    {
                        RotateObject(_targetObject, info.RelativeRotation, pivot);
                    }
                    break;
                case GizmoDragChannel.Scale:
                    if ((_channelFlags & Channels.Scale) != 0)
                    {
                        ScaleObject(_targetObject, info.RelativeScale, pivot);
                    }
                    break;
            }
            RefreshPositionAndRotation();
        }

        /// <summary>Moves the object by moveVector in world space.</summary>
        protected virtual void MoveObject(GameObject gameObject, Vector3 moveVector)
        {
            gameObject.transform.position += moveVector;
        }

        /// <summary>Turns the object by the world rotation about rotationPivot.</summary>
        protected virtual void RotateObject(GameObject gameObject, Quaternion rotation, Vector3 rotationPivot)
        {
            Transform t = gameObject.transform;
            t.position = rotationPivot + rotation * (t.position - rotationPivot);
            t.rotation = rotation * t.rotation;
        }

        /// <summary>Scales the object's local scale per axis and moves it as if scaled about scalePivot.</summary>
        protected virtual void ScaleObject(GameObject gameObject, Vector3 scaleFactor, Vector3 scalePivot)
        {
            Transform t = gameObject.transform;
            t.localScale = Vector3.Scale(t.localScale, scaleFactor);
            t.MoveAsIfScaled(scaleFactor, scalePivot);
        }
    }
}
