using System.Collections.Generic;
using System.Linq;
using AlfaCore;
using QuanoLix;

namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// The items of a meta-model enum translated into one culture (Utility.GetEnum).
    /// </summary>
    public class AlfaCustomEnum
    {
        /// <summary>The culture (LCID) the items are translated into.</summary>
        public int Culture { get; set; }

        public List<AlfaCustomEnumItem> Items { get; set; } = new List<AlfaCustomEnumItem>();

        /// <summary>
        /// A one-column data set of the translated values of the items whose native value is one
        /// of the given ones, in the enum's order: the choices of a sheet column.
        /// </summary>
        public AlfaDataSet GetTranslatedDataSet(string[] nativeValues)
        {
            var ds = new AlfaDataSet();
            ds.AddColumn("Name", AlfaValueType.String);
            foreach (AlfaCustomEnumItem item in Items.Where(i => nativeValues != null && nativeValues.Contains(i.NativeValue)))
            {
                AlfaDataSetRow row = ds.AddEmptyRow();
                row[0].Set(item.TranslatedValue);
            }
            return ds;
        }
    }
}
