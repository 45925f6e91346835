using System;

namespace Briritor.Extensions.Core.ChatBot.FacetSearch.AdHocReport
{
    /// <summary>
    /// Data structure that holds the conditions that are applied in a {QuerySet}
    /// </summary>
    public class QueryCondition
    {
        /// <summary>The column to be searched</summary>
        public string Column { get; set; }
        /// <summary>The string value for the condition</summary>
        public string Value { get; set; }
        /// <summary>The comparator for the condition</summary>
        public QueryCondOperator Operator { get; set; }
        /// <summary>
        /// Constructor that initializes all members of this condition
        /// </summary>
        public QueryCondition(string column, string value, QueryCondOperator op = QueryCondOperator.Equals)
        {
            // The column and value are stored exactly as passed; nothing here checks them for null
            // or empty.
            Column = column;
            Value = value;
            // When the caller passes no operator, Equals is used, the same default that
            // AddCondition applies.
            Operator = op;
        }
    }
}
