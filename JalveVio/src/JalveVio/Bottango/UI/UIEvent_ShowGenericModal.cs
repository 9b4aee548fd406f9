using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Asks the generic modal to open with the given data.
  /// </summary>
  public class UIEvent_ShowGenericModal : BaseEvent
  {
    public GenericModalData modalData { get; }

    public UIEvent_ShowGenericModal(GenericModalData modalData)
    {
      this.modalData = modalData;
    }
  }
}
