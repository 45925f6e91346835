/*
 * Describes a change to the explorer tree: an update type string and items that each give a parent
 * node ID and its node list.
 */
using System.Collections.Generic;

namespace MibeNor.Model.Response
{
    public class ExplorerUpdateModel : ResponseModelPart
    {
        /// <summary>
        /// The constructor accepts any string; these two are the named values.
        /// </summary>
        public static class UpdateTypes
        {
            public const string Full = "full";
            public const string Partial = "partial";
        }

        public ExplorerUpdateModel(string updateType)
        {
            UpdateType = updateType;
        }

        public string UpdateType { get; set; }

        public ICollection<ExplorerUpdateModelItem> Items { get; set; }
    }

    public class ExplorerUpdateModelItem
    {
        public string ParentNodeId { get; set; }

        public IList<ExplorerNodeModel> ExplorerNodes { get; set; }
    }
}
