/*
 * Sends progress, begin/end and error messages from a metamodel update to an optional
 * BackgroundWorker and to an optional log writer; either target may be null, and then it is
 * skipped. In extended mode, worker messages get a UTC timestamp and a BEGIN, END or ERROR tag.
 * ReportBegin stores its message so that the next ReportEnd can repeat it. ReportError and
 * WriteLogError set an error flag, and ErrorOccurred combines that flag with the collected update
 * errors.
 */
using System;
using System.ComponentModel;
using AlfaCore;
using QuanoLix;
using System.Xml;


namespace ZendeLin
{
  public class AlfaMMUpdateTracer
  {
    private AlfaModelSource ms = null;
    private BackgroundWorker worker = null;
    private IAlfaLogWriter logWriter = null;
    /// <summary>
    /// When true, worker messages are prefixed with a timestamp and, for begin/end/error, a tag.
    /// </summary>
    private bool workerExtMode = false;

    /// <summary>
    /// Set by ReportError and WriteLogError and never cleared here.
    /// </summary>
    private bool bError = false;
    /// <summary>
    /// Holds the message from the last ReportBegin; ReportEnd reuses it.
    /// </summary>
    private string msg = "";
    private AlfaMMUpdateErrorInfo errors = null;


    /// <summary>
    /// .ctor
    /// </summary>
    /// <param name="aMS"></param>
    public AlfaMMUpdateTracer(AlfaModelSource aMS)
    {
      ms = aMS;
      this.errors = new AlfaMMUpdateErrorInfo(aMS);
    }

    /// <summary>
    /// .ctor
    /// </summary>
    /// <param name="aMS"></param>
    /// <param name="aWorker"></param>
    public AlfaMMUpdateTracer(AlfaModelSource aMS, BackgroundWorker aWorker)
    {
      ms = aMS;
      worker = aWorker;
      this.errors = new AlfaMMUpdateErrorInfo(aMS);
    }


    /// <summary>
    ///  ErrorOccurred property
    /// </summary>
    public bool ErrorOccurred
    {
      // True after any reported error, or when the error info is not empty.
      get { return bError || (errors.IsEmpty == false); }
    }
    /// <summary>
    /// Worker property
    /// </summary>
    public BackgroundWorker Worker
    {
      get { return worker; }
      set { worker = value; }
    }
    public IAlfaLogWriter LogWriter
    {
      get { return this.logWriter; }
      set { this.logWriter = value; }
    }
    public AlfaMMUpdateErrorInfo UpdateErrors
    {
      get { return errors; }
      set { errors = value; }
    }
    public bool WorkerExtenedMode
    {
      get { return workerExtMode; }
      set { workerExtMode = value; }
    }


    private string GetTimestamp()
    { 
      // Converts local now to UTC and formats it as an XML dateTime string.
      return XmlConvert.ToString(System.DateTime.Now,
                                 XmlDateTimeSerializationMode.Utc);
    }

    /// <summary>
    /// The overloads default the timestamp flag to workerExtMode and the log message to aMessage.
    /// </summary>
    public void ReportProgress(int iPrecentProgress,
                               string aMessage)
    {
      ReportProgress(iPrecentProgress,
                     aMessage,
                     this.workerExtMode);
    }

    public void ReportProgress(int iPrecentProgress,
                               string aMessage,
                               bool bWithTimeStamp)
    {
      ReportProgress(iPrecentProgress,
                     aMessage,
                     bWithTimeStamp,
                     aMessage);
    }

    public void ReportProgress(int iPrecentProgress,
                               string aMessage,
                               string aLogMessage)
    {
      ReportProgress(iPrecentProgress,
                     aMessage,
                     this.workerExtMode,
                     aLogMessage);
    }

    public void ReportProgress(int iPrecentProgress,
                               string aMessage,
                               bool bWithTimeStamp,
                               string aLogMessage)
    {
      string sMessage = aMessage;

      // tracer to worker
      if (worker != null)
      {
        // workerExtMode decides the timestamp prefix sent to the worker.
        if (workerExtMode)
        {
          worker.ReportProgress(iPrecentProgress, 
                                this.GetTimestamp() + "\t" + sMessage);
        }
        else
        {
          worker.ReportProgress(iPrecentProgress, sMessage);
        }
      }

      // An empty log message skips logging, while the worker still gets the progress message.
      if (aLogMessage != "" && this.logWriter != null)
      {
        this.logWriter.WriteInfo(aLogMessage);
      }
    }


    public void ReportBegin(string aMessage)
    {
      // int.MinValue is passed as the progress value when no percentage is given.
      ReportBegin(int.MinValue, aMessage);
    }
    public void ReportBegin(int iPrecentProgress, 
                            string aMessage)
    {
      this.msg = aMessage;

      // tracer to worker
      if (worker != null)
      {
        if (workerExtMode)
        {
          worker.ReportProgress(iPrecentProgress, 
                                this.GetTimestamp() +
                                ":\t" + "BEGIN:\t" + this.msg);
        }
        else
        {
          worker.ReportProgress(iPrecentProgress, this.msg);
        }
      }

      // log writing
      if (this.logWriter != null)
      {
        this.logWriter.Write(AlfaLogEntryType.INFO, this.msg);
      }
    }
    public void ReportEnd(int iPrecentProgress)
    {
      // tracer to worker
      if (worker != null)
      {
        // Outside extended mode, nothing is sent to the worker at end; only the log gets the END
        // entry.
        if (workerExtMode)
        {
          worker.ReportProgress(iPrecentProgress,
                                this.GetTimestamp() +
                                ":\t" + "END:\t" + this.msg);
        }
      }

      // log writing
      if (this.logWriter != null)
      {
        this.logWriter.Write(AlfaLogEntryType.END, this.msg);
      }
    }

    public void ReportError(Exception ex)
    {
      // Unwraps only one level of inner exception before reporting its message and stack trace.
      if (ex.InnerException != null)
      {
        ex = ex.InnerException;
      }

      string sMessage = ex.Message + "\r\n" + ex.StackTrace; ;
      this.ReportError(sMessage);
    }
    /// <summary>
    /// Sends the error with progress int.MinValue, logs it, and then marks the tracer as having an
    /// error.
    /// </summary>
    public void ReportError(string aMessage)
    {
      // tracer to worker
      if (worker != null)
      {
        if (this.workerExtMode)
        {
          worker.ReportProgress(int.MinValue,
                                this.GetTimestamp() + ":\t" +
                                "ERROR" + "\t" + aMessage);
        }
        else
        {
          worker.ReportProgress(int.MinValue, aMessage);
        }
      }

      // log writing
      if (this.logWriter != null)
      {
        this.logWriter.WriteError(aMessage);
      }

      this.bError = true;
    }


    // Log writing subprograms

    public void WriteLogInfo(string aMessage)
    {
      // log writing
      if (this.logWriter != null)
      {
        this.logWriter.WriteInfo(aMessage);
      }
    }

    public void WriteLogWarning(string aMessage)
    {
      // log writing
      if (this.logWriter != null)
      {
        this.logWriter.WriteWarning(aMessage);
      }
    }

    /// <summary>
    /// Unlike the other log helpers, this one also sets the error flag, even when no log writer is
    /// set.
    /// </summary>
    public void WriteLogError(string aMessage)
    {
      // log writing
      if (this.logWriter != null)
      {
        this.logWriter.WriteError(aMessage);
      }

      this.bError = true;
    }
  }
}
