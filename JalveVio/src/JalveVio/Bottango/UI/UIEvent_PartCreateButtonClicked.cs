/*
 * Event with no payload; responders match it by type alone.
 */
using JalveVio.Core.Events;
using UnityEngine;

namespace JalveVio.Bottango.UI
{
  public class UIEvent_PartCreateButtonClicked : BaseEvent
  {
    public UIEvent_PartCreateButtonClicked()
    {
    }
  }
}
