using System;
using QuanoLix;

using System.Threading.Tasks;
using yWorks.Algorithms;

namespace ObdaLix
{
  class LayoutCalculationRunner
  {
    private const LogSubjects layoutMakerLogSubject = LogSubjects.Model;

    /// <summary>
    /// Runs layout calculation 
    /// </summary> 
    /// <param name="runner">The delegate that will be executed in a newly created Task</param>
    /// <param name="maxDuration">Maximum duration for the layout calculation</param>
    /// <param name="abortHandler">``Abort calculation'' delegate</param>       
    /// <returns>Returns true if successfuly finished.False is the calculation failed or had to be aborted</returns>
    internal bool RunLayoutCalculation(Action runner, TimeSpan maxDuration,
      AbortHandler abortHandler)
    {
      // The closure reads this flag. It is set before Cancel so the resulting
      // AlgorithmAbortedException is swallowed, while an abort raised earlier is rethrown.
      bool cancellationRequested = false;
      var task = Task.Factory.StartNew(
        () =>
        {
          try
          {
            runner();
          }
          catch (AlgorithmAbortedException)
          {
            // we catch this exception ONLY if a cancellation was requested before
            if (!cancellationRequested)
            {
              // Rethrowing faults the task, and Wait then reports it as an AggregateException.
              throw;
            }
          }
        });

      if (!task.Wait(maxDuration))
      {
        if (LogHelper.IsWarningLoggingEnabled(layoutMakerLogSubject))
        {
          LogHelper.WriteWarning(layoutMakerLogSubject,
            $"Layout calculation exceeded the configured maximum diration of {maxDuration}. Trying to cancel the calculation...");
        }
        cancellationRequested = true;
        // this will resume the computation by throwing an exception,
        // which will be caught inside the Task's body.
        abortHandler.Cancel();
        
        // wait some seconds to let cancellation take place - if it doesn't, we have a fatal error!
        if (!task.Wait(maxDuration) && LogHelper.IsErrorLoggingEnabled(layoutMakerLogSubject))
        {
          LogHelper.WriteError(layoutMakerLogSubject, "Layout calculation task did not cancel by the request!");
        }

        return false;
      }

      return true;
    }
  }
}
