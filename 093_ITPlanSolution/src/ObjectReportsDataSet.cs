/*
 * Restricts the report selector for an object to reports tied to that object's class. It derives
 * from SRCH_Reports and sets the inherited object-reports flag in its constructor. OnGetSelector
 * builds a prefix-style AND/OR condition on APPLYTOCLASS and TYPE and registers it for the
 * ALFA_REPORT class.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ObjectReportsDataSet : SRCH_Reports
    {
        public ObjectReportsDataSet() : base()
        {
            // Set in the constructor, so the flag already holds when any handler runs.
            bObjectReports = true;
        }
        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // If the base object cannot be found, the selector gets no condition and the error
                // is recorded instead.
                AlfaInstance instance = Cntx.GetInstance(anObject.BaseReference);
                if (instance == null)
                    throw new AlfaSolutionException(SolTr.Translate("The object cannot be found."));

                string className = instance.ClassAndStereotypeName;
                string sStereotype = "";

                // Decrustify the class name (no stereotype, no tag)
                string sClassName = AlfaClass.ParseClassName(className, ref sStereotype);

                // Condition for the report selector - can be applied to all reports or to a specific class/stereotype
                string sWhere = "";
                // Without a stereotype only the plain class name is matched; with one, both the
                // full name and the plain name parsed from it match, so reports registered for the
                // plain class also apply.
                if (sStereotype == "")
                    sWhere = "(AND APPLYTOCLASS = '" + sClassName +
                             "' (OR " + "TYPE = '" + AlfaReport.Types.Custom.ToString() + "' TYPE = '" + AlfaReport.Types.Custom.ToString() + "' TYPE = '" + AlfaReport.Types.Custom.ToString() + "' TYPE = '" + AlfaReport.Types.Custom.ToString() + "' TYPE = '" + AlfaReport.Types.Custom.ToString() + "'))";
                else
                    sWhere = "(AND (OR APPLYTOCLASS = '" + className + "' APPLYTOCLASS = '" + sClassName +
                             "') (OR " + "TYPE = '" + AlfaReport.Types.Custom.ToString() + "' TYPE = '" + AlfaReport.Types.Custom.ToString() + "' TYPE = '" + AlfaReport.Types.Custom.ToString() + "' TYPE = '" + AlfaReport.Types.Custom.ToString() + "' TYPE = '" + AlfaReport.Types.Custom.ToString() + "'))";

                anInfo.SelectorInfo.AddClassSql("ALFA_REPORT", sWhere);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }       
	}
}
