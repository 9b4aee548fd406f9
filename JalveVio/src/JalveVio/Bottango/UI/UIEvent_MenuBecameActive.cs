/*
 * Event carrying a System.Type value, set at construction and read-only afterwards.
 */
using JalveVio.Core.Events;
using JalveVio.Core.UI;

namespace JalveVio.Bottango.UI
{
  public class UIEvent_MenuBecameActive : BaseEvent
  {
    public System.Type menuToSetActive { get; }
    public UIEvent_MenuBecameActive(System.Type menuToSetActive)
    {
      this.menuToSetActive = menuToSetActive;
    }
  }
}
