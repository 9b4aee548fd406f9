/// <summary>
/// Holds one log line and classifies it once, at construction, by prefix, testing in this order:
/// "&lt;&lt;" is incoming, two spaces then "&gt;&gt;" is outgoing, "ERR" or "ASSERTION FAILED:" is
/// an error, "WARN" is a warning, and anything else is a plain log.
/// </summary>
public class LogMessage
{

    public string message;

    public enum MessageType
    {
        Incoming, Outgoing, Log, Error, Warning
    };
    public MessageType messageType;

    public LogMessage(string message)
    {
        this.message = message;
        if(message.StartsWith("<<"))
        {
            messageType = MessageType.Incoming;
        }
        else if (message.StartsWith("  >>"))
        {
            messageType = MessageType.Outgoing;
        }
        else if (message.StartsWith("ERR") || message.StartsWith("ASSERTION FAILED:"))
        {
            messageType = MessageType.Error;
        }
        else if (message.StartsWith("WARN"))
        {
            messageType = MessageType.Warning;
        }
        else
        {
            messageType = MessageType.Log;
        }
    }


}
