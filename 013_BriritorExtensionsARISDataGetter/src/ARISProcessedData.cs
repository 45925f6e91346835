/*
 * Holds a flag and six lists of records, one list per kind of data named by its property, where
 * each record is a dictionary from string keys to values of any type.
 */
using System.Collections.Generic;

namespace Briritor.Extensions.ARISDataGetter
{
    public class ARISProcessedData
    {
        /// <summary>
        /// Starts every list empty, not null, so callers can add records at once; the public
        /// setters can still replace any list, even with null.
        /// </summary>
        public ARISProcessedData()
        {
            ModelInfo = new List<Dictionary<string, object>>();
            ObjectInfo = new List<Dictionary<string, object>>();
            RelationshipInfo = new List<Dictionary<string, object>>();
            AttributeInfo = new List<Dictionary<string, object>>();
            AssignmentInfo = new List<Dictionary<string, object>>();
            GroupInfo = new List<Dictionary<string, object>>();
        }
        public bool bProcessAttributes { get; set; }
        public List<Dictionary<string, object>> ModelInfo { get; set; }
        public List<Dictionary<string, object>> ObjectInfo { get; set; }
        public List<Dictionary<string, object>> RelationshipInfo { get; set; }
        public List<Dictionary<string, object>> AttributeInfo { get; set; }
        public List<Dictionary<string, object>> AssignmentInfo { get; set; }
        public List<Dictionary<string, object>> GroupInfo { get; set; }

    }
}
