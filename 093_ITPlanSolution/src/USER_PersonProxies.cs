/*
 * Shows the proxy entries recorded for one person and pre-fills new ones. OnGetData stores the
 * person from the first base reference and loads PersonProxy rows joined to the deputy's Person
 * record. It then rewrites each row's category and sub-category cells as display text: class
 * captions for Assignments and Monitors, and workflow template captions for Workflows.
 * OnCreateInstance turns the action name into a proxy category and stores it with the stored
 * person, so it relies on OnGetData having set that person.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class USER_PersonProxies : AlfaExecutable
    {
        /// <summary>
        /// Set once, from the base reference of the first OnGetData call. OnCreateInstance reuses
        /// it.
        /// </summary>
        protected AlfaReference person = AlfaReference.Empty;

        public USER_PersonProxies()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                if (person.IsEmpty)
                {
                    person = anObject.BaseReference;
                }

                AlfaSql sql = new AlfaSql("PersonProxy",
                    "PersonProxy.Deputy,PersonProxy.Category,PersonProxy.SubCategories,Person.FirstName,Person.Name");

                // With a left join, proxy rows whose Deputy matches no Person are still listed,
                // and their name columns are empty.
                sql.Join = "LEFTJOIN Person on Person.RefStr = PersonProxy.Deputy";
                sql.Where = "PersonProxy.Person CONTAINS " + person.ToSqlString();
                AlfaDataSet ds = Cntx.GetDataSet(sql);

                ds.Info = new AlfaDataSetInfo();
                ds.Info.VariableRowHeight = true;
                ds.Info.CreateColInfo(SolTr.Translate("Category"), ds.GetColIndex("PersonProxy.Category"));
                ds.Info.CreateColInfo(SolTr.Translate("Sub-Category"), ds.GetColIndex("PersonProxy.SubCategories"));
                ds.Info.CreateColInfo(SolTr.Translate("First Name"), ds.GetColIndex("Person.FirstName"));
                ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.GetColIndex("Person.Name"));

                // All workflow templates are loaded once, before the row loop, so each
                // sub-category name is found in memory instead of by a query per entry.
                AlfaSql wflSql = new AlfaSql("WorkflowTemplate", "Name,Caption", "Name");
                AlfaDataSet dsWfl = Cntx.GetDataSet(wflSql);

                for (int i = 0; i < ds.Count; i++)
                {
                    //Translate the category
                    string sCategory = ds.GetString(i, "PersonProxy.Category");
                    // The stored cell is replaced only when this result is non-empty. Otherwise
                    // the raw category string stays in the cell.
                    string sTrCategory = Tr.Translate(sCategory);
                    if (sTrCategory != "")
                        ds[i].Values[ds.GetColIndex("PersonProxy.Category")].Set(sTrCategory);

                    AlfaStrArray subCats = ds.GetStrArray(i, "PersonProxy.SubCategories");
                    AlfaStrArray subCatsTr = new AlfaStrArray();
                    // These tests use the raw stored category, not the translated one, so they
                    // still match the enum names. For General or any other category, subCatsTr
                    // stays empty, and the sub-category cell is overwritten with the text of an
                    // empty list.
                    if (sCategory == AlfaPersonProxy.Categories.Assignments.ToString() || sCategory == AlfaPersonProxy.Categories.Monitors.ToString())
                    {
                        subCatsTr = CommonUtil.GetClassTrCaptions(Cntx, subCats);
                    }
                    else if (sCategory == AlfaPersonProxy.Categories.Workflows.ToString())
                    {
                        for (int j = 0; j < subCats.Count; j++)
                        {
                            // A workflow name with no matching template keeps its raw name. Each
                            // sub-category therefore still gives one entry, in its original order.
                            AlfaDataSetRow dsRow = dsWfl.FindRowByValue("Name", subCats[j]);
                            if (dsRow != null)
                            {
                                string caption = dsRow.GetString(dsWfl.GetColIndex("Caption"));
                                caption = Tr.TranslateMM(caption);
                                subCatsTr.Add(caption);
                            }
                            else //in case of messy data
                            {
                                subCatsTr.Add(subCats[j]);
                            }
                        }
                    }
                    // The cell is always overwritten, so sub-categories that are not rewritten
                    // above are replaced as well.
                    ds[i].Values[ds.GetColIndex("PersonProxy.SubCategories")].Set(subCatsTr.ToText());
                }

                anObject.DataSet = ds;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // An action name outside the four cases leaves category at the enum's default
                // value. That value is still written to the new record.
                AlfaPersonProxy.Categories category = default(AlfaPersonProxy.Categories);
                switch (anInfo.Name)
                {
                    case "NewProxy_General":
                        category = AlfaPersonProxy.Categories.General;
                        break;
                    case "NewProxy_Assignments":
                        category = AlfaPersonProxy.Categories.Assignments;
                        break;
                    case "NewProxy_Monitors":
                        category = AlfaPersonProxy.Categories.Monitors;
                        break;
                    case "NewProxy_Workflows":
                        category = AlfaPersonProxy.Categories.Workflows;
                        break;
                }
                Cntx.PutValue(anInfo.Reference, "Category", category.ToString());
                // Uses the person stored by OnGetData. If no data request has run yet, this is
                // AlfaReference.Empty.
                Cntx.PutValue(anInfo.Reference, "Person", person);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
