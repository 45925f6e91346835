using System.Collections.Generic;
using AlfaCore;

namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// The rows of an imported sheet by the operation its operation column asks for, with the
    /// operations' enum items in the sheet's culture and the operation column's index.
    /// </summary>
    public class DataSetOpeartionInfo
    {
        public List<string> lsOpeartions { get; set; } = new List<string>();

        public AlfaDataSetRowArray lsRowsToCreate { get; set; }

        public AlfaDataSetRowArray lsRowsToUpdate { get; set; }

        public AlfaDataSetRowArray lsRowsToDelete { get; set; }

        public AlfaDataSetRowArray lsRowsWithNoOperation { get; set; }

        public AlfaCustomEnumItem opCreate { get; set; }

        public AlfaCustomEnumItem opUpdate { get; set; }

        public AlfaCustomEnumItem opDelete { get; set; }

        public AlfaCustomEnumItem opNoChange { get; set; }

        public int opColIndex { get; set; } = -1;
    }
}
