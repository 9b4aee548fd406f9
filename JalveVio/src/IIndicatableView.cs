/// <summary>
/// A view that can be indicated as a drop or pick target while a SelectionSet indication runs.
/// </summary>
public interface IIndicatableView
{
    void SetValidIndicatable();
    void SetInvalidIndicatable();
    void ClearIndicatable(bool isIndicated);
}
