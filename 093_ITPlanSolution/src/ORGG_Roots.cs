/*
 * Lists the top-level organization groups, those with no BelongsTo, using the show and sort
 * properties, column aliases and fixed-column count taken from the presentation definition that
 * ReadDefinition loads. Column widths come from the class defaults for each returned column.
 */
using System.Security.Cryptography;

using System;
using System.Collections.Concurrent;

using PrideRen;
using MibeNor;

using AlfaCore;
using QuanoLix.Cryptography;
using QuanoLix;

using System.Data;
using System.Data.Common;


using System.Web;
using System.Net.Mail;
using Lucene.Net.Documents;
using Lucene.Net.Analysis;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Store;
using FlexCel.Core;
using FlexCel.XlsAdapter;
using Microsoft.Extensions.Logging;
using Syncfusion.XlsIO;



namespace ITPlanSolution
{
    /// <summary>
    /// PresentationObjectHandler - ORGG_Roots
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class ORGG_Roots : ObjectRelationDataSet
    {
        public ORGG_Roots()
        {
        }
        /// <summary>
        ///  GetData Handler
        /// </summary> 
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                ((PageableDataSetBasedPO)anObject).DataSet = null;
                // If the OrganizationGroup class or its definition entry is missing, the handler
                // returns with DataSet left null and no error set.
                AlfaClass      clas = Cntx.ModelSource.FindClassByName("OrganizationGroup");
                if( clas == null )
                    return;

                ReadDefinition(anObject);

                AlfaClassEntry cEntry = vx.Entries.Find("OrganizationGroup");
                if (cEntry == null) return;

                AlfaStrArray columns = new AlfaStrArray( cEntry.ShowProps, ',');
                AlfaStrArray sortProps = new AlfaStrArray( cEntry.SortProps, ',');

                // The sort properties are joined onto the shown columns, so the query also selects
                // what it orders by. For example, ShowProps "Name" and SortProps "Code" give a
                // column list holding both.
                columns.Adjoin(sortProps);

                AlfaSql sql = new AlfaSql("OrganizationGroup", columns.ToCommaString(), cEntry.SortProps);
                sql.Where = "BelongsTo IS NULL";
                AlfaDataSet ds = Cntx.GetDataSet(sql);
                ds.Info = new AlfaDataSetInfo();
                ds.Info.FixedColCount = vx.NumberOfFixedColumns;
                // Each returned column gets the entry's alias for its property as header and the
                // class default as width, so headers follow the query's column order.
                for(int i = 0; i < ds.Columns.Count; i++)
                {
                    int width = AlfaDataSet.GetDataSetColDefaultWidth(clas, ds.Columns[i]);
                    string colName = cEntry.GetPropertyAlias( ds.Columns[i]);

                    ds.Info.CreateColInfo( colName,i, width );
                }
                ((PageableDataSetBasedPO)anObject).DataSet = ds;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

    }
}
