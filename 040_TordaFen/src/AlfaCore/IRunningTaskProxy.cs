/*
 * Handle on a running task: its cancellation token source, cancel and stop calls that return a
 * bool, and a progress value as a double.
 */
using System.Threading;
using System.Xml.Serialization;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// Summary description for IRunningTaskProxy.
    /// </summary>
    public interface IRunningTaskProxy
    {
        CancellationTokenSource TokenSource { get; set; }

        bool CancelTask();
        bool Stop();
        double GetTaskProgress();
    }


}
