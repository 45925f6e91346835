#region Using directives

using MibeNor.Model.Response.AlfaControlModels;

using System.Collections.Generic;

#endregion Using directives

namespace MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.Dataset
{
    /// <summary>
    /// Defines an object, which carries the array of expanded row IDs as an
    /// response on a server action, which was selecting or expanding row(s) of a hierarchical Dataset
    /// </summary>
    public class DatasetExpandedRowsInfoModel : AlfaControlModelBase
    {
        /// <summary>
        /// Row Ids, currently expanded on the client
        /// </summary>
        /// <value>Row Ids, currently expanded on the client</value>
        public IList<string> ExpandedRowIDs { get; set; }
    }
}
