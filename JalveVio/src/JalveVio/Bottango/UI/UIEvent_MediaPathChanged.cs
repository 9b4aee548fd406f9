using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Carries a media path that changed, its new path and the provider that owns the media.
  /// </summary>
  public class UIEvent_MediaPathChanged : BaseEvent
  {
    public MediaPath originalPath { get; }
    public MediaPath newPath { get; }
    public IMediaProvider mediaProvider { get; }

    public UIEvent_MediaPathChanged(MediaPath originalPath, MediaPath newPath, IMediaProvider mediaProvider)
    {
      this.originalPath = originalPath;
      this.newPath = newPath;
      this.mediaProvider = mediaProvider;
    }
  }
}
