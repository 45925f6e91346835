/*
 * Exception type whose constructors all forward their arguments unchanged to
 * AlfaSolutionException; only the parameterless one adds anything, a fixed default message.
 */
using System;
using System.Runtime.Serialization;

namespace QuanoLix;

[Serializable]
public class NGT_NotImplementedException: AlfaSolutionException
{
    public NGT_NotImplementedException() : base("Not implemented in NexGen")
    {

    }

    public NGT_NotImplementedException(Exception ex) : base(ex)
    {
        
    }

    public NGT_NotImplementedException(string aMessage) : base(aMessage)
    {
	    
    }

    public NGT_NotImplementedException(string aMessage, string aLocalStackTrace) : base(aMessage, aLocalStackTrace)
    {
    }

    /// <summary>
    /// Deserialization constructor, used when a Serializable instance is rebuilt.
    /// </summary>
    protected NGT_NotImplementedException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
}
