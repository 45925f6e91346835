using System;
using System.Runtime.Serialization;

using QuanoLix;

namespace PrideRen.OfflineExecution
{
    /// <summary>
    /// Thrown when the stored result of an offline execution cannot be read: the record is gone
    /// (expired or deleted) or its data is incomplete. Callers catch it to treat the result as
    /// expired.
    /// </summary>
    [Serializable]
    public class AlfaOfflineResultException : AlfaSolutionException
    {
        public AlfaOfflineResultException(string aMessage)
            : base(aMessage)
        {
        }

        protected AlfaOfflineResultException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
