/*
 * Lists the standard platforms held in a catalog, the presentation object's base reference, as a
 * table of platform, catalog-element, category and optional lifecycle-status columns. OnGetData
 * reads filters (status, search date, name, category) from the context instance, loads the column
 * definition through ReadDefinition, builds one joined query and derives each column caption from
 * the class part of its qualified name. Duplicating adds an existing platform to the catalog
 * unless it is already there, navigation jumps from a catalog element to its platform, and
 * "ClearCatalog" removes the catalog's platforms through CCManager.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution;
//Generierte Extensioncodezeilen für PresentationObject 'COMCT_StandardPlatforms'

[AlfaClass("PresentationObjectHandler")]
public class COMCT_StandardPlatforms : ObjectRelationDataSet
{
    public COMCT_StandardPlatforms()
    {
    }


    /// <summary>
    ///     Called  when data for this presentation object is requested
    /// </summary>
    /// <param name="anObject">The AlfaPresentationDataSet object</param>
    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public override void OnGetData(AlfaPresentationDataSet anObject)
    {
        try
        {
            // Cleared first, so when a later step throws the object is left with no dataset and
            // the error in ErrorState.
            anObject.DataSet = null;
            // Fills vx, which supplies the configured show properties and the fixed column count
            // used below.
            ReadDefinition(anObject);
            var catClass = Cntx.FindClassByName("PlatformCatalogElement");
            var platClass = Cntx.FindClassByName("StandardPlatform");
            var stdPlatCatCls = Cntx.FindClassByName("StandardPlatformCategory");
            var timeStatCls = Cntx.FindClassByName("TimeStatus");
            var status = Cntx.GetStrValue(anObject.ContextReference, "Status", false).Trim();
            var searchDate = Cntx.GetDateTimeValue(anObject.ContextReference, "SearchDate");
            var name = Cntx.GetStrValue(anObject.ContextReference, "Name").Trim();
            // The name filter is turned into a LIKE pattern with automatic wildcards.
            name = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(name);
            var relatedCat= Cntx.GetRefValue(anObject.ContextReference, "Category");
            var relatedCats = new AlfaRefArray();
            // A chosen category widens to the objects reached from it recursively through
            // ConsistsOf; with no category the list stays empty and no category clause is added.
            if (!relatedCat.IsEmpty) relatedCats = Cntx.GetAllObjectsRecursive(relatedCat, "ConsistsOf");

            // Configured platform columns, or Name,Version when none are configured; the class
            // prefix qualifies them for the joined query, e.g. "Name" becomes
            // "StandardPlatform.Name".
            var columns = new AlfaStrArray(vx.GetClassShowProps("StandardPlatform"), ',');
            if (columns.Count == 0) columns = new AlfaStrArray("Name,Version", ",");
            columns.AddPrefix("StandardPlatform.");

            // Catalog-element columns default to StartDate,EndDate when none are configured.
            var catColumns = new AlfaStrArray(vx.GetClassShowProps("PlatformCatalogElement"), ',');
            if (catColumns.Count == 0) catColumns = new AlfaStrArray("StartDate,EndDate", ",");
            catColumns.AddPrefix("PlatformCatalogElement.");

            columns.Add(catColumns);

            columns.Add("StandardPlatformCategory.Name");
            // Lifecycle columns are selected only when a status or date filter is set, matching
            // the TimeStatus join added below; without that join these columns would not resolve.
            if ((!string.IsNullOrEmpty(status)) || (searchDate!=DateTime.MinValue))
            {
                columns.Add("TimeStatus.StartDate");
                columns.Add("TimeStatus.EndDate");
                columns.Add("TimeStatus.Status");
            }               

            var sel = new AlfaSql("PlatformCatalogElement", columns.ToCommaString());
            sel.Join = @"INNERJOIN StandardPlatform ON PlatformCatalogElement.Platform = StandardPlatform.REFSTR
LEFTJOIN StandardPlatformCategory ON StandardPlatform.Category = StandardPlatformCategory.REFSTR
";

            // The where clause is one AND group; each filter below appends another operand and the
            // group is closed after the last one.
            sel.Where = "(AND PlatformCatalogElement.Catalog = '" + anObject.BaseReference + "'";
            if (relatedCats.Count > 0) sel.Where += " StandardPlatform.Category CONTAINSOR '" + relatedCats.ToCommaString() + "'";
            if (!String.IsNullOrEmpty(name)) sel.Where += " StandardPlatform.Name LIKE '" + AlfaSql.GetSqlString(name) + "'";
            if ((!string.IsNullOrEmpty(status)) || (searchDate != DateTime.MinValue))
            {
                // The appended text follows directly on the earlier join string, which ends in a
                // line break. Being an inner join, it keeps only catalog elements that have
                // TimeStatus rows, with one row per matching status.
                sel.Join += "INNERJOIN TimeStatus ON TimeStatus.Owner = PlatformCatalogElement.REFSTR";
            }
            if (!string.IsNullOrEmpty(status))
            {
                sel.Where += $" TimeStatus.Status = '{AlfaSql.GetSqlString(status)}'";
            }

            if (searchDate != DateTime.MinValue)
            {
                // Keeps status rows whose period covers the search date, both bounds inclusive.
                sel.Where += $" TimeStatus.StartDate <= {AlfaSql.GetDateSql(searchDate, Cntx.ModelSource.DatabaseDriver)} TimeStatus.EndDate >= {AlfaSql.GetDateSql(searchDate, Cntx.ModelSource.DatabaseDriver)}";
            }

            sel.Where += ")";
            var ds = Cntx.ModelSource.GetDataSet(sel);

            // When both name and version were selected they are merged into the name column with "
            // v." as separator.
            if (ds.Columns.Contains("StandardPlatform.Name") && ds.Columns.Contains("StandardPlatform.Version"))
            {
                ds.JoinColumns("StandardPlatform.Name,StandardPlatform.Version", "StandardPlatform.Name", " v.");
            }

            // The number of fixed columns comes from the definition read by ReadDefinition.
            ds.Info = new AlfaDataSetInfo { FixedColCount = vx.NumberOfFixedColumns };
            for (var i = 0; i < ds.Columns.Count; i++)
            {
                // Splits the qualified column name, e.g. "TimeStatus.Status" into "TimeStatus" and
                // "Status"; the first part picks the caption rule and the second the property.
                columns = new AlfaStrArray(ds.Columns[i], '.');
                string caption = "";
                // Platform and category captions are the translated class caption followed by the
                // property caption; catalog-element columns use the fixed "Platform Catalog"
                // prefix instead.
                if (columns[0].Equals("StandardPlatform"))
                {
                    caption = Tr.TranslateMM(platClass.Caption);
                    var prop = platClass.GetProperty(columns[1]);
                    caption += " " + Cntx.GetPropertyCaption(platClass, prop);
                    var width = AlfaDataSet.GetDataSetColDefaultWidth(prop);
                    ds.Info.CreateColInfo(caption, i, width);
                }
                else if (columns[0].Equals("PlatformCatalogElement"))
                {
                    caption = SolTr.Translate("Platform Catalog");
                    var prop = catClass.GetProperty(columns[1]);
                    caption += " " + Cntx.GetPropertyCaption(catClass, prop);
                    var width = AlfaDataSet.GetDataSetColDefaultWidth(prop);
                    ds.Info.CreateColInfo(caption, i, width);
                }
                else if (columns[0].Equals("StandardPlatformCategory"))
                {
                    caption = Tr.TranslateMM(stdPlatCatCls.Caption);
                    var prop = stdPlatCatCls.GetProperty(columns[1]);
                    var width = AlfaDataSet.GetDataSetColDefaultWidth(prop);
                    caption += " " + Cntx.GetPropertyCaption(stdPlatCatCls, prop);
                    ds.Info.CreateColInfo(caption, i, width);
                }
                else if (columns[0].Equals("TimeStatus"))
                {
                    // Lifecycle columns get fixed captions; a TimeStatus property other than the
                    // three selected ones would get an empty caption.
                    var width = AlfaDataSet.GetDataSetColDefaultWidth(timeStatCls.GetProperty(columns[1]));
                    if (columns[1].Equals("StartDate")) caption = SolTr.Translate("Lifecycle Status Start");
                    if (columns[1].Equals("EndDate")) caption = SolTr.Translate("Lifecycle Status End");
                    if (columns[1].Equals("Status")) caption = SolTr.Translate("Lifecycle Status");
                    ds.Info.CreateColInfo(caption, i, width);
                }
            }
            // Sorts by every column in display order.
            ds.SortColumns.Set(ds.Columns);
            ds.Sort();
            anObject.DataSet = ds;
        }
        catch (Exception ex)
        {
            anObject.ErrorState.Set(ex);
        }
    }


    /// <summary>
    ///     Called  when instance is duplicated
    /// </summary>
    /// <param name="anObject">Represents the current object</param>
    /// <param name="anInfo">Represents the ActionInfo object of the current button action </param>
    /// <param name="aSrcRef">Instance that is  duplicated</param>
    [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
    public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
    {
        // Duplicating means adding the existing platform aSrcRef to this catalog; a platform that
        // does not exist, or one already in the catalog, is rejected with an error.
        try
        {
            var platSrc = Cntx.GetInstance(aSrcRef);
            if (platSrc == null) throw new AlfaSolutionException(SolTr.Translate("The standard platform does not exist."));
            var sql = new AlfaSql("PlatformCatalogElement", "");
            sql.Where = "(AND Catalog Contains '" + anObject.BaseReference + "' Platform Contains '" + aSrcRef + "')";
            if (Cntx.GetDataSet(sql).Count > 0) throw new AlfaSolutionException(SolTr.Translate("The standard platform already exists in this catalog."));

            var name = Cntx.GetStrValue(platSrc, "Name");
            var version = Cntx.GetStrValue(platSrc, "Version");
            // The instance name is "Name Version", or just the name when the version is empty.
            if (version != "") name = name + " " + version;
            anInfo.Instance.PutValue("Name", name);

            // CCManager.CreateCatalogElement receives the catalog, the new instance and the source
            // platform.
            CCManager.CreateCatalogElement(Cntx, anObject.BaseReference, anInfo.Instance, aSrcRef);
        }
        catch (Exception ex)
        {
            anObject.ErrorState.Set(ex);
        }
    }

    [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
    public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
        try
        {
            if (anInfo.Name == "NavigateStandardPlatform")
            {
                // Rows are catalog elements, so navigation is redirected to the platform the
                // element points to.
                anInfo.Reference = Cntx.GetRefValue(anInfo.Reference, "Platform");
            }
        }
        catch (Exception ex)
        {
            anObject.ErrorState.Set(ex);
        }
    }


    [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
    public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
        try
        {
            // "ClearCatalog" removes the standard platforms from this catalog; every other action
            // goes to the base handler.
            if (anInfo.Name == "ClearCatalog")
            {
                CCManager.RemoveStandardPlatformsFromCatalog(Cntx, anObject.BaseReference);
            }
            else
            {
                base.OnExecuteAction(anObject, anInfo);
            }
        }
        catch (Exception ex)
        {
            anObject.ErrorState.Set(ex);
        }
    }
}
