// Stand-in for Unity's Transform (UnityEngine): parent/child hierarchy, sibling order, local and world position/rotation/scale.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform _parent;
        [NonSerialized] internal readonly List<Transform> _children = new List<Transform>();
        internal Vector3 _localPosition;
        internal Quaternion _localRotation = Quaternion.identity;
        internal Vector3 _localScale = Vector3.one;

        public virtual Vector3 localPosition
        {
            get { return _localPosition; }
            set { _localPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return _localRotation; }
            set { _localRotation = value.normalized; }
        }

        public virtual Vector3 localScale
        {
            get { return _localScale; }
            set { _localScale = value; }
        }

        public Vector3 position
        {
            get { return _parent is null ? localPosition : _parent.TransformPoint(localPosition); }
            set { localPosition = _parent is null ? value : _parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return _parent is null ? _localRotation : _parent.rotation * _localRotation; }
            set { localRotation = _parent is null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale
        {
            get { return _parent is null ? localScale : Vector3.Scale(_parent.lossyScale, localScale); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }

        public Transform parent
        {
            get { return _parent; }
            set { SetParent(value, true); }
        }

        public int childCount
        {
            get { return _children.Count; }
        }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= _children.Count)
            {
                throw new UnityException("Transform child out of bounds");
            }
            return _children[index];
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, _parent))
            {
                return;
            }
            for (Transform t = p; t is not null; t = t._parent)
            {
                if (ReferenceEquals(t, this))
                {
                    throw new UnityException("Cannot parent a transform to itself or to its own child");
                }
            }
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = lossyScale;
            bool wasActive = _gameObject.activeInHierarchy;
            _parent?._children.Remove(this);
            _parent = p;
            p?._children.Add(this);
            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
                Vector3 ps = p is null ? Vector3.one : p.lossyScale;
                _localScale = new Vector3(Div(worldScale.x, ps.x), Div(worldScale.y, ps.y), Div(worldScale.z, ps.z));
            }
            bool nowActive = _gameObject.activeInHierarchy;
            if (wasActive != nowActive)
            {
                Lifecycle.ActivationChanged(_gameObject, nowActive);
            }
        }

        public int GetSiblingIndex()
        {
            return _parent is null ? EngineLoop.RootIndex(this) : _parent._children.IndexOf(this);
        }

        public void SetSiblingIndex(int index)
        {
            // A root transform keeps its place in this stub, unlike Unity, which reorders it among
            // the roots of its scene.
            if (_parent is null)
            {
                return;
            }
            List<Transform> list = _parent._children;
            list.Remove(this);
            list.Insert(Math.Clamp(index, 0, list.Count), this);
        }

        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current._children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next is null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 q = localPosition + _localRotation * Vector3.Scale(localScale, p);
            return _parent is null ? q : _parent.TransformPoint(q);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 q = _parent is null ? p : _parent.InverseTransformPoint(p);
            q = Quaternion.Inverse(_localRotation) * (q - localPosition);
            Vector3 ls = localScale;
            return new Vector3(Div(q.x, ls.x), Div(q.y, ls.y), Div(q.z, ls.z));
        }

        public Vector3 InverseTransformVector(Vector3 v)
        {
            return InverseTransformPoint(v) - InverseTransformPoint(Vector3.zero);
        }

        public IEnumerator GetEnumerator()
        {
            // The loop runs over a copy of the child list taken at this call, so children
            // reparented during the loop are still visited; Unity's enumerator reads the live
            // children by index.
            return _children.ToArray().GetEnumerator();
        }

        static float Div(float a, float b)
        {
            return b == 0f ? 0f : a / b;
        }

        internal virtual void CopyLocalTo(Transform other)
        {
            other.localPosition = localPosition;
            other._localRotation = _localRotation;
            other._localScale = _localScale;
        }

        // Swaps this plain Transform for a RectTransform in place (AddComponent<RectTransform>).
        internal RectTransform ToRectTransform()
        {
            RectTransform rt = new RectTransform();
            rt._gameObject = _gameObject;
            rt._parent = _parent;
            CopyLocalTo(rt);
            if (_parent is not null)
            {
                _parent._children[_parent._children.IndexOf(this)] = rt;
            }
            foreach (Transform c in _children)
            {
                c._parent = rt;
                rt._children.Add(c);
            }
            _children.Clear();
            _destroyed = true;
            return rt;
        }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message)
        {
        }
    }
}
