using System;

namespace GaldaTo
{
    /// <summary>
    /// Message exception
    /// </summary>
    public class MessageException : Exception
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="aMessage">Exception message.</param>
        public MessageException(string aMessage) : base(aMessage)
        { 
        }
    }
}
