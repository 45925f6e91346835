/*
 * Holds string constants, each equal to its own field name, that identify actions such as
 * creating, cancelling and resuming schedules, showing logs and shifting execution times.
 */
namespace Briritor.Extensions.Core.JobSchedule;

public class MenuItems
{
    /// <summary>
    /// Because these are const, each value is copied into the calling code at compile time, so
    /// callers must be rebuilt after a value changes.
    /// </summary>
    public const string CreateSchedule = "CreateSchedule";
    public const string CancelAllSchedule = "CancelAllSchedule";
    public const string CreateNextRun = "CreateNextRun";
    public const string ResumeAllJobs = "ResumeAllJobs";
    public const string CancelSchedule = "CancelSchedule";
    public const string UnCancelSchedule = "UnCancelSchedule";
    public const string ShowLog = "ShowLog";
    public const string ExecuteNow = "ExecuteNow";
    public const string miShowLog = "miShowLog";
    public const string miDownloadLog = "miDownloadLog";
    public const string ShiftExecutionTime = "ShiftExecutionTime";
    public const string AsyncShiftExecutionTime = "AsyncShiftExecutionTime";
}
