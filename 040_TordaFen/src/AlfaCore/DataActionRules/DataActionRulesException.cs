using System;
using System.Runtime.Serialization;
using QuanoLix;

namespace AlfaCore.DataActionRules
{
    /// <summary>
    /// The data actions run when an edit transaction ended were not executed or reported an
    /// error; the edit is not applied.
    /// </summary>
    [Serializable]
    public class DataActionRulesException : AlfaException
    {
        public DataActionRulesException(AlfaError anError) : base(anError) { }

        /// <summary>The message of the failed data action is put into the code's description.</summary>
        public DataActionRulesException(AlfaError anError, string aMessage) : base(anError, aMessage) { }

        protected DataActionRulesException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
