using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Asks the joint home mismatch modal to close. This event carries no data.
  /// </summary>
  public class HideMotorConflictResolutionModal : BaseEvent
  {
    public HideMotorConflictResolutionModal()
    {

    }
  }
}
