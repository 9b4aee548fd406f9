// Stand-in for RTG's RotationGizmo and its look-and-feel/settings holders (values are only stored).
using UnityEngine;

namespace RTG
{
    public class RotationGizmo : GizmoBehaviour
    {
        public RotationGizmoLookAndFeel3D LookAndFeel3D { get; } = new RotationGizmoLookAndFeel3D();
        public RotationGizmoSettings3D Settings3D { get; } = new RotationGizmoSettings3D();
        public bool MidCapHoverable { get; private set; } = true;

        public void SetMidCapHoverable(bool isHoverable)
        {
            MidCapHoverable = isHoverable;
        }
    }

    public class RotationGizmoLookAndFeel3D
    {
        public float Scale = 1;
        public GizmoCircle3DBorderType AxisBorderType;
        public float AxisCylTorusWidth;
        public float AxisCylTorusHeight;
        public GizmoShadeMode ShadeMode;
        public Color MidCapColor;
        public bool UseZoomFactor = true;
        public bool CamLookSliderVisible = true;
        public bool MidCapBorderVisible = true;

        public void SetScale(float scale)
        {
            Scale = scale;
        }

        public void SetAxisBorderType(GizmoCircle3DBorderType borderType)
        {
            AxisBorderType = borderType;
        }

        public void SetAxisCylTorusWidth(float width)
        {
            AxisCylTorusWidth = width;
        }

        public void SetAxisCylTorusHeight(float height)
        {
            AxisCylTorusHeight = height;
        }

        public void SetShadeMode(GizmoShadeMode shadeMode)
        {
            ShadeMode = shadeMode;
        }

        public void SetMidCapColor(Color color)
        {
            MidCapColor = color;
        }

        public void SetUseZoomFactor(bool useZoomFactor)
        {
            UseZoomFactor = useZoomFactor;
        }

        public void SetCamLookSliderVisible(bool isVisible)
        {
            CamLookSliderVisible = isVisible;
        }

        public void SetMidCapBorderVisible(bool isVisible)
        {
            MidCapBorderVisible = isVisible;
        }
    }

    public class RotationGizmoSettings3D
    {
        public float AxisTorusHoverEps;

        public void SetAxisTorusHoverEps(float eps)
        {
            AxisTorusHoverEps = eps;
        }
    }
}
