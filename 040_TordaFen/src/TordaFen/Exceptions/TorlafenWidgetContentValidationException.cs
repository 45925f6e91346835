using QuanoLix;
using System;
using System.Runtime.Serialization;

namespace TordaFen.Exceptions
{
    /// <summary>
    /// Carries only a message and an optional inner exception. No constructor takes an error enum
    /// or code.
    /// </summary>
    [Serializable]
    public class TorlafenWidgetContentValidationException : TorlafenException
    {
        public TorlafenWidgetContentValidationException(string aMessage) : base(aMessage) { }
        public TorlafenWidgetContentValidationException(Exception e, string aMessage) : base(e, aMessage) { }
        public TorlafenWidgetContentValidationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
