using JalveVio.Core.UI;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Manages the display of the Hierarchy UI panel.
    /// </summary>
    public class HierarchyPanelSpawner : BaseMenuSpawner
    {
    }
}
