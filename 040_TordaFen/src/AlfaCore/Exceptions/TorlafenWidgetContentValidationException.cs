/*
 * Exception for widget content that fails validation, carrying a message and optionally an inner
 * exception, with no AlfaError or code set here.
 */
using QuanoLix;
using System;
using System.Runtime.Serialization;

namespace AlfaCore.Exceptions
{
    [Serializable]
    public class AlfaWidgetContentValidationException : AlfaException
    {
        public AlfaWidgetContentValidationException(string aMessage) : base(aMessage) { }
        public AlfaWidgetContentValidationException(Exception e, string aMessage) : base(e, aMessage) { }
        public AlfaWidgetContentValidationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
