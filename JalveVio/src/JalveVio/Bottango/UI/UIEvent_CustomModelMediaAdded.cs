using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Carries the custom model media just added.
  /// </summary>
  public class UIEvent_CustomModelMediaAdded : BaseEvent
  {
    public CustomModelMedia customModelMedia { get; }

    public UIEvent_CustomModelMediaAdded(CustomModelMedia customModelMedia)
    {
      this.customModelMedia = customModelMedia;
    }
  }
}
