// Stand-in for Runtime Transform Gizmos (RTG): the ids and enums the gizmo set-up code passes.

namespace RTG
{
    /// <summary>Handle ids reported to OnGizmoDragBegin/End and Gizmo.DragHandleId.</summary>
    public static class GizmoHandleId
    {
        public const int None = -1;
        public const int PXSlider = 1;
        public const int NXSlider = 2;
        public const int NYSlider = 4;
        public const int NZSlider = 6;
        public const int YRotationSlider = 8;
    }

    public enum AxisId
    {
        X = 0,
        Y,
        Z
    }

    public enum PlaneId
    {
        XY = 0,
        YZ,
        ZX
    }

    public enum GizmoSpace
    {
        Global = 0,
        Local
    }

    public enum GizmoShadeMode
    {
        Flat = 0,
        Lit
    }

    public enum GizmoLine3DType
    {
        Thin = 0,
        Box,
        Cylinder
    }

    public enum GizmoCircle3DBorderType
    {
        Thin = 0,
        Box,
        Torus,
        CylindricalTorus
    }

    /// <summary>What the current drag changes.</summary>
    public enum GizmoDragChannel
    {
        None = 0,
        Offset,
        Rotation,
        Scale
    }
}
