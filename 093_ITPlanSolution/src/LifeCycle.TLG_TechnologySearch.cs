/*
 * Lists Technology objects whose names match the search string in the context. Columns, sort order
 * and aliases come from the "Technology" entry of the view definition, which ReadDefinition loads
 * into vx before it is read. When the model has no Technology class or the definition has no such
 * entry, the view is left without data.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;
using static System.Net.Mime.MediaTypeNames;

namespace ITPlanSolution
{
    [AlfaClassAttribute("PresentationObjectHandler")]
    public class TLG_TechnologySearch : ObjectRelationDataSet
	{
        [AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.DataSet = null;

                if ( Cntx.ModelSource.FindClassByName("Technology") == null)
                {
                    return;
                }
                ReadDefinition(anObject);
                var ce = vx.Entries.Find("Technology");
                if(ce == null)
                {
                    return;
                }

                string searchStr = Cntx.GetStrValue(anObject.ContextReference, "SearchString");
                searchStr = searchStr.Trim();
                // The search text is trimmed and given wildcards by the search manager before it
                // is used in the query.
                searchStr = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(searchStr);

                string showProps = ce.ShowProps;
                string sortProps = ce.SortProps;

                AlfaSql sql = new AlfaSql("Technology", showProps, sortProps);

                // An empty search string adds no Where clause, so every Technology object is
                // listed.
                if (searchStr != "")
                {
                    // The search value is passed through GetSqlString before it is placed inside
                    // the quoted like pattern.
                    sql.Where = "Name like '" + AlfaSql.GetSqlString(searchStr) + "'";
                }

                AlfaDataSet tmp = Cntx.GetDataSet(sql);
                tmp.Info = new AlfaDataSetInfo();
                tmp.Info.FixedColCount = vx.NumberOfFixedColumns;
                // Column i gets the property's alias as its caption and the class's default width
                // for that property, keyed by the same index.
                for (int i = 0; i < tmp.Columns.Count; i++)
                {
                    string s = tmp.Columns[i];
                    int len = GetDataSetColDefaultWidth("Technology", tmp.Columns[i]);
                    s = ce.GetPropertyAlias(s);
                    tmp.Info.CreateColInfo(s, i, len);
                }

                anObject.DataSet = tmp;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
