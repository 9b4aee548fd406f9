/// <summary>
/// The data behind one row of a TonicTreeView. Lookups match rows with IsEquivilent.
/// </summary>
public interface ITreeViewItemData
{
    bool CanBeParent();
    bool IsEquivilent(ITreeViewItemData searchedForData);
    ISelectable GetSelectable();
    bool CanReorder();
}
