using UnityEngine;

/// <summary>
/// A view registered with a SelectionSet, which tells it when its selectable becomes selected or
/// unselected.
/// </summary>
public interface ISelectableView
{
    GameObject GetGameObject();

    ISelectable GetSelectable();

    void SetViewSelected();

    void SetViewUnselected();
}
