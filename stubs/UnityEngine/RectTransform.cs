// Stand-in for Unity's RectTransform (UnityEngine): anchors, pivot, sizeDelta and anchoredPosition with the plain rect math between them.

namespace UnityEngine
{
    public class RectTransform : Transform
    {
        Vector2 _anchorMin = new Vector2(0.5f, 0.5f);
        Vector2 _anchorMax = new Vector2(0.5f, 0.5f);
        Vector2 _pivot = new Vector2(0.5f, 0.5f);
        Vector2 _sizeDelta = new Vector2(100f, 100f);
        Vector3 _anchoredPosition3D;

        public Vector2 pivot
        {
            get { return _pivot; }
            set { _pivot = value; }
        }

        public Vector2 sizeDelta
        {
            get { return _sizeDelta; }
            set { _sizeDelta = value; }
        }

        public Vector2 anchoredPosition
        {
            get { return _anchoredPosition3D; }
            set { _anchoredPosition3D = new Vector3(value.x, value.y, _anchoredPosition3D.z); }
        }

        public Vector3 anchoredPosition3D
        {
            get { return _anchoredPosition3D; }
            set { _anchoredPosition3D = value; }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(_sizeDelta, _pivot); }
            set
            {
                Vector2 offset = value - offsetMin;
                _sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - _pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(_sizeDelta, Vector2.one - _pivot); }
            set
            {
                Vector2 offset = value - offsetMax;
                _sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, _pivot);
            }
        }

        /// <summary>The rectangle in this transform's local space: size from sizeDelta plus the anchored share of the parent's size, placed around the pivot.</summary>
        public Rect rect
        {
            get
            {
                Vector2 size = DrivenByCanvas(out Canvas canvas)
                    ? new Vector2(Screen.width, Screen.height) / canvas.scaleFactor
                    : _sizeDelta + Vector2.Scale(_anchorMax - _anchorMin, ParentSize());
                return new Rect(-_pivot.x * size.x, -_pivot.y * size.y, size.x, size.y);
            }
        }

        /// <summary>A root screen-space canvas sits at the screen's pivot point with scale scaleFactor, so its world units are pixels.</summary>
        public override Vector3 localScale
        {
            get { return DrivenByCanvas(out Canvas c) ? new Vector3(c.scaleFactor, c.scaleFactor, c.scaleFactor) : _localScale; }
            set { _localScale = value; }
        }

        public override Vector3 localPosition
        {
            get
            {
                if (DrivenByCanvas(out Canvas _))
                {
                    return new Vector3(Screen.width * _pivot.x, Screen.height * _pivot.y, 0f);
                }
                Vector2 r = AnchorReference();
                return new Vector3(r.x + _anchoredPosition3D.x, r.y + _anchoredPosition3D.y, _anchoredPosition3D.z);
            }
            set
            {
                Vector2 r = AnchorReference();
                _anchoredPosition3D = new Vector3(value.x - r.x, value.y - r.y, value.z);
            }
        }

        public void SetSizeWithCurrentAnchors(RectTransform.Axis axis, float size)
        {
            Vector2 parentSize = ParentSize();
            int i = (int)axis;
            Vector2 sd = _sizeDelta;
            sd[i] = size - parentSize[i] * (_anchorMax[i] - _anchorMin[i]);
            _sizeDelta = sd;
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            // The array is not checked: null or fewer than four slots throws here, where Unity
            // logs an error and returns.
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++)
            {
                fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
            }
        }

        Vector2 ParentSize()
        {
            return _parent is RectTransform p ? p.rect.size : Vector2.zero;
        }

        bool DrivenByCanvas(out Canvas canvas)
        {
            canvas = _parent is null && _gameObject is not null ? _gameObject.GetComponent<Canvas>() : null;
            return canvas is not null && canvas.renderMode != RenderMode.WorldSpace;
        }

        // Where anchoredPosition (0,0) sits in the parent's local space.
        Vector2 AnchorReference()
        {
            if (_parent is RectTransform p)
            {
                Rect pr = p.rect;
                Vector2 a = new Vector2(
                    _anchorMin.x + (_anchorMax.x - _anchorMin.x) * _pivot.x,
                    _anchorMin.y + (_anchorMax.y - _anchorMin.y) * _pivot.y);
                return pr.min + Vector2.Scale(pr.size, a);
            }
            return Vector2.zero;
        }

        internal override void CopyLocalTo(Transform other)
        {
            if (other is RectTransform rt)
            {
                rt._anchorMin = _anchorMin;
                rt._anchorMax = _anchorMax;
                rt._pivot = _pivot;
                rt._sizeDelta = _sizeDelta;
                rt._anchoredPosition3D = _anchoredPosition3D;
                rt._localRotation = _localRotation;
                rt._localScale = _localScale;
            }
            else
            {
                base.CopyLocalTo(other);
            }
        }

        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }
    }
}
