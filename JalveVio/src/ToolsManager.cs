using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

/// <summary>
/// Holds the active transform tool, its pivot and axis space, and the child lock (children keep
/// their world pose while a parent is transformed). Each setter sends its change event.
/// </summary>
public class ToolsManager : MonoBehaviour
{
    public enum Tool
    {
        View,
        Move,
        Rotate,
        Scale,
        OffsetMove,
        OffsetRotation
    }

    public enum Pivot
    {
        Local,
        Group
    }

    public enum Space
    {
        Local,
        Global
    }

    private static ToolsManager _instance;

    /// <summary>
    /// Found in the scene on first access; null if the scene has none.
    /// </summary>
    public static ToolsManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<ToolsManager>();
            }
            return _instance;
        }
    }

    public Tool activeTool { get; private set; } = Tool.Move;
    public Pivot activePivot { get; private set; } = Pivot.Local;
    public Space activeSpace { get; private set; } = Space.Global;
    public bool childLockActive { get; private set; }

    public void SetActiveTool(Tool tool)
    {
        activeTool = tool;
        EventsManager.Instance.SendEvent(new UIEvent_ToolChanged(tool));
    }

    public void SetActivePivot(Pivot pivot)
    {
        activePivot = pivot;
        EventsManager.Instance.SendEvent(new UIEvent_PivotChanged(pivot));
    }

    public void SetActiveSpace(Space space)
    {
        activeSpace = space;
        EventsManager.Instance.SendEvent(new UIEvent_SpaceChanged(space));
    }

    public void SetChildLock(bool active)
    {
        childLockActive = active;
        EventsManager.Instance.SendEvent(new UIEvent_ChildLockChanged(active));
    }
}
