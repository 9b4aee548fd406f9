/*
 * Provides the actions of a panel that synchronizes one motor; Configure must set the motor first.
 * Cancel and MarkComplete both send the end-synchronization event, and MarkComplete first marks
 * the motor synchronized and announces it. Step passes a manual step amount to the motor.
 */
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;

public class MotorSynchronizationPanel : BaseMenu
{
    private Motor motor;

    public void Configure(Motor motor)
    {
        this.motor = motor;
    }

    public void Cancel()
    {
        EventsManager.Instance.SendEvent(new UIEvent_EndMotorSynchronization(motor));
    }

    public void MarkComplete()
    {
        motor.SetSynchronized(true);
        EventsManager.Instance.SendEvent(new UIEVent_MotorSynchronizationChanged(motor, true));

        EventsManager.Instance.SendEvent(new UIEvent_EndMotorSynchronization(motor));
    }

    public void Step(int stepAmount)
    {
        motor.ManualSync(stepAmount);
    }
}
