/*
 * Kinds of job queue: the event bus or the application server.
 */
namespace AlfaCore
{
    public enum JobsQueueTypes
    {
        EventBus,
        AppServer,
    }
}
