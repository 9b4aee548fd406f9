using UnityEngine;

/// <summary>
/// Holds the separate selections of the studio: parts, keyframes, pose-blend weight points,
/// animation tracks and animation markers.
/// </summary>
public class StudioSelectionManager : MonoBehaviour
{
    private static StudioSelectionManager _instance;

    /// <summary>
    /// Found in the scene on first access; null if the scene has none.
    /// </summary>
    public static StudioSelectionManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<StudioSelectionManager>();
            }
            return _instance;
        }
    }

    public SelectionSet PartSelectionSet { get; } = new SelectionSet();
    public SelectionSet KeyframeSelectionSet { get; } = new SelectionSet();
    public SelectionSet BlendTargetSelectionSet { get; } = new SelectionSet();
    public SelectionSet AnimationTrackSelectionSet { get; } = new SelectionSet();

    /// <summary>
    /// The animation markers.
    /// </summary>
    public SelectionSet AnimationMarkerSelectionSet { get; } = new SelectionSet();

    /// <summary>
    /// Cancels any running indication and empties every selection.
    /// </summary>
    public void Clear()
    {
        foreach (SelectionSet set in new[] { PartSelectionSet, KeyframeSelectionSet, BlendTargetSelectionSet, AnimationTrackSelectionSet, AnimationMarkerSelectionSet })
        {
            set.CancelIndication();
            set.ClearSelection();
        }
    }
}
