/*
 * Supplies the view that lists the components in one component catalog, and three actions on that
 * view. OnGetData reads the filters (status, search date, name, category) from the context object
 * and builds a query over the catalog's elements, joined to their components and categories. It
 * then gives each column a header and width, sorts the rows and hands the data set to the
 * presentation object. OnDuplicateInstance adds an existing component to the catalog,
 * OnBeforeNavigate redirects row navigation to the component, and OnExecuteAction handles
 * ClearCatalog. Each handler records any exception in the presentation object's error state
 * instead of letting it escape.
 */
using System;
using System.Linq;
using QuanoLix;
using PrideRen;
using AlfaCore;
using ZendeLin;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class COMCT_Components : ObjectRelationDataSet
    {
        public COMCT_Components() : base() { }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // The data set is cleared first, and the catch block never sets it, so a failure
                // below leaves no data set rather than an earlier one.
                anObject.DataSet = null;
                ReadDefinition(anObject);

                AlfaClass ctCCE        = Cntx.FindClassByName("ComponentCatalogElement");
                AlfaClass ctComponent  = Cntx.FindClassByName("Component");
                AlfaClass ctCategory   = Cntx.FindClassByName("ComponentCategory");
                AlfaClass ctTimeStatus = Cntx.FindClassByName("TimeStatus");
                String status          = Cntx.GetStrValue(anObject.ContextReference, "Status", false).Trim();
                DateTime searchDate    = Cntx.GetDateTimeValue(anObject.ContextReference, "SearchDate");
                String stName          = Cntx.GetStrValue(anObject.ContextReference, "Name").Trim();
                // The wildcard helper runs even on an empty name. The LIKE condition further down
                // is added only if the result is non-empty.
                stName                 = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(stName);
                AlfaReference rfCat    = Cntx.GetRefValue(anObject.ContextReference, "Category");
                AlfaRefArray rfCatList = new AlfaRefArray();
                // A chosen category is expanded through its ConsistsOf relation, so subcategories
                // also match. With no category the list stays empty and no category condition is
                // added.
                if (!rfCat.IsEmpty)
                {
                    rfCatList = Cntx.GetAllObjectsRecursive(rfCat, "ConsistsOf");
                }

                AlfaStrArray arrNames = new AlfaStrArray(vx.GetClassShowProps("Component"), ',');
                // If no list comes back for Component, Name and Version are used instead, which
                // keeps the Name/Version merge below possible.
                if (arrNames.Count == 0)
                {
                    arrNames = new AlfaStrArray("Name,Version", ",");
                }
                // Prefixing gives qualified column names such as Component.Name, which the caption
                // loop later splits on the dot.
                arrNames.AddPrefix("Component.");

                AlfaStrArray arrCCENames = new AlfaStrArray(vx.GetClassShowProps("ComponentCatalogElement"), ',');
                if (arrCCENames.Count == 0)
                {
                    arrCCENames = new AlfaStrArray("StartDate,EndDate", ",");
                }
                arrCCENames.AddPrefix("ComponentCatalogElement.");

                arrNames.Add(arrCCENames);
                arrNames.Add("ComponentCategory.Name");

                // The TimeStatus columns are requested only when a status or a search date filters
                // the rows, the same test that adds the TimeStatus join below.
                if (!String.IsNullOrEmpty(status) || searchDate != DateTime.MinValue)
                {
                    arrNames.Add("TimeStatus.StartDate");
                    arrNames.Add("TimeStatus.EndDate");
                    arrNames.Add("TimeStatus.Status");
                }

                AlfaSql sql = new AlfaSql("ComponentCatalogElement", arrNames.ToCommaString());
                // Each join line ends in a line break, so the TimeStatus join appended later
                // starts on its own line. Category is a left join, so components without a
                // category still appear.
                sql.Join = "INNERJOIN Component ON ComponentCatalogElement.Component = Component.REFSTR\r\n" +
                           "LEFTJOIN ComponentCategory ON Component.Category = ComponentCategory.REFSTR\r\n";
                // The where clause is a single AND group. It is opened here, each filter appends a
                // condition with a leading space, and the closing parenthesis is added after the
                // last one. With name Ora and status Active it reads (AND
                // ComponentCatalogElement.Catalog = '<catalog>' Component.Name LIKE '<wildcarded
                // Ora>' TimeStatus.Status = 'Active').
                sql.Where = "(AND ComponentCatalogElement.Catalog = '" + anObject.BaseReference + "'";
                if (rfCatList.Count > 0)
                {
                    sql.Where += " Component.Category CONTAINSOR '" + rfCatList.ToCommaString() + "'";

                }
                if (!String.IsNullOrEmpty(stName))
                {
                    sql.Where += " Component.Name LIKE '" + AlfaSql.GetSqlString(stName) + "'";

                }

                if (!String.IsNullOrEmpty(status) || searchDate != DateTime.MinValue)
                {
                    // This is an inner join, so while a status or date filter is set, catalog
                    // elements with no TimeStatus record drop out.
                    sql.Join += @"INNERJOIN TimeStatus ON TimeStatus.Owner = ComponentCatalogElement.REFSTR";
                }
                if (!String.IsNullOrEmpty(status))
                {
                    sql.Where += String.Format(@" TimeStatus.Status = '{0}'", AlfaSql.GetSqlString(status));
                }
                if (searchDate != DateTime.MinValue)
                {
                    // The same date fills both placeholders, so a TimeStatus row matches only if
                    // it starts on or before the search date and ends on or after it.
                    sql.Where += String.Format(@" TimeStatus.StartDate <= {0} TimeStatus.EndDate >= {0}", AlfaSql.GetDateSql(searchDate, Cntx.ModelSource.DatabaseDriver));
                }
                sql.Where += ")";

                AlfaDataSet ds = Cntx.ModelSource.GetDataSet(sql);
                // The merge runs only when both columns were selected. The two source columns, the
                // target Component.Name and the " v." separator are passed to JoinColumns.
                if (ds.Columns.Contains("Component.Name") && ds.Columns.Contains("Component.Version"))
                {
                    ds.JoinColumns("Component.Name,Component.Version", "Component.Name", " v.");
                }
                ds.Info = new AlfaDataSetInfo();
                ds.Info.FixedColCount = vx.NumberOfFixedColumns;
                // The first part of each column name picks the class that supplies the header and
                // the default width. A column with any other prefix gets no column info.
                for (int i = 0; i < ds.Columns.Count; i++)
                {
                    // arrNames is reused here because the query no longer needs it. For
                    // Component.Version this gives ["Component", "Version"].
                    arrNames = new AlfaStrArray(ds.Columns[i], '.');
                    string stColCaption = "";
                    if (arrNames[0].Equals("Component"))
                    {
                        stColCaption = Tr.TranslateMM(ctComponent.Caption);
                        AlfaProperty prComp = ctComponent.GetProperty(arrNames[1]);
                        stColCaption = stColCaption + " " + Cntx.GetPropertyCaption(ctComponent, prComp, true);
                        int nDataSetColWidth = AlfaDataSet.GetDataSetColDefaultWidth(prComp);
                        ds.Info.CreateColInfo(stColCaption, i, nDataSetColWidth);
                    }
                    else if (arrNames[0].Equals("ComponentCatalogElement"))
                    {
                        
                        // Catalog element headers use a fixed translated prefix rather than the
                        // class caption.
                        stColCaption = SolTr.Translate("Component Catalog");
                        AlfaProperty prCCE = ctCCE.GetProperty(arrNames[1]);
                        stColCaption = stColCaption + " " + Cntx.GetPropertyCaption(ctCCE, prCCE, true);
                        int nDataSetColWidth = AlfaDataSet.GetDataSetColDefaultWidth(prCCE);
                        ds.Info.CreateColInfo(stColCaption, i, nDataSetColWidth);
                    }
                    else if (arrNames[0].Equals("ComponentCategory"))
                    {
                        
                        stColCaption = Tr.TranslateMM(ctCategory.Caption);
                        AlfaProperty prCat = ctCategory.GetProperty(arrNames[1]);
                        int nDataSetColWidth = AlfaDataSet.GetDataSetColDefaultWidth(prCat);
                        stColCaption = stColCaption + " " + Cntx.GetPropertyCaption(ctCategory, prCat, true);
                        ds.Info.CreateColInfo(stColCaption, i, nDataSetColWidth);
                    }
                    else if (arrNames[0].Equals("TimeStatus"))
                    {
                        // TimeStatus headers are chosen by property name alone. A property other
                        // than the three below keeps an empty caption.
                        int nDataSetColWidth = AlfaDataSet.GetDataSetColDefaultWidth(ctTimeStatus.GetProperty(arrNames[1]));
                        if (arrNames[1].Equals("StartDate"))
                        {
                            stColCaption = SolTr.Translate("Lifecycle Status Start");
                        }
                        if (arrNames[1].Equals("EndDate"))
                        {
                            stColCaption = SolTr.Translate("Lifecycle Status End");
                        }
                        if (arrNames[1].Equals("Status"))
                        {
                            stColCaption = SolTr.Translate("Lifecycle Status");
                        }
                        ds.Info.CreateColInfo(stColCaption, i, nDataSetColWidth);
                    }
                }
                // Every column becomes a sort key in column order, so rows sort by the first
                // column and ties fall to the next.
                ds.SortColumns.Set(ds.Columns);
                ds.Sort();
                anObject.DataSet = ds;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                // The source must exist and must not already be in this catalog. Either failure
                // throws and ends up in the error state.
                AlfaInstance instComp = Cntx.GetInstance(aSrcRef);
                if (instComp == null)
                {
                    throw new AlfaSolutionException(SolTr.Translate("The component does not exist."));
                }
                AlfaSql oSql = new AlfaSql("ComponentCatalogElement", "");
                // Any existing element holding both this catalog and this component counts as a
                // duplicate.
                oSql.Where = "(AND Catalog Contains '" + anObject.BaseReference + "' Component Contains '" + aSrcRef + "')";
                if (Cntx.GetDataSet(oSql).Count != 0)
                {
                    throw new AlfaSolutionException(SolTr.Translate("The component already exists in this component catalog."));
                }
                String stName = Cntx.GetStrValue(instComp, "Name");
                String stVersion = Cntx.GetStrValue(instComp, "Version");
                // A non-empty version is appended after a space, so Server with version 2.1
                // becomes "Server 2.1". An empty version leaves the name unchanged.
                if (stVersion != "")
                {
                    stName = stName + " " + stVersion;
                }
                anInfo.Instance.PutValue("Name", stName);
                CCManager.CreateCatalogElement(Cntx, anObject.BaseReference, anInfo.Instance, aSrcRef);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Only NavigateComponent is redirected: the row's catalog element reference is
                // replaced by its Component reference, so navigation opens the component. Other
                // actions pass through unchanged.
                if (anInfo.Name == "NavigateComponent")
                {
                    anInfo.Reference = Cntx.GetRefValue(anInfo.Reference, "Component");
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // ClearCatalog is handled here for this catalog. Every other action name goes to
                // the base class.
                if (anInfo.Name == "ClearCatalog")
                {
                    CCManager.RemoveComponentsFromCatalog(Cntx, anObject.BaseReference);
                }
                else
                {
                    base.OnExecuteAction(anObject, anInfo);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

    }
}
