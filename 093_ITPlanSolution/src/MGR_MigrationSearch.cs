/*
 * Searches Migration records by name, using the search string stored in the presentation context.
 * Columns and sort order come from the view definition's Migration entry. Captions come from that
 * entry's property aliases, and widths from the default width for each column. Missing class or
 * entry leaves the view empty.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using System;

namespace ITPlanSolution
{
    [AlfaCore.AlfaClassAttribute("PresentationObjectHandler")]
    public class MGR_MigrationSearch : ObjectRelationDataSet
    {
        public MGR_MigrationSearch()
        {
        }


        [AlfaCore.AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(PrideRen.AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.DataSet = null;

                if (Cntx.ModelSource.FindClassByName("Migration") == null)
                    return;

                ReadDefinition(anObject);

                AlfaCore.AlfaClassEntry vxEntry = vx.Entries.Find("Migration");

                if (vxEntry == null)
                    return;

                // Whitespace is trimmed before the search manager applies its automatic wildcard
                // rules.
                String sSearchStr = Cntx.GetStrValue(anObject.ContextReference, "SearchString").Trim();

                sSearchStr = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(sSearchStr);

                string showProps = vxEntry.ShowProps;
                string sortProps = vxEntry.SortProps;

                AlfaCore.AlfaSql sql = new AlfaCore.AlfaSql("Migration", showProps, sortProps);

                // When the resulting search string is empty, no filter is applied and every
                // Migration is listed.
                if (sSearchStr != "")
                {
                    // The search string is passed through GetSqlString before it is placed between
                    // the quotes of the like pattern.
                    sql.Where = "Name like '" + AlfaCore.AlfaSql.GetSqlString(sSearchStr) + "'";
                }

                AlfaCore.AlfaDataSet ds = Cntx.GetDataSet(sql);

                ds.Info = new AlfaCore.AlfaDataSetInfo();

                ds.Info.FixedColCount = vx.NumberOfFixedColumns;

                // Column i of the info matches column i of the result, which follows the order of
                // ShowProps.
                for (int i = 0; i < ds.Columns.Count; i++)
                {
                    string colName = ds.Columns[i];
                    int colWidth = GetDataSetColDefaultWidth("Migration", ds.Columns[i]);

                    colName = vxEntry.GetPropertyAlias(colName);

                    ds.Info.CreateColInfo(colName, i, colWidth);
                }

                anObject.DataSet = ds;
            }
            catch (System.Exception excp)
            {
                anObject.ErrorState.Set((System.Exception)excp, (AppError)AppError.Error);
            }
        }
    }
}
