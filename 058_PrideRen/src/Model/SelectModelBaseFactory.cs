using System.Globalization;
using AlfaCore;
using QuanoLix;
using MibeNor.Model.Response;

namespace PrideRen.Model
{
    /// <summary>
    /// Base of the factories of selection controls (combo boxes, checked lists), whose items come
    /// from the data set of the control.
    /// </summary>
    internal abstract class SelectModelBaseFactory : AlfaControlModelFactoryBase
    {
        internal SelectModelBaseFactory(Infrastructure.IAlfaPresentationManagerAccessor aPmAccessor) : base(aPmAccessor)
        {
        }

        /// <summary>
        /// One item per row of the control's data set: the first column's display text (its
        /// translation where it has one, e.g. a theme's caption or a culture's native name) as
        /// caption, the row selection as Selected and the row position (invariant culture) as
        /// value, as the selector combo box does; no data set leaves the items empty.
        /// </summary>
        protected void SetItemsFromDataSet(SelectModelBase aModel, AlfaControl aControl)
        {
            aModel.Items.Clear();
            AlfaDataSet ds = aControl.DataSet;
            if (ds == null || ds.Columns.Count == 0)
                return;

            for (int iRow = 0; iRow < ds.Count; iRow++)
            {
                AlfaDataSetRow row = ds[iRow];
                aModel.Items.Add(new SelectItemModel
                {
                    Caption = row.GetString(0, true),
                    Value = iRow.ToString(CultureInfo.InvariantCulture),
                    Selected = row.IsSelected
                });
            }
        }
    }
}
