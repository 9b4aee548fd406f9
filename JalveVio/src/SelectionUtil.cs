using System.Collections.Generic;
using JalveVio.Bottango.Articulation;

/// <summary>
/// Conversions between part lists and selectable lists.
/// </summary>
public static class SelectionUtil
{
    /// <summary>
    /// The parts in the part selection, in selection order; other selectables are left out.
    /// </summary>
    public static List<Part> CurrentSelectionToParts()
    {
        return StudioSelectionManager.Instance.PartSelectionSet.currentSelection.SelectablesToParts();
    }

    public static List<ISelectable> PartsToSelectables(List<Part> parts)
    {
        List<ISelectable> selectables = new List<ISelectable>();
        foreach (Part part in parts)
        {
            selectables.Add(part);
        }
        return selectables;
    }

    public static List<Part> SelectablesToParts(this List<ISelectable> selectables)
    {
        List<Part> parts = new List<Part>();
        foreach (ISelectable selectable in selectables)
        {
            if (selectable is Part part)
            {
                parts.Add(part);
            }
        }
        return parts;
    }
}
