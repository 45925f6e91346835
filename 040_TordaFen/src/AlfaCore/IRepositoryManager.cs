namespace AlfaCore
{
    /// <summary>
    /// Controls the repository connection and exposes the current branch name.
    /// </summary>
    public interface IRepositoryManager
    {
        bool IsConnected { get; }
        string CurrentBranch { get; }
        void GoOnline();
        void GoOffline();
        void ResetLocalRepository();
    }
}
