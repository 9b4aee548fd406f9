using System;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Asks the hint panel to show a header and body. onCancel runs when the hint is cancelled. When
  /// onConfirm is given, a confirm button labelled confirmButtonText is shown as well.
  /// </summary>
  public class UIEvent_ShowHint : BaseEvent
  {
    public string header { get; }
    public string body { get; }
    public Action onCancel { get; }
    public Action onConfirm { get; }
    public string confirmButtonText { get; }

    public UIEvent_ShowHint(string header, string body, Action onCancel, Action onConfirm = null, string confirmButtonText = null)
    {
      this.header = header;
      this.body = body;
      this.onCancel = onCancel;
      this.onConfirm = onConfirm;
      this.confirmButtonText = confirmButtonText;
    }
  }
}
