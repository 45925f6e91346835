/*
 * Control model tagged DataQualityFindingsControl that groups finding item models in Items.
 */
using System.Collections.Generic;
using MibeNor.Model.Response.DataQualityFindings;

namespace MibeNor.Model.Response.DataQualityFindings
{
    public class DataQualityFindingsControlModel : AlfaControlModelBase
    {
        public DataQualityFindingsControlModel()
        {
            controlModelType = "DataQualityFindingsControl";
        }

        /// <summary>
        /// Not initialized, so it stays null until a caller assigns a collection.
        /// </summary>
        public ICollection<DataQualityFindingItemModel> Items { set; get; }
    }
}
