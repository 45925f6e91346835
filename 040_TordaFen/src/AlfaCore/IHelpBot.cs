namespace AlfaCore
{
    /// <summary>
    /// Help bot module. HelpBotClient drops a bot whose IsActive returns false.
    /// </summary>
    public interface IHelpBot
    {
        /// <summary>
        /// True when the module can be used.
        /// </summary>
        bool IsActive();
    }
}
