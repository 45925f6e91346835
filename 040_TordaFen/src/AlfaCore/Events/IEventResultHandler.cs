namespace AlfaCore.Events
{
    /// <summary>
    /// Summary description for IResultHandler.
    /// </summary>
    public interface IEventResultHandler
    {
        EventResultInfo GetResultInfo(Event ev);

        /// <summary>
        /// Takes both the event and an EventResultInfo, such as the one GetResultInfo returns for
        /// it.
        /// </summary>
        string GetLogFile(Event ev, EventResultInfo info);
    }

}
