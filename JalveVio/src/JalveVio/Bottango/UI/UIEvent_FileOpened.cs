/*
 * Event carrying one file name string in a public, writable field.
 */
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  public class UIEvent_FileOpened : BaseEvent
  {
    public string fileName;

    public UIEvent_FileOpened(string fileName)
    {
      this.fileName = fileName;
    }
  }
}
