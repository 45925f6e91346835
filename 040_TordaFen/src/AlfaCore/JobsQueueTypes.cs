namespace AlfaCore
{
    /// <summary>
    /// EventBus is 0, so it is what an uninitialized JobsQueueTypes holds.
    /// </summary>
    public enum JobsQueueTypes
    {
        EventBus,
        AppServer,
        /// Names that the callers use for EventBus (queued jobs) and AppServer (run inline by the server).
        Queued = EventBus, Inline = AppServer,
    }
}
