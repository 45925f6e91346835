/*
 * Event argument classes for sync progress reports: a text message, a finished signal carrying an
 * ErrorState, a per-path action with an integer progress, a pack-building stage with progress, and
 * transfer progress.
 */
using QuanoLix;

namespace ZendeLin.MMRepository
{
    public class ProgressEventArgs : EventArgs
    {
        public string Progress { get; set; } = "";

        public ProgressEventArgs(string progress)
        {
            Progress = progress;
        }
    }

    public class ProgressFinishedEventArgs : EventArgs
    {
        /// <summary>
        /// Starts as a new ErrorState. The string constructor adds an info message to it, and the
        /// ErrorState constructor replaces it.
        /// </summary>
        public ErrorState State { get; set; } = new();
        public ProgressFinishedEventArgs() { }
        public ProgressFinishedEventArgs(string message)
        {
            State.SetInfo(message);
        }
        public ProgressFinishedEventArgs(ErrorState errorSate)
        {
            // Stores the caller's ErrorState as passed, so passing null leaves State null.
            State = errorSate;
        }
    }

    public class ProgressChangedEventArgs : EventArgs
    {
        public string Path { get; set; } = "";
        public string Action { get; set; } = "";

        /// <summary>
        /// Action, path and progress are stored unchanged, and nothing bounds the progress value.
        /// </summary>
        public ProgressChangedEventArgs(string action, string path, int progress)
        {
            Action = action;
            Path = path;
            Progress = progress;
        }

        public int Progress { get; set; }
    }
    public class PackBuilderProgressEventArgs : EventArgs
    {
        public string Stage { get; set; } = "";

        public PackBuilderProgressEventArgs(string stage, int progress)
        {
            Stage = stage;
            Progress = progress;
        }

        public int Progress { get; set; }
    }
    public class TransferProgressEventArgs : EventArgs
    {
        public TransferProgressEventArgs(int progress)
        {
            Progress = progress;
        }
        public int Progress { get; set; }
    }
}
