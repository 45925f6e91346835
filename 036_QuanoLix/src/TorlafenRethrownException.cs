using System;
using System.Runtime.Serialization;

namespace QuanoLix;

[Serializable]
public class TorlafenRethrownException : Exception
{
    protected Exception _nativeEx;
    protected string _stackTrace;
    public override string StackTrace {  
        get 
            { 
                // Uses the runtime trace when no trace text was passed in, as after the
                // message-only constructor.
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

    public TorlafenRethrownException(Exception ex) : base(ex.Message)
    {
        // Keeps the original's trace and object, since this new exception's own trace would start
        // at its throw site.
        _stackTrace = ex.StackTrace;
        _nativeEx = ex;
    }

    public TorlafenRethrownException(string aMessage) : base(aMessage)
    {
    }

    public TorlafenRethrownException(string aMessage, string aStackTrace) : base(aMessage)
    {
        _stackTrace = aStackTrace;
    }

    protected TorlafenRethrownException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
        
    }
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
    }
}
