// Stand-in for the project's unidentified RectTransform helper extensions (global namespace): size and position of a rect in a chosen space.
using UnityEngine;

/// <summary>The space a rect's size or position is measured in.</summary>
public enum CoordinateSystem
{
    /// <summary>Units of the parent's local space (the rect scaled by its localScale).</summary>
    parentLocal,
    /// <summary>World units (the rect scaled by its lossyScale).</summary>
    WorldSpace,
    /// <summary>Screen pixels; a screen-space canvas has world units equal to pixels.</summary>
    Screen
}

/// <summary>
/// Size and position of a RectTransform's rect, ignoring rotation. A position is the rect's
/// bottom-left corner: in parentLocal measured from the parent rect's bottom-left corner, in
/// WorldSpace/Screen in world coordinates.
/// </summary>
public static class RectTransformExtensions
{
    public static Vector2 GetSize(this RectTransform rt, CoordinateSystem space = CoordinateSystem.parentLocal)
    {
        return Vector2.Scale(rt.rect.size, Scale(rt, space));
    }

    public static Vector2 GetPosition(this RectTransform rt, CoordinateSystem space = CoordinateSystem.parentLocal)
    {
        Vector2 min = rt.rect.min;
        if (space != CoordinateSystem.parentLocal)
        {
            return rt.TransformPoint(min);
        }
        Vector2 local = (Vector2)rt.localPosition + Vector2.Scale(min, rt.localScale);
        RectTransform parent = rt.parent as RectTransform;
        return parent != null ? local - parent.rect.min : local;
    }

    public static void SetSize(this RectTransform rt, Vector2 size, CoordinateSystem space = CoordinateSystem.parentLocal)
    {
        SetWidth(rt, size.x, space);
        SetHeight(rt, size.y, space);
    }

    public static void SetWidth(this RectTransform rt, float width, CoordinateSystem space = CoordinateSystem.parentLocal)
    {
        SetAxisSize(rt, 0, width, space, false);
    }

    /// <summary>Resizes about the pivot; with keepPosition the bottom edge stays in place instead.</summary>
    public static void SetHeight(this RectTransform rt, float height, CoordinateSystem space = CoordinateSystem.parentLocal, bool keepPosition = false)
    {
        SetAxisSize(rt, 1, height, space, keepPosition);
    }

    public static void SetPositionX(this RectTransform rt, float x, CoordinateSystem space = CoordinateSystem.parentLocal)
    {
        float delta = x - GetPosition(rt, space).x;
        if (space == CoordinateSystem.parentLocal)
        {
            rt.localPosition += new Vector3(delta, 0f, 0f);
        }
        else
        {
            rt.position += new Vector3(delta, 0f, 0f);
        }
    }

    private static void SetAxisSize(RectTransform rt, int axis, float size, CoordinateSystem space, bool keepPosition)
    {
        float scale = Scale(rt, space)[axis];
        float oldSize = rt.rect.size[axis];
        float newSize = scale != 0f ? size / scale : 0f;
        rt.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, newSize);
        if (keepPosition)
        {
            // Resizing about the pivot moved the bottom/left edge; move it back.
            Vector2 anchored = rt.anchoredPosition;
            anchored[axis] += rt.pivot[axis] * (newSize - oldSize) * rt.localScale[axis];
            rt.anchoredPosition = anchored;
        }
    }

    private static Vector3 Scale(RectTransform rt, CoordinateSystem space)
    {
        return space == CoordinateSystem.parentLocal ? rt.localScale : rt.lossyScale;
    }
}
