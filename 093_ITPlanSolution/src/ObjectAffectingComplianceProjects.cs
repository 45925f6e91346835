/*
 * Lists the compliance control set instances that cover the shown object, one row per instance,
 * with its control set, domain, dates, status and responsible user. OnGetData first checks the
 * object's class against the compliance manager's allowed classes and shows only a message column
 * if it is not allowed. Otherwise it joins the object's control table rows to their instances,
 * filtered by the user's mandates, and resolves names through two lookup data sets.
 * OnBeforeNavigate stores the shown object in a global variable before navigation proceeds.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using ITPlanSolution;
using System;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ObjectAffectingComplianceProjects : ObjectRelationDataSet
    {
        /// <summary>
        /// Both fields are filled on the first OnGetData and reused afterwards, so the class name
        /// is resolved once per handler instance.
        /// </summary>
        private ComplianceManager man;
        private string aClassName = "";

        public ObjectAffectingComplianceProjects()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                if (aClassName == "")
                    aClassName = Cntx.GetClassName(((AlfaPresentationObject)anObject).BaseReference);
                if (man == null)
                    man = SolutionFactory.CreateComplianceManager(Cntx);

                if (!man.ComplianceClasses.Contains(aClassName))  // not authorised as an object for the compliance management functionality
                {
                    // The message goes into the caption of the only column of a data set with no
                    // rows, so it appears as the header.
                    AlfaDataSet ds = Cntx.CreateDataSet("", "");
                    ds.AddColumn("Name", AlfaValueType.String, false);
                    string secondRow = String.Format(SolTr.Translate("'{0}' is not allowed for the Compliance Management functionality."), aClassName);
                    ds.Info = new AlfaDataSetInfo();
                    ds.Info.CreateColInfo(secondRow, 0);
                    ((PageableDataSetBasedPO)anObject).DataSet = ds;
                    return;
                }

                // All control sets and domains are loaded up front, sorted by name, so each
                // instance's references can be resolved with FindRowByReference without further
                // queries.
                AlfaSql aql = new AlfaSql("ComplianceControlSet", "Name", "Name");
                AlfaDataSet ccsDs = Cntx.GetDataSet(aql);
                aql = new AlfaSql("ComplianceDomain", "Name", "Name");
                AlfaDataSet cdDs = Cntx.GetDataSet(aql);

                aql = new AlfaSql("ComplianceControlTable", "ComplianceControlTable.Control,ComplianceControlTable.CSInstance,ComplianceControlSetInstance.Name,ComplianceControlSetInstance.ControlSet,ComplianceControlSetInstance.Domain,ComplianceControlSetInstance.StartDate,ComplianceControlSetInstance.EndDate,ComplianceControlSetInstance.Status,ComplianceControlSetInstance.ResponsibleUser", "");
                // The inner join drops control table rows whose instance does not exist.
                aql.Join = "INNERJOIN ComplianceControlSetInstance ON ComplianceControlSetInstance.RefStr = ComplianceControlTable.CSInstance";
                aql.Where = "ComplianceControlTable.Object CONTAINS " + ((AlfaPresentationObject)anObject).BaseReference.ToSqlString();
                // The mandate mask restricts the result to instances the current user may see.
                aql.Mandates = Cntx.GetCurrentUser().MandateMask;
                AlfaDataSet masterDs = Cntx.GetDataSet(aql);
                AlfaDataSet resultDs = Cntx.CreateDataSet("", "");
                // Every column except the two dates holds display text. The instance reference
                // itself goes into each row's Reference.
                resultDs.AddColumn("CSInstance", AlfaValueType.String, true);
                resultDs.AddColumn("CSet", AlfaValueType.String, true);
                resultDs.AddColumn("Domain", AlfaValueType.String, true);
                resultDs.AddColumn("StartDate", AlfaValueType.Date, true);
                resultDs.AddColumn("EndDate", AlfaValueType.Date, true);
                resultDs.AddColumn("Status", AlfaValueType.String, true);
                resultDs.AddColumn("Responsible", AlfaValueType.String, true);

                resultDs.Info = new AlfaDataSetInfo();
                resultDs.Info.CreateColInfo(CommonUtil.GetClassTrCaption(Cntx, "ComplianceControlSetInstance"), resultDs.GetColIndex("CSInstance"));
                resultDs.Info.CreateColInfo(CommonUtil.GetClassTrCaption(Cntx, "ComplianceControlSet"), resultDs.GetColIndex("CSet"));
                resultDs.Info.CreateColInfo(CommonUtil.GetClassTrCaption(Cntx, "ComplianceDomain"), resultDs.GetColIndex("Domain"));
                resultDs.Info.CreateColInfo(CommonUtil.GetPropTrCaption(Cntx, "ComplianceControlSetInstance", "StartDate"), resultDs.GetColIndex("StartDate"));
                resultDs.Info.CreateColInfo(CommonUtil.GetPropTrCaption(Cntx, "ComplianceControlSetInstance", "EndDate"), resultDs.GetColIndex("EndDate"));
                resultDs.Info.CreateColInfo(CommonUtil.GetPropTrCaption(Cntx, "ComplianceControlSetInstance", "Status"), resultDs.GetColIndex("Status"));
                resultDs.Info.CreateColInfo(SolTr.Translate("Responsible"), resultDs.GetColIndex("Responsible"));

                var addedInstances = new AlfaRefArray();
                // An object may appear in several control table rows of the same instance; only
                // the first row per instance fills the result. For example, rows for instances X,
                // X, Y give two result rows, with X filled from the first row.
                for (int i = 0; i < masterDs.Count; i++)
                {
                    AlfaReference instRef = masterDs.GetReference(i, "ComplianceControlTable.CSInstance");
                    if (!addedInstances.Contains(instRef))
                    {
                        addedInstances.Add(instRef);
                        AlfaDataSetRow newRow = resultDs.AddEmptyRow();
                        newRow.Reference = masterDs.GetReference(i, "ComplianceControlTable.CSInstance");
                        newRow.Values[resultDs.GetColIndex("CSInstance")].Set(masterDs.GetString(i, "ComplianceControlSetInstance.Name"));
                        AlfaReference cSetref = masterDs.GetReference(i, "ComplianceControlSetInstance.ControlSet");
                        AlfaDataSetRow findResult = ccsDs.Rows.FindRowByReference(cSetref);
                        // A control set reference that is not found in ccsDs leaves CSet empty.
                        if (findResult != null)
                            newRow.Values[resultDs.GetColIndex("CSet")].Set(findResult.GetString(ccsDs.GetColIndex("Name"), true));
                        AlfaReference cDomRef = masterDs.GetReference(i, "ComplianceControlSetInstance.Domain");
                        // Domain is optional; an empty reference or an unknown domain leaves the
                        // column blank.
                        if (!cDomRef.IsEmpty)
                        {
                            AlfaDataSetRow dom = cdDs.Rows.FindRowByReference(cDomRef);
                            if (dom != null)
                                newRow.Values[resultDs.GetColIndex("Domain")].Set(dom.GetString(cdDs.GetColIndex("Name"), true));
                        }
                        // The dates are read as strings and set into the Date columns.
                        newRow.Values[resultDs.GetColIndex("StartDate")].Set(masterDs.GetString(i, "ComplianceControlSetInstance.StartDate"));
                        newRow.Values[resultDs.GetColIndex("EndDate")].Set(masterDs.GetString(i, "ComplianceControlSetInstance.EndDate"));
                        newRow.Values[resultDs.GetColIndex("Status")].Set(masterDs.GetValue(i, "ComplianceControlSetInstance.Status"));
                        AlfaReference responsibleRef = masterDs.GetReference(i, "ComplianceControlSetInstance.ResponsibleUser");
                        if (!responsibleRef.IsEmpty)
                        {
                            // The column shows the responsible user's instance image text.
                            string imageString = Cntx.GetInstanceImage(responsibleRef);
                            newRow.Values[resultDs.GetColIndex("Responsible")].Set(imageString);
                        }
                    }
                }
                ((PageableDataSetBasedPO)anObject).DataSet = resultDs;
            }
            catch (Exception e)
            {
                ((AlfaPresentationObject)anObject).ErrorState.SetError(e.Message);
            }
        }

        /// <summary>
        /// Runs before navigation and registers the shown object's reference as the global variable
        /// CurrentObject through ComplianceManager.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public virtual void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                ComplianceManager.AddGlobalVar(Cntx, "CurrentObject", anObject.BaseReference);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }
    }
}
