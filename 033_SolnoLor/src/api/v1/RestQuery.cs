/*
 * Runs an SQL query against a model source and renders one page of the result as JSON text. A
 * successful page is an array: its first element is a header with offset, row count and total,
 * followed by one object per row whose keys are the lower-cased column names. Offset and Limit
 * select the window, and the limit is capped by the model source's maximum portion. An empty
 * result, or an offset past the end, returns a single header object with zero counts instead of an
 * array.
 */
using System;
using System.Linq;
using System.Text;


using QuanoLix;
using AlfaCore;

namespace SolnoLor.api.v1
{
    /// <summary>
    /// Class which holds a SQL-type query, Can be executed against a model or returns an error
    /// </summary>
    public class RestQuery
    {
        /// <summary>
        /// The query text is used as given; Offset defaults to 0 and Limit to 20 until set.
        /// </summary>
        private string query = "";
        private int offset = 0;
        private int limit = 20;

        /// <summary>
        /// Construct query instance
        /// </summary>
        /// <param name="aQuery"></param>
        public RestQuery(string aQuery)
        {
            query = aQuery;
        }

        /// <summary>
        /// Start 
        /// </summary>
        public int Offset
        {
            get { return offset; }
            set { offset = value; }
        }

        /// <summary>
        /// Number of queried records
        /// </summary>
        public int Limit
        {
            get { return limit; }
            set { limit = value; }
        }

        /// <summary>
        /// Execute query
        /// </summary>
        /// <param name="aMS"></param>
        /// <returns></returns>
        public string GetPortion(AlfaCore.Rest.v1.RestModelSource aMS)
        {
            // Query an return answer
            AlfaCore.AlfaDataSet ds = null;

            try
            {
                // Any failure while executing, including the cast, is rethrown as an SQL_ERROR
                // RestException for the "select" request with the original message.
                ds = ((AlfaCore.AlfaModelSource)aMS).GetDataSetSql(query);
            }
            catch (Exception e)
            {
                throw new AlfaCore.Rest.v2.RestException(AlfaCore.Rest.v1.RestErrorCode.SQL_ERROR, "select", e.Message);
            }

            // A data set without columns counts as an error, while a null data set falls through
            // to the empty case.
            if (ds != null && ds.Columns.Count == 0)
            {
                throw new AlfaCore.Rest.v2.RestException(AlfaCore.Rest.v1.RestErrorCode.SQL_ERROR, "select", "no select columns");
            }

            // If the data set is null or empty or offset is at least the row count, the reply is a
            // lone object, not an array, with count and total 0.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            // Is the query redundant ?
            if (AlfaCore.AlfaDataSet.IsNullOrEmpty(ds) || offset >= ds.Count)
            {
                // Empty query
                sb.Append("{");
                sb.AppendFormat("\"kind\": \"RESULT\", \"request\": \"select\", \"status\": \"OK\", \"offset\": {0}, \"count\": {1}, \"total\": {2}",
                    offset, 0, 0);
                sb.Append("}");

                return sb.ToString();
            }

            // Recalculate portion
            limit = Math.Min(AlfaCore.Rest.v1.RestModelSource.DSMaxPortion, limit);
            // The limit field is capped first, so Limit returns the capped value afterwards. For
            // example, 45 rows, offset 40 and limit 20 give min(20, 5) = 5 rows, 40 through 44.
            int row_count = Math.Min(limit, ds.Count - offset);

            sb.Append("[");

            // First row is generic object information
            sb.Append("{");
            sb.AppendFormat("\"kind\": \"RESULT\", \"request\": \"select\", \"status\": \"OK\", \"offset\": {0}, \"count\": {1}, \"total\": {2}",
                offset, row_count, ds.Count);
            sb.Append("}");

            // Start and finish
            int start = offset;
            int finish = start + row_count;

            // Fill array based on information
            for (int i = start; i < finish; i++)
            {
                sb.Append(",{");
                sb.Append("\"kind\": \"OBJECT\"");

                for (int j = 0; j < ds.Columns.Count; j++)
                {
                    // Column names are lower-cased and then JSON-quoted for use as keys.
                    string fieldname = JsonUtils.ToJSONString(ds.Columns[j].ToLowerInvariant());
                    AlfaCore.AlfaValue av = ds[i][j];

                    // Undefined values are omitted entirely, so row objects can have different
                    // sets of keys.
                    if (!av.Defined())
                    {
                        continue;
                    }

                    sb.Append(",");

                    // Append per OBJECT field
                    if (av.Type == QuanoLix.AlfaValueType.DateTime ||
                        av.Type == QuanoLix.AlfaValueType.Date)
                    {
                        // Date and date-time values are written as a four-digit year, two-digit
                        // month and two-digit day; the time of day is dropped.
                        System.DateTime dt = ((AlfaCore.AlfaDateTimeValue)av).Datum;

                        string strdate = dt.Year.ToString("D4") + "-" + dt.Month.ToString("D2") + "-" + dt.Day.ToString("D2");
                        sb.Append(fieldname + ": \"" + strdate + "\"");
                    }
                    else if (av.Type == QuanoLix.AlfaValueType.Integer ||
                        av.Type == QuanoLix.AlfaValueType.Integer)
                    {
                        // Integers are written unquoted using their ToString form.
                        string strint = av.ToString();

                        sb.Append(fieldname + ": " + strint);
                    }
                    else if (av.Type == QuanoLix.AlfaValueType.Text ||
                        av.Type == QuanoLix.AlfaValueType.String ||
                        av.Type == QuanoLix.AlfaValueType.Text)
                    {
                        // CRLF pairs become single LF characters before the text is JSON-quoted.
                        string strs = av.ToString().Replace("\r\n", "\n");
                        sb.Append(fieldname + ": " + JsonUtils.ToJSONString(strs));
                    }
                    else if (av.Type == QuanoLix.AlfaValueType.Boolean)
                    {
                        // Booleans are written as bare true or false literals.
                        bool yn = ((AlfaCore.AlfaBoolValue)av).Datum;
                        if (yn)
                            sb.Append(fieldname + ": true");
                        else
                            sb.Append(fieldname + ": false");
                    }
                    else
                    {
                        // Convert to JSON string
                        sb.Append(fieldname + ": " + JsonUtils.ToJSONString(av.ToString()));
                    }
                }
                sb.Append("}");
            }

            // The array is only closed here, after the header and all row objects, so the two
            // return paths give differently shaped JSON.
            sb.Append("]");

            // Done
            ds = null;

            // Done
            return sb.ToString();
        }

    }
}
