/*
 * Assertion-failure exception built from a message or from a wrapped exception, passing either to
 * AlfaSolutionException, plus a protected constructor for serialization.
 */
using System;
using System.Runtime.Serialization;

namespace QuanoLix.Exceptions
{
    /// <summary>
    ///     AlfaCodeQualityAssertionException
    /// </summary>

    [Serializable]
    public class AlfaCodeQualityAssertionException : AlfaSolutionException
    {          
        /// <summary>
        /// SerializationInfo bilgisini Exceptiona serileştirmek için kullanılmaktadır.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected AlfaCodeQualityAssertionException(SerializationInfo info, StreamingContext context)
            : base (info, context)
        {
        }

        /// <summary>
        /// Hands ex straight to the base constructor and adds nothing of its own.
        /// </summary>
        public AlfaCodeQualityAssertionException(Exception ex) : base(ex)
        {
        }

        public AlfaCodeQualityAssertionException(string aMessage) : base(aMessage)
        {
        }
    }
}
