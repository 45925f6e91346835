/*
 * Supplies the view that lists the ICT objects in one catalog, and three actions on that view.
 * OnGetData reads the status, search date, name and category filters from the context object and
 * queries the catalog's elements, joined to their ICT objects and categories. It then gives each
 * column a header and width, sorts the rows and hands over the data set. OnDuplicateInstance adds
 * an existing ICT object to the catalog, OnBeforeNavigate sends row navigation to the ICT object,
 * and OnExecuteAction handles ClearCatalog. Exceptions from any handler are recorded in the
 * presentation object's error state.
 */
using System;
using QuanoLix;
using PrideRen;
using AlfaCore;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class COMCT_ICTObjects : ObjectRelationDataSet
    {
        public COMCT_ICTObjects() : base() { }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // The data set is cleared first, and the catch block never sets it, so a failure
                // leaves no data set rather than an earlier one.
                anObject.DataSet = null;
                ReadDefinition(anObject);

                AlfaClass ctIOCE       = Cntx.FindClassByName("ICTObjectCatalogElement");
                AlfaClass ctIO         = Cntx.FindClassByName("ICTObject");
                AlfaClass ctCategory   = Cntx.FindClassByName("ICTObjectCategory");
                AlfaClass ctTimeStatus = Cntx.FindClassByName("TimeStatus");
                String status          = Cntx.GetStrValue(anObject.ContextReference, "Status", false).Trim();
                DateTime searchDate    = Cntx.GetDateTimeValue(anObject.ContextReference, "SearchDate");
                String stName          = Cntx.GetStrValue(anObject.ContextReference, "Name").Trim();
                // The wildcard helper runs only on a non-empty name, so an empty name adds no LIKE
                // condition.
                if (!String.IsNullOrEmpty(stName))
                {
                    stName = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(stName);
                }
                AlfaReference rfCat    = Cntx.GetRefValue(anObject.ContextReference, "Category");
                AlfaRefArray rfCatList = new AlfaRefArray();
                // A chosen category is expanded through ConsistsOf, so subcategories also match.
                // With none, no category condition is added.
                if (!rfCat.IsEmpty)
                {
                    rfCatList = Cntx.GetAllObjectsRecursive(rfCat, "ConsistsOf");
                }

                AlfaStrArray arrNames = new AlfaStrArray(vx.GetClassShowProps("ICTObject"), ',');
                if (arrNames.Count == 0)
                {
                    // If no list comes back for ICTObject, only Name is used.
                    arrNames = new AlfaStrArray("Name", ",");
                }
                // The prefixes give qualified names such as ICTObject.Name, which the caption loop
                // splits on the dot.
                arrNames.AddPrefix("ICTObject.");

                AlfaStrArray arrIOCENames = new AlfaStrArray(vx.GetClassShowProps("ICTObjectCatalogElement"), ',');
                if (arrIOCENames.Count == 0)
                {
                    arrIOCENames = new AlfaStrArray("StartDate,EndDate", ",");
                }
                arrIOCENames.AddPrefix("ICTObjectCatalogElement.");

                arrNames.Add(arrIOCENames);
                arrNames.Add("ICTObjectCategory.Name");

                // The TimeStatus columns are added only under the same condition that adds the
                // TimeStatus join below.
                if (!String.IsNullOrEmpty(status) || searchDate != DateTime.MinValue)
                {
                    arrNames.Add("TimeStatus.StartDate");
                    arrNames.Add("TimeStatus.EndDate");
                    arrNames.Add("TimeStatus.Status");
                }

                AlfaSql sql = new AlfaSql("ICTObjectCatalogElement", arrNames.ToCommaString());
                // Each join line ends in a line break so that the TimeStatus join appended later
                // starts on its own line. Category is a left join, so ICT objects without a
                // category still appear.
                sql.Join = "INNERJOIN ICTObject ON ICTObjectCatalogElement.ICTObject = ICTObject.REFSTR\r\n" +
                           "LEFTJOIN ICTObjectCategory ON ICTObject.Category = ICTObjectCategory.REFSTR\r\n";
                // The where clause is one AND group. It is opened here, each filter adds a
                // space-led condition, and the closing parenthesis follows the last one. With only
                // a category set it reads (AND ICTObjectCatalogElement.Catalog = '<catalog>'
                // ICTObject.Category CONTAINSOR '<list>').
                sql.Where = "(AND ICTObjectCatalogElement.Catalog = '" + anObject.BaseReference + "'";
                if (rfCatList.Count > 0)
                {
                    sql.Where += " ICTObject.Category CONTAINSOR '" + rfCatList.ToCommaString() + "'";
                }
                if (!String.IsNullOrEmpty(stName))
                {
                    sql.Where += " ICTObject.Name LIKE '" + AlfaSql.GetSqlString(stName) + "'";
                }


                if (!String.IsNullOrEmpty(status) || searchDate != DateTime.MinValue)
                {
                    // This is an inner join, so while a status or date filter is set, elements
                    // without a TimeStatus record are left out.
                    sql.Join += @"INNERJOIN TimeStatus ON TimeStatus.Owner = ICTObjectCatalogElement.REFSTR";
                }
                if (!String.IsNullOrEmpty(status))
                {
                    sql.Where += String.Format(@" TimeStatus.Status = '{0}'", AlfaSql.GetSqlString(status));
                }
                if (searchDate != DateTime.MinValue)
                {
                    // The date fills both placeholders, so a TimeStatus row matches only if its
                    // period contains the search date.
                    sql.Where += String.Format(@" TimeStatus.StartDate <= {0} TimeStatus.EndDate >= {0}", AlfaSql.GetDateSql(searchDate, Cntx.ModelSource.DatabaseDriver));
                }
                sql.Where += ")";

                AlfaDataSet ds = Cntx.ModelSource.GetDataSet(sql);
                ds.Info = new AlfaDataSetInfo();
                ds.Info.FixedColCount = vx.NumberOfFixedColumns;
                // The first part of each column name selects the class that supplies the header
                // and the default width. Columns with any other prefix get no column info.
                for (int i = 0; i < ds.Columns.Count; i++)
                {
                    // arrNames is reused because the query no longer needs it. ICTObject.Name
                    // splits into ["ICTObject", "Name"].
                    arrNames = new AlfaStrArray(ds.Columns[i], '.');
                    string stColCaption = "";

                    if (arrNames[0].Equals("ICTObject"))
                    {
                        stColCaption = Tr.TranslateMM(ctIO.Caption);
                        AlfaProperty prIO = ctIO.GetProperty(arrNames[1]);
                        stColCaption = stColCaption + " " + Cntx.GetPropertyCaption(ctIO, prIO, true);
                        int nDataSetColWidth = AlfaDataSet.GetDataSetColDefaultWidth(prIO);
                        ds.Info.CreateColInfo(stColCaption, i, nDataSetColWidth);
                    }
                    else if (arrNames[0].Equals("ICTObjectCatalogElement"))
                    {
                        
                        // Catalog element headers use a fixed translated prefix rather than the
                        // class caption.
                        stColCaption = SolTr.Translate("ICT Object Catalog");
                        AlfaProperty prIOCE = ctIOCE.GetProperty(arrNames[1]);
                        stColCaption = stColCaption + " " + Cntx.GetPropertyCaption(ctIOCE, prIOCE, true);
                        int nDataSetColWidth = AlfaDataSet.GetDataSetColDefaultWidth(prIOCE);
                        ds.Info.CreateColInfo(stColCaption, i, nDataSetColWidth);
                    }
                    else if (arrNames[0].Equals("ICTObjectCategory"))
                    {
                        
                        stColCaption = Tr.TranslateMM(ctCategory.Caption);
                        AlfaProperty prCat = ctCategory.GetProperty(arrNames[1]);
                        int nDataSetColWidth = AlfaDataSet.GetDataSetColDefaultWidth(prCat);
                        stColCaption = stColCaption + " " + Cntx.GetPropertyCaption(ctCategory, prCat, true);
                        ds.Info.CreateColInfo(stColCaption, i, nDataSetColWidth);
                    }
                    else if (arrNames[0].Equals("TimeStatus"))
                    {
                        // TimeStatus headers depend only on the property name. Any other property
                        // keeps an empty caption.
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
                // All columns become sort keys in column order, so later columns only break ties.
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
                // throws and is recorded below.
                AlfaInstance instIO = Cntx.GetInstance(aSrcRef);
                if (instIO == null)
                {
                    throw new AlfaSolutionException(SolTr.Translate("The ICT object does not exist."));
                }
                AlfaSql oSql = new AlfaSql("ICTObjectCatalogElement", "");
                // An element holding both this catalog and this ICT object counts as a duplicate.
                oSql.Where = "(AND Catalog Contains '" + anObject.BaseReference + "' ICTObject Contains '" + aSrcRef + "')";
                if (Cntx.GetDataSet(oSql).Count != 0)
                {
                    throw new AlfaSolutionException(SolTr.Translate("The ICT object already exists in this catalog."));
                }
                String stName = Cntx.GetStrValue(instIO, "Name");
                // The new element takes the ICT object's name as it is, with no version added.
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
                // Only NavigateICTObject is redirected, from the row's catalog element to the
                // ICTObject it refers to. Other actions are left untouched.
                if (anInfo.Name == "NavigateICTObject")
                {
                    anInfo.Reference = Cntx.GetRefValue(anInfo.Reference, "ICTObject");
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
                // ClearCatalog is handled here for this catalog. Any other action name goes to the
                // base class.
                if (anInfo.Name == "ClearCatalog")
                {
                    CCManager.RemoveICTObjectsFromCatalog(Cntx, anObject.BaseReference);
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
