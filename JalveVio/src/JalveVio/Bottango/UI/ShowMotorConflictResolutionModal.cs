using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Asks the joint home mismatch modal to open. This event carries no data.
  /// </summary>
  public class ShowMotorConflictResolutionModal : BaseEvent
  {
    public ShowMotorConflictResolutionModal()
    {

    }
  }
}
