using System;
using System.Collections.Specialized;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// Runs an Briritor (AQL) or native SQL query text and returns its data set.
    /// </summary>
    public interface IGeneralQueryExecutor
    {
        /// <summary>
        /// When true, the first column of a native SQL result is read as the row reference.
        /// </summary>
        bool SetRowReference { get; set; }

        /// <summary>
        /// Runs the query with the base and context references and the parameter values given;
        /// a timeout, when given, replaces the command timeout for this execution only.
        /// </summary>
        AlfaDataSet ExecuteQuery(string aQuery, string anInstructions, AlfaReference aBaseRef, AlfaReference aContextRef, NameValueCollection aParams = null, TimeSpan? aTimeout = null);
    }
}
