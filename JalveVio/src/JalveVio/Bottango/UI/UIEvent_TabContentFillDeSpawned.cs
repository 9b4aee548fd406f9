/*
 * Event carrying the BaseMenuSpawner passed at construction, exposed as a read-only property.
 */
using JalveVio.Core.Events;
using JalveVio.Core.UI;

namespace JalveVio.Bottango.UI
{
  public class UIEvent_TabContentFillDeSpawned : BaseEvent
  {
    public BaseMenuSpawner despawnedMenu { get; }

    public UIEvent_TabContentFillDeSpawned(BaseMenuSpawner despawnedMenu)
    {
      this.despawnedMenu = despawnedMenu;
    }
  }
}
