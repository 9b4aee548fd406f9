using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A view that a UIBoxSelection rubber band can select besides the keyframe views.
/// </summary>
public interface IBoxSelectable
{
    void SetSelected(bool selected);
    RectTransform GetRectTransform();
    List<ISelectable> GetSelectables();
}
