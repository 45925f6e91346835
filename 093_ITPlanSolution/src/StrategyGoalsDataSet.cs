/*
 * Manages strategies and goals for an organization unit and year taken from the context object.
 * OnGetData stores the unit and year in fields and builds the structured data set. The create and
 * action handlers reuse those fields, so they depend on a prior load, and CheckObjectValues
 * rejects calls while either value is unset. Deletion removes everything StrategyGoalManager
 * collects from the chosen object. The period actions copy roots or the selection into the
 * following year.
 */
using System;

using AlfaCore;
using QuanoLix;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    /////////////////////////////////////////////////////////
    // Class: StrategyGoalsDataSet

    [AlfaClassAttribute("PresentationObjectHandler")]
    public class StrategyGoalsDataSet : AlfaExecutable
    {
        /// <summary>
        /// Empty and int.MinValue mark values not yet loaded; CheckObjectValues tests for exactly
        /// these.
        /// </summary>
        AlfaReference orgaUnit = AlfaReference.Empty;
        int iYear = int.MinValue;

		public StrategyGoalsDataSet()
		{
		}

        [AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                orgaUnit = Cntx.GetRefValue(anObject.ContextReference, "BASE");
                // The fields are overwritten on every load, so later handlers use the last context
                // loaded.
                iYear = Cntx.GetIntValue(anObject.ContextReference, "Year");
                anObject.DataSet = StrategyGoalManager.CreateStructuredDataSet(Cntx, orgaUnit, iYear);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethodAttribute("PresentationObjectHandler", "OnCreateInstance")]
        public void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                DateTime dtNow = DateTime.Today;
                // The default end is one year after today; CreateStrategy extends it to five.
                DateTime dtEnd = dtNow.AddYears(1);

                AlfaInstance anInstance = Cntx.GetInstance(anInfo.Reference);
                // BaseID holds the new instance's own reference as a string.
                anInstance.PutValue("BaseID", anInfo.Reference.ToString());

                // The unit link and Year are written for any action name; only CreateStrategy and
                // CreateGoal then validate them.
                Cntx.AddRelation(anInstance.Reference, "OrgaUnit", orgaUnit);
                anInstance.PutValue("Year", iYear);

                switch (anInfo.Name)
                {
                    case "CreateStrategy":
                        CheckObjectValues();
                        dtEnd = dtNow.AddYears(5);
                        break;

                    case "CreateGoal":
                        CheckObjectValues();
                        AlfaRefArray selStrategies = anObject.GetSelection();
                        // A goal needs exactly one selected object. Zero or several selections
                        // raise an error, which the catch below shows.
                        if (selStrategies.Count != 1)
                            throw new AlfaSolutionException(SolTr.Translate("You must select one object."));

                        AlfaReference objRef = selStrategies[0];
                        anInstance.PutValue("BelongsTo", objRef.ToString());
                        break;
                }

                // The dates are written for every action, including names not listed in the
                // switch.
                anInstance.PutValue("StartDate", dtNow);
                anInstance.PutValue("EndDate", dtEnd);
                anInstance.PutValue("CREATION_DATE", dtNow);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethodAttribute("PresentationObjectHandler", "OnDeleteInstance")]
        public void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaRefArray selObj = new AlfaRefArray(anInfo.Reference);
                // StrategyGoalManager expands the reference into the set to delete. Each returned
                // reference is deleted in turn, and an exception stops the loop with earlier
                // deletions already done.
                AlfaRefArray allObj = StrategyGoalManager.GetAllObjectsRecursive(Cntx, selObj);

                for (int i = 0; i < allObj.Count; i++)
                {
                    Cntx.DeleteInstance(allObj[i]);
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethodAttribute("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    case "AllToNextPeriod":
                        CheckObjectValues();
                        AlfaRefArray roots = StrategyGoalManager.GetOrgaUnitRoots(Cntx, orgaUnit, iYear);
                        // All roots of the unit for the current year are copied into iYear + 1.
                        StrategyGoalManager.CopyToPeriod(Cntx, roots, iYear + 1);
                        // NextOperation and the message are set only after the copy succeeds.
                        anInfo.NextOperation = ButtonOperation.None;
                        anInfo.Message = SolTr.Translate("Operation has been successfully completed.");
                        break;

                    case "StrategyToNextPeriod":
                        CheckObjectValues();
                        AlfaRefArray selRef = anObject.GetSelection();
                        // Only the selected objects are copied; the selection is passed on without
                        // a count check.
                        StrategyGoalManager.CopyToPeriod(Cntx, selRef, iYear + 1);
                        anInfo.NextOperation = ButtonOperation.None;
                        anInfo.Message = SolTr.Translate("Operation has been successfully completed.");
                        break;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        private void CheckObjectValues()
        {
            if (orgaUnit.IsEmpty || iYear == int.MinValue)
                throw new AlfaSolutionException(SolTr.Translate("You must select an organization and define the time period."));
        }
    }
}
