// Stand-in for RTG's MoveGizmo and its look-and-feel/settings holders (values are only stored).
using System.Collections.Generic;
using UnityEngine;

namespace RTG
{
    /// <summary>
    /// Nothing here reacts to drags or draws sliders, whereas in RTG this behaviour owns the
    /// sliders that produce the drag offsets.
    /// </summary>
    public class MoveGizmo : GizmoBehaviour
    {
        public MoveGizmoLookAndFeel3D LookAndFeel3D { get; } = new MoveGizmoLookAndFeel3D();
        public MoveGizmoSettings3D Settings3D { get; } = new MoveGizmoSettings3D();
        public bool Use2DModeEnableHotkey { get; set; } = true;
    }

    public class MoveGizmoLookAndFeel3D
    {
        public readonly Dictionary<PlaneId, bool> DblSliderVisible = new Dictionary<PlaneId, bool>();
        public readonly Dictionary<int, Color> AxisColors = new Dictionary<int, Color>();
        public GizmoLine3DType SliderLineType;
        public float CylinderSliderRadius;
        public GizmoShadeMode SliderShadeMode;
        public GizmoShadeMode SliderCapShadeMode;
        public Color HoveredColor;

        public void SetDblSliderVisible(PlaneId planeId, bool isVisible)
        {
            DblSliderVisible[planeId] = isVisible;
        }

        public void SetAxisColor(int axisIndex, Color color)
        {
            AxisColors[axisIndex] = color;
        }

        public void SetSliderLineType(GizmoLine3DType lineType)
        {
            SliderLineType = lineType;
        }

        public void SetCylinderSliderRadius(float radius)
        {
            CylinderSliderRadius = radius;
        }

        public void SetSliderShadeMode(GizmoShadeMode shadeMode)
        {
            SliderShadeMode = shadeMode;
        }

        public void SetSliderCapShadeMode(GizmoShadeMode shadeMode)
        {
            SliderCapShadeMode = shadeMode;
        }

        public void SetHoveredColor(Color color)
        {
            HoveredColor = color;
        }
    }

    public class MoveGizmoSettings3D
    {
        public float DragSensitivity = 1;

        public void SetDragSensitivity(float sensitivity)
        {
            DragSensitivity = sensitivity;
        }
    }
}
