/// <summary>
/// The named transition states of a serial port cell, used through nameof as TransitionTo states.
/// </summary>
public enum TransitionID_SerialPortCell
{
    SetAsIndicated,
    ReturnFromIndication,
    BeginIndication
}
