using System.Collections.Generic;
using JalveVio.Ixdevia.UI;

/// <summary>
/// Tells the 3D camera whether it may start a drag or take the scroll wheel: not while the
/// pointer is over a UI element registered as a drag or scroll blocker.
/// </summary>
public class UIInteractionPermissionBroker
{
    private static UIInteractionPermissionBroker _instance;

    public static UIInteractionPermissionBroker instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new UIInteractionPermissionBroker();
            }
            return _instance;
        }
    }

    private List<MouseInUIDetector> dragBlockers = new List<MouseInUIDetector>();
    private List<MouseInUIDetector> scrollBlockers = new List<MouseInUIDetector>();

    public void RegisterDragBlocker(MouseInUIDetector detector)
    {
        dragBlockers.Add(detector);
    }

    public void RegisterScrollBlocker(MouseInUIDetector detector)
    {
        scrollBlockers.Add(detector);
    }

    public void Deregister(MouseInUIDetector detector)
    {
        dragBlockers.Remove(detector);
        scrollBlockers.Remove(detector);
    }

    public bool OKToScroll()
    {
        return !scrollBlockers.Exists(detector => detector.MouseInUI());
    }

    public bool OKToStartDrag()
    {
        return !dragBlockers.Exists(detector => detector.MouseInUI());
    }
}
