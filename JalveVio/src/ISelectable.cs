/// <summary>
/// Marks anything a SelectionSet can hold: parts, keyframes, tracks, markers and blend weight points.
/// </summary>
public interface ISelectable
{
}
