/*
 * Validation error that records the offending HTML tag name and, optionally, an attribute name;
 * the tag name also becomes the exception message.
 */
using System;
using System.Runtime.Serialization;

namespace QuanoLix.Exceptions
{
    [Serializable]
    public class AlfaHtmlValidationException : AlfaSolutionException
    {
        public string TagName { get; private set; }
        public string AttributeName { get; private set; }

        public AlfaHtmlValidationException(string aTagName)
            : base(aTagName)
        {
            TagName = aTagName;
        }


        public AlfaHtmlValidationException(string aTagName, string anAttributeName) : base(aTagName)
        {
            TagName = aTagName;
            AttributeName = anAttributeName;
        }

        /// <summary>
        /// TagName and AttributeName are not read from info here, so after deserialization they
        /// stay null.
        /// </summary>
        protected AlfaHtmlValidationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
