/*
 * Lists the contacts for a set of applications, and the way those applications are chosen depends
 * on the class of the object being viewed. Group members, project and demand architecture
 * elements, and organisation units are each handled in their own way. For an organisation unit,
 * the context ReportType decides between applications the unit owns and applications it uses. The
 * data set is cleared first, so if no references are found the view stays empty. Otherwise the
 * inherited CreateReport builds the data set.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class APP_ContactList : MULTIOBJ_Responsibilites
    {
        public APP_ContactList()
        {
        }

        #region PresentationObjectHandler methodes
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                ((PageableDataSetBasedPO)anObject).DataSet = null;
                // The inherited definition has to be read before CreateReport is called.
                base.ReadDefinition(anObject);
                string strClassName = Cntx.GetClassName(anObject.BaseReference);
                AlfaRefArray arRefs = new AlfaRefArray();
                switch (strClassName)
                {
                    case "ApplicationGroup":
                        AlfaRefArray arGroups = new AlfaRefArray(anObject.BaseReference);
                        AlfaSql sql = new AlfaSql("Application", "");
                        // Matches every Application whose ApplicationGroups contain the viewed
                        // group.
                        sql.Where = "ApplicationGroups ContainsOR '" + arGroups.ToCommaString() + "'";
                        arRefs = Cntx.GetDataSet(sql).GetRowsReferences();
                        break;
                    case "Project":
                        AlfaRefArray checkRefs = ProjectManager.GetArchitectureElements(Cntx, anObject.BaseReference);
                        // The architecture elements are filtered with RemoveIfClass for the
                        // Application class before they are used.
                        checkRefs.RemoveIfClass(Cntx.GetClassId("Application"));
                        arRefs = checkRefs;
                        break;
                    case "Demand":
                        AlfaRefArray checkRefDemands = DemandManager.GetArchitectureElements(Cntx, anObject.BaseReference);
                        checkRefDemands.RemoveIfClass(Cntx.GetClassId("Application"));
                        arRefs = checkRefDemands;
                        break;
                    case "OrgaUnit":
                        // If the ReportType matches neither case, arRefs stays empty and the
                        // method returns with no data.
                        switch (Cntx.GetStrValue(anObject.ContextReference, "ReportType"))
                        {
                            case "Own Applications":
                                sql = new AlfaSql("Application", "");
                                sql.Join = "INNERJOIN ICTObject ON Application.ICTObject = ICTObject.REFSTR";
                                // Owned applications are found through the Owner field of their
                                // linked ICTObject.
                                sql.Where = "ICTObject.Owner CONTAINS '" + anObject.BaseReference + "'";
                                arRefs = Cntx.GetDataSet(sql).GetRowsReferences();
                                break;
                            case "Consumed Applications":
                                sql = new AlfaSql("BusinessSupport", "Object");
                                sql.Where = "YObject Contains '" + anObject.BaseReference + "'";
                                AlfaRefArray refOfSheets = Cntx.GetDataSet(sql).GetColumnRefArray("Object");
                                // Consumed applications combine BusinessSupport entries that point
                                // at the unit with the unit's UsedApplications list, and
                                // duplicates are removed.
                                refOfSheets.Add(Cntx.GetRefArrayValue(anObject.BaseReference, "UsedApplications"));
                                refOfSheets.RemoveDuplications();
                                arRefs = refOfSheets;
                                break;
                        }
                        break;
                }
                // This covers classes not listed above and queries that found nothing; the DataSet
                // keeps the null set at the start.
                if (arRefs.Count == 0)
                {
                    return;
                }
                ((PageableDataSetBasedPO)anObject).DataSet = CreateReport(arRefs);
            }
            catch (Exception Ex)
            {
                anObject.ErrorState.Set(Ex);
            }
        }
        #endregion
    }
}
