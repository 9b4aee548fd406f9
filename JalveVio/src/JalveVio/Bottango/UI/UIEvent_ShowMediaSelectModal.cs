using System;
using System.Collections.Generic;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Asks the media select modal to open with the media of a provider, leaving out excludedPaths.
  /// onSelect receives the media picked; onCancel runs when the modal is dismissed instead.
  /// </summary>
  public class UIEvent_ShowMediaSelectModal : BaseEvent
  {
    public IMediaProvider mediaProvider { get; }
    public List<MediaPath> excludedPaths { get; }
    public Action<MediaPath> onSelect { get; }
    public Action onCancel { get; }
    public string title { get; }
    public string body { get; }

    public UIEvent_ShowMediaSelectModal(IMediaProvider mediaProvider, List<MediaPath> excludedPaths, Action<MediaPath> onSelect, Action onCancel, string title, string body)
    {
      this.mediaProvider = mediaProvider;
      this.excludedPaths = excludedPaths;
      this.onSelect = onSelect;
      this.onCancel = onCancel;
      this.title = title;
      this.body = body;
    }
  }
}
