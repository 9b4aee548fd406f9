/*
 * Common base type for events sent through EventsManager.
 */
namespace JalveVio.Core.Events
{
    public class BaseEvent
    {

    }
}
