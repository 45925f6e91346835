/*
 * Carries a message and optionally a stack trace taken from another exception or given as text.
 * StackTrace reports that saved trace when present, otherwise this instance's own.
 */
using System;
using System.Runtime.Serialization;

namespace QuanoLix;

[Serializable]
public class AlfaRethrownException : Exception
{
    protected Exception _nativeEx;
    protected string _stackTrace;
    public override string StackTrace {  
        get 
            { 
                // Null or empty, as after the message-only constructor, falls back to this
                // exception's own trace.
                return string.IsNullOrEmpty(_stackTrace) ? base.StackTrace : _stackTrace; 
            } 
    }

    public Exception NativeException
    {
        get
        {
            return _nativeEx;
        }
    }

    /// <summary>
    /// Reads ex.Message while calling base, so a null ex fails before the body runs.
    /// </summary>
    public AlfaRethrownException(Exception ex) : base(ex.Message)
    {
        _stackTrace = ex.StackTrace;
        _nativeEx = ex;
    }

    public AlfaRethrownException(string aMessage) : base(aMessage)
    {
    }

    public AlfaRethrownException(string aMessage, string aStackTrace) : base(aMessage)
    {
        _stackTrace = aStackTrace;
    }

    protected AlfaRethrownException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
        
    }
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
    }
}
