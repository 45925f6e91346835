/*
 * Records the outcome of an operation as an AppError level with a message, stack trace, optional
 * exception, guid and a list of nested detail states. A state is built either from an exception,
 * which is unwrapped and usually logged, or from a message with a level. The Exception property
 * can make an exception from the message or the details when none was stored. PutIntoBuffer and
 * GetFromBuffer move the level, message and stack through an AlfaBuffer.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using buf = QuanoLix.AlfaBuffer;

namespace QuanoLix
{
	public partial class ErrorState
	{		
		private AppError _error;
		private string _errorMsg = "";
		private string _errorStack = "";
        private System.Exception _exception;
		private string _guid = "";
		public object UserData;
        public object Subject;

        public ErrorState()
		{}
        public ErrorState(ErrorState anErrroState)
            : this()
        {
            // Only the error fields are copied; UserData, Subject and the details list are not
            // carried over, and the copy starts with its own empty details.
            _error = anErrroState._error;
            _errorMsg = anErrroState._errorMsg;
            _errorStack = anErrroState._errorStack;
            _exception = anErrroState._exception;
            _guid = anErrroState._guid;
        }
        public ErrorState(Exception ex, AppError anError)
		{
			Set(ex, anError);
		}
		public ErrorState(string msg, AppError anError)
		{
			// Levels other than Ok, Warning and Error leave the state as constructed, with no
			// message set.
			switch (anError)
			{
				case AppError.Ok:
					SetInfo(msg);
					break;
				case AppError.Warning:
					SetWarning(msg);
					break;
				case AppError.Error:
					SetError(msg);
					break;
				default:
					break;
			}
		}
        /// <summary>
        /// Unwraps a single level only: a wrapped exception yields its inner one, while deeper
        /// nesting stays; an SqlException is returned as it is, even when it has an inner
        /// exception, so its own message is kept.
        /// </summary>
        public static Exception GetInnerException(Exception ex)
        {
            Exception result = ex;
            if (ex.InnerException == null || ex is Microsoft.Data.SqlClient.SqlException) return result;

            return ex.InnerException;
        }
        public ErrorState(Exception ex) : this()
        {
            _exception = GetInnerException(ex);
            _error = AppError.Error;
            _errorMsg = _exception.Message;
            _errorStack = _exception.StackTrace;
        }
        /// <summary>
        /// Clear keeps the guid, the details, UserData and Subject.
        /// </summary>
        public void Clear()
        {
            _exception = null;
            _errorStack = "";
            _error = AppError.None;
            _errorMsg = "";
        }
        public static ErrorState Empty { get { return new ErrorState(); } }
        public bool IsEmpty { get { return _error == AppError.None; } }

        private List<ErrorState> details = new List<ErrorState>();
        public List<ErrorState> Details { get { return details; } }

        public void Set(Exception ex, AppError anError)
        {
            _exception = GetInnerException(ex);
            _error = anError;
            _errorMsg = _exception.Message;
            _errorStack = _exception.StackTrace;

            // The type test uses the original exception, not the unwrapped one; solution
            // exceptions pass their Subject on and are not logged, while every other exception is
            // written to the system log under the level name.
            if (ex is AlfaSolutionException asEx)
                Subject = asEx.Subject;
            else LogHelper.WriteError(LogSubjects.System, anError.ToString(), _exception);
        }

        public Exception Exception
		{
			get 
            { 
                Exception ex = _exception;
                if (ex == null) 
                {
                    // With no stored exception, a new one is made from the message, or if that is
                    // empty from the details' messages joined by line breaks, so details "A" and
                    // "B" give "A", newline, "B"; a fresh exception is built on each read, and
                    // null comes back when all are empty.
                    if (!string.IsNullOrEmpty(_errorMsg) || details.Count > 0)
                    {
                        string msg = "";
                        if (!string.IsNullOrEmpty(_errorMsg)) msg = _errorMsg;
                        else details.ForEach(x => 
                        {
                            if (!string.IsNullOrEmpty(msg)) msg += Environment.NewLine;
                            msg += x._errorMsg;
                        });
                        if (!string.IsNullOrEmpty(msg)) ex = new Exception(msg);
                    }
                }
                return ex; 
            }
			set { _exception = value; }
		}
		
		public AppError Error
		{
			get { return _error; }
			set { _error = value; }
		}
		
		public string ErrorStack
		{
			get { return _errorStack; }
			set { _errorStack = value; }
		}
		public string Message
		{
			get { return _errorMsg; }
			set { _errorMsg = value; }
		}
		public string Guid
		{
			get { return _guid; }
			set { _guid = value; }
		}
        
		public bool IsError
		{
			get { return _error == AppError.Error; }
		}
		public bool IsWarning
		{
			get { return _error == AppError.Warning; }
		}
		public bool IsOk
		{
			get { return _error == AppError.Ok; }
		}
		public bool IsCancelled
		{
			get { return _error == AppError.Cancelled; }
		}
        
		public void SetError(string aMsg)
		{
			_error = AppError.Error;
			_errorMsg = aMsg;
		}
		public void SetWarning(string aMsg)
		{
			_error = AppError.Warning;
			_errorMsg = aMsg;
		}
		public void SetInfo(string aMsg)
		{
			_error = AppError.Ok;
			_errorMsg = aMsg;
		}
		
		public void PutIntoBuffer(buf buffer)
		{
			// The order int, string, string must match GetFromBuffer exactly; the exception, guid
			// and details are not transferred.
			buffer.Put((int)_error);
			buffer.Put(_errorMsg);
			buffer.Put(_errorStack);
		}
		public void GetFromBuffer(buf buffer)
		{
			_error = (AppError)buffer.GetInt();
			_errorMsg = buffer.GetString();
			_errorStack = buffer.GetString();
		}
	}
}
