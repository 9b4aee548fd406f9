/// <summary>
/// Makes the row view for a TonicTreeView item; the tree parents and configures it.
/// </summary>
public interface ITreeViewViewProvider
{
    TonicTreeViewItemView CreateViewForItem(ITreeViewItemData item);
}
