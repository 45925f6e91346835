/*
 * Times method calls and writes their elapsed time, plus error messages, as information events to
 * a text file through a private trace source. A caller gets a running stopwatch from StartTrace
 * and hands it back to StopTrace, which stops it and writes one line. The file listener is the
 * source's only listener and is released by Dispose.
 */
using System;
using System.Diagnostics;

namespace Briritor.Extensions.AWSDataGetter
{
    public class CodeTracer : IDisposable
    {
        readonly TraceSource ts = new TraceSource("myTraceSource");
        readonly TextWriterTraceListener tr;
        private static readonly object synclock = new();
        private static readonly object synclock2 = new();

        public CodeTracer(string traceMode, string filePath)
        {
            tr = new TextWriterTraceListener(filePath);
            // Only the exact, case-sensitive string "On" enables Information, Warning and Error
            // events; any other value turns every event off, and a null traceMode throws here.
            ts.Switch = new SourceSwitch("mySwitch", "my switch")
            {
                Level = traceMode.Equals("On") ? SourceLevels.Warning | SourceLevels.Error | SourceLevels.Information : SourceLevels.Off
            };
            // add the datetime stamp
            tr.TraceOutputOptions = TraceOptions.DateTime | TraceOptions.Timestamp;
            // remove the default listener
            ts.Listeners.Clear();
            // add in the new Listner
            ts.Listeners.Add(tr);
            // This is a process-wide setting, so each event is flushed to the file as soon as it
            // is written.
            Trace.AutoFlush = true;
        }

        public Stopwatch StartTrace(string methodName)
        {
            lock (synclock)
            {
                // Start a stopwatch to track the ellapsed time in the method    
                Stopwatch watch = Stopwatch.StartNew();
                return watch;
            }           
        }

        public void StopTrace(string methodName, Stopwatch watch) 
        {
            lock (synclock2)
            {
                // Check how much was needed to execute the current method
                watch.Stop();
                // Elapsed is a TimeSpan, so it prints as hours:minutes:seconds with a fraction,
                // for example 00:00:01.2500000.
                ts.TraceInformation("{0} method end. Elapsed Time : {1}", methodName, watch.Elapsed);
            }
                
        }

        public void TraceErrorInfo(string action, string errorMsg)
        {
            // Errors go out at Information level, so they are written only when traceMode was
            // "On".
            ts.TraceInformation("The following error occured during execution of service action {0} : {1}", action, errorMsg);
        }

        #region IDisposable Support // Dispose method
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// disposedValue makes repeated calls do nothing; with disposing false nothing is released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (ts != null) { ts.Close(); }
                    if (tr != null) { tr.Dispose(); }
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
