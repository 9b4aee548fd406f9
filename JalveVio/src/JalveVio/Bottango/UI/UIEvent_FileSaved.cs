/*
 * Event carrying a file name and a wasSaveAs flag, both read-only after construction.
 */
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  public class UIEvent_FileSaved : BaseEvent
  {
    public string fileName { get; }
    public bool wasSaveAs { get; }
    public UIEvent_FileSaved(string fileName, bool wasSaveAs)
    {
      this.fileName = fileName;
      this.wasSaveAs = wasSaveAs;
    }
  }
}
