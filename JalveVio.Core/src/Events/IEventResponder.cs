namespace JalveVio.Core.Events
{
    /// <summary>
    /// Receives every event sent through EventsManager while registered there.
    /// </summary>
    public interface IEventResponder
    {
        void HandleEvent(BaseEvent baseEvent);
    }
}
