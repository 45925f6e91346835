/*
 * Handles a report view that lists applications matching a column filter. Entering the view
 * records the column name and value passed in as external values and appends them to a selection
 * list kept in the activator globals. Loading presentation data then takes application IDs from
 * the global filter table, fetches their Name and Version, and adds one column per recorded
 * selection.
 */
using QuanoLix;
using AlfaCore;
using System;
using PrideRen;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;

namespace Briritor.Extensions.Core
{
    [AlfaClass("ViewHandler")]
    public class ARObjectReport : AlfaExecutable
    {
        /// <summary>
        /// Set by OnEnterView and read by OnGetApplicationAR, so the view must be entered before
        /// its data is requested.
        /// </summary>
        ColumnSelection colSelect;
        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            colSelect = new ColumnSelection();
            colSelect.ColumnName = ((AlfaView)aView).ExternalValueHash["@ColumnName"]?.ToString();
            colSelect.ColumnValue = ((AlfaView)aView).ExternalValueHash["@ColumnValue"]?.ToString();
            // The list is only extended when it is already present in the globals; it is not
            // created here.
            if (aView.Activator.Globals["colSelectList"] != null)
                {
                    List<ColumnSelection> colSelectlist = (List<ColumnSelection>)aView.Activator.Globals["colSelectList"];
                    colSelectlist.Add(colSelect);
                    aView.Activator.Globals["colSelectList"] = colSelectlist;
                }
        }

        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetApplicationAR(AlfaPresentationDataSet anObject)
        {
            string[] appIds = ((DataTable)((AlfaPresentationObject)(anObject.View)).Activator.Globals["filterTable"])
                    .AsEnumerable()
                    .Where(filterRow => filterRow.Field<string>(colSelect.ColumnName) == colSelect.ColumnValue)
                    .Select(a => a.Field<string>("ID1"))
                    .ToArray();

            List<ColumnSelection> colSelectlist = (List<ColumnSelection>)((AlfaPresentationObject)(anObject.View)).Activator.Globals["colSelectList"];

            // Single quotes are doubled before the IDs are joined into a SQL literal list, so IDs
            // A1 and O'B give ID IN ('A1','O''B').
            string appList = string.Join("','", appIds.Select(id => id?.Replace("'", "''")));
            AlfaSql s = new AlfaSql("Application", "Name,Version", "");
            s.Where = "ID IN ('" + appList + "')";
            var applicationDS = Cntx.GetDataSet(s);
            AlfaDataSet appds = new AlfaDataSet();

            appds.Columns.Add(applicationDS.Columns[0]);
            appds.Columns.Add(applicationDS.Columns[1]);

            colSelectlist.ForEach(a => {
                appds.Columns.Add(a.ColumnName);
            });
            for (int i = 0; i < applicationDS.Rows.Count; i++)
            {
                AlfaDataSetRow ds = appds.AddEmptyRow();
                ds.Reference = applicationDS.Rows[i].Reference;
               
                ds[0].Set(applicationDS.Rows[i][0]);
                ds[1].Set(applicationDS.Rows[i][1]);
                for (int j = 0; j < colSelectlist.Count; j++)
                {
                    // Offset by two to skip Name and Version; every row gets the same selection
                    // values.
                    ds[j + 2].Set(colSelectlist[j].ColumnValue);
                }
            }
            ((PageableDataSetBasedPO)anObject).DataSet = appds;
        }
    }
}
