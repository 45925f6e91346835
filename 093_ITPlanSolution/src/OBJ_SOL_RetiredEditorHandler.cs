/*
 * Keeps end dates consistent when a solution object's editor is confirmed in a project.
 * OnEnterView records the object's EndDate. OnExitView branches on class name. Business supports
 * and information flows are checked against the end dates of related objects, and a mismatch
 * throws an exception that ends up in the view's error state. Applications and components instead
 * push their new end date down to related business supports and information flows in the same
 * project. Nothing happens when the view is cancelled, already in error, or the object has no
 * Project.
 */
using System;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using ObdaLix;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class OBJ_SOL_RetiredEditorHandler : AlfaExecutable
    {
        /// <summary>
        /// EndDate of the edited object as read when the view opens; MinValue until then.
        /// </summary>
        private DateTime oldEndDate = DateTime.MinValue;

        public OBJ_SOL_RetiredEditorHandler()
        { }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                oldEndDate = Cntx.GetDateTimeValue(aView.BaseReference, "EndDate");
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            if (bRes == false)
            {
                return;
            }

            // An error already present in the view is left as it is, and no validation or
            // cascading is done.
            if (aView.ErrorState.IsError == true)
                return;

            try
            {
                AlfaReference prjRef = Cntx.GetRefValue(aView.BaseReference, "Project");
                // Only objects attached to a project are checked or cascaded.
                if (prjRef.IsEmpty)
                {
                    return;
                }
                DateTime newEndDate = Cntx.GetDateTimeValue(aView.BaseReference, "EndDate");
                string className = Cntx.GetClassName(aView.BaseReference);
                switch (className)
                {
                    case "SolutionBusinessSupport":
                        AlfaReference obj = Cntx.GetRefValue(aView.BaseReference, "Object");
                        if (!obj.IsEmpty)
                        {
                            DateTime objEndDate = Cntx.GetDateTimeValue(obj, "EndDate");
                            // A MinValue end date on the object counts as open-ended. Otherwise
                            // the support must not outlive the object: an object ending in March
                            // with a support ending in June throws.
                            if (objEndDate != DateTime.MinValue && objEndDate < newEndDate)
                            {
                                throw new AlfaSolutionException(string.Format(SolTr.Translate("The end date of the object do not correspond to the end dates of the application {0}."), objEndDate.ToShortDateString()));
                            }
                        }
                        break;
                    case "SolutionInformationFlow":
                        // The user setting ValidateIFlowDates switches this check off.
                        if (!Cntx.ModelSource.User.UserSettings.ValidateIFlowDates)
                        {
                            break;
                        }
                        AlfaReference fromOwner = Cntx.GetRefValue(aView.BaseReference, "FromOwner");
                        AlfaReference toOwner = Cntx.GetRefValue(aView.BaseReference, "ToOwner");
                        // Non-solution owners are replaced by their solution alias in this project
                        // when one exists.
                        fromOwner = GetComparingOwner(fromOwner, prjRef);
                        toOwner = GetComparingOwner(toOwner, prjRef);
                        if (fromOwner.IsEmpty || toOwner.IsEmpty)
                        {
                            break;
                        }
                        AlfaRefArray refs = new AlfaRefArray
                        {
                            fromOwner,
                            toOwner
                        };
                        AlfaDataSet retEndDatesDs = Cntx.GetTransactionalDataSet(refs, "EndDate", "");
                        // Both owners must come back from the query; any other row count throws.
                        if (retEndDatesDs.Count != 2)
                        {
                            throw new AlfaSolutionException(SolTr.Translate("The source object or target object does not exist."));
                        }

                        DateTime fromOwnerEndDate = retEndDatesDs.GetDate(0, "EndDate");
                        DateTime toOwnerEndDate = retEndDatesDs.GetDate(1, "EndDate");
                        // The flow passes if either owner has no end date, or if it ends no later
                        // than both owners (&& binds before ||). For example, owners ending in
                        // June and September with a flow ending in July throws, because July is
                        // after June.
                        if (fromOwnerEndDate == DateTime.MinValue || toOwnerEndDate == DateTime.MinValue || newEndDate <= fromOwnerEndDate && newEndDate <= toOwnerEndDate)
                        {
                            break;
                        }

                        throw new AlfaSolutionException(SolTr.Translate("The end date of the information flow does not correspond to the end date of the source/target object. ")
                            + SolTr.Translate("To disable the validation of information flows, change the Validate Information Flow Dates attribute in your user settings."));
                    case "SolutionComponent":
                        {
                            UpdateInformationFlows(aView.BaseReference, prjRef, newEndDate);
                            break;
                        }
                    case "SolutionApplication":
                        {
                            UpdateBusinessSupports(aView.BaseReference, prjRef, newEndDate);
                            UpdateInformationFlows(aView.BaseReference, prjRef, newEndDate);
                            break;
                        }
                }
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc);
            }
        }
        /// <summary>
        /// Finds the project's information flows whose FromOwner or ToOwner is the solution object
        /// or its Base object, and caps their EndDate at the new date. For a new end in June, a
        /// flow ending in August or with no end date is set to June, and one ending in April is
        /// kept. A cleared new end date (MinValue) changes nothing.
        /// </summary>
        private void UpdateInformationFlows(AlfaReference aSolObjRef, AlfaReference aPrjRef, DateTime aNewEndDate)
        {
            AlfaReference aliasOwner = Cntx.GetRefValue(aSolObjRef, "Base");

            AlfaSql sql = new AlfaSql("SolutionInformationFlow", "EndDate", "");
            // The filter is written in prefix form: Project matches AND any one of the four owner
            // conditions.
            sql.Where = "(AND Project Contains " + aPrjRef.ToSqlString();
            sql.Where += " (OR FromOwner Contains " + aSolObjRef.ToSqlString() + " ToOwner Contains " + aSolObjRef.ToSqlString();
            sql.Where += " FromOwner Contains " + aliasOwner.ToSqlString() + " ToOwner Contains " + aliasOwner.ToSqlString() + ") )";

            AlfaDataSet retIFDs = Cntx.GetDataSet(sql);
            if (AlfaDataSet.IsNullOrEmpty(retIFDs))
            {
                return;
            }
            for (int i = 0; i < retIFDs.Count; i++)
            {
                DateTime endDate = retIFDs.GetDate(i, "EndDate");
                if (aNewEndDate != DateTime.MinValue && (endDate == DateTime.MinValue || endDate > aNewEndDate))
                {
                    AlfaInstance inst = Cntx.GetInstanceForUpdate(retIFDs[i].Reference);
                    inst.PutValue("EndDate", aNewEndDate);
                }
            }
        }
        /// <summary>
        /// Applies the same capping rule as UpdateInformationFlows to the project's business
        /// supports whose Object is the application.
        /// </summary>
        private void UpdateBusinessSupports(AlfaReference aBaseRef, AlfaReference aPrjRef, DateTime aNewEndDate)
        {
            AlfaSql sql = new AlfaSql("SolutionBusinessSupport", "EndDate", "");
            sql.Where = "(AND  Project Contains " + aPrjRef.ToSqlString() + " Object Contains " + aBaseRef.ToSqlString() + " )";
            AlfaDataSet retBSs = Cntx.GetDataSet(sql);
            if (AlfaDataSet.IsNullOrEmpty(retBSs))
            {
                return;
            }
            for (int i = 0; i < retBSs.Count; i++)
            {
                DateTime endDate = retBSs.GetDate(i, "EndDate");
                if (aNewEndDate != DateTime.MinValue && (endDate == DateTime.MinValue || endDate > aNewEndDate))
                {
                    AlfaInstance inst = Cntx.GetInstanceForUpdate(retBSs[i].Reference);
                    inst.PutValue("EndDate", aNewEndDate);
                }
            }
        }
        /// <summary>
        /// Returns the owner itself when its class is a solution class. Otherwise it looks up a
        /// SolutionComponent (for class "Component") or a SolutionApplication (any other class) in
        /// the project with that Base and Deleted = 1. It returns the first match, or the owner
        /// itself when none is found.
        /// </summary>
        private AlfaReference GetComparingOwner(AlfaReference anOwnerRef, AlfaReference aPrjRef)
        {
            string ownerClass = Cntx.GetClassName(anOwnerRef);
            if (ArchitecturePlanManager.IsSolutionClass(ownerClass) == true)
            {
                return anOwnerRef;
            }
            string aliasClassName = "SolutionApplication";
            if (ownerClass == "Component")
            {
                aliasClassName = "SolutionComponent";
            }
            AlfaSql sql = new AlfaSql(aliasClassName);
            sql.Where = "(AND Project Contains " + aPrjRef.ToSqlString() + " Base Contains " + anOwnerRef.ToSqlString() + " Deleted = 1 )";
            AlfaDataSet retDS = Cntx.GetDataSet(sql);
            if (!AlfaDataSet.IsNullOrEmpty(retDS))
            {
                return retDS[0].Reference;
            }
            return anOwnerRef;
        }
    }

}
