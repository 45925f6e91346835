using System.Collections.Generic;

namespace Briritor.Extensions.ARISDataGetter
{
    /// <summary>
    /// One answer of ARIS on an item (a model with its content, or an object) of a data connection,
    /// to be formatted into import rows: the item's guid and kind, its answer per language
    /// (diclstItems, language to item), the connection it was read over and the groups of the
    /// database per language, through which the item's parent groups are named.
    /// </summary>
    public class ARISAPIResponseData
    {
        public string DataConnectionName { get; set; }
        public ARISSvcConnection ArisConnection { get; set; }
        public eParentInfoType eKindOf { get; set; }
        public string guid { get; set; }
        public Dictionary<string, IDictionary<string, dynamic>> diclstItems { get; set; }
        public Dictionary<string, List<ARISGroupDetail>> dtGroupDetails { get; set; }
    }
}
