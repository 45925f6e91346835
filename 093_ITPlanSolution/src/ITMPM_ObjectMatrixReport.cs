/*
 * Report matrix over a set of base objects: CreateObjectMap builds a temporary master map from the
 * objects ReportUtility collects for the base reference, passing the ShowBaseItemOnly flag read in
 * OnGetData and the control parameters. Drawing, layout and actions come from ITMPM_MatrixReport.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class ITMPM_ObjectMatrixReport : ITMPM_MatrixReport
	{
		public ITMPM_ObjectMatrixReport()
			: base()
		{
		}

		#region Property OnGetData

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaMatrix anObject)
		{
            bShowBaseItemOnly = Cntx.GetBoolValue(anObject.ContextReference, "ShowBaseItemOnly");
            base.OnGetData(anObject);
		}

        protected override ITMap CreateObjectMap(AlfaPresentationObject anObject)
        {
            ReportBaseObjectsInfo oinfo = ReportUtility.GetReportBaseObjectsInfo(Cntx, anObject, anObject.BaseReference);

            string parameters = anObject.ControlParameters;
            ITMasterMap result = ITMasterMap.CreateTmpMapFromObjects(Cntx, anObject.ContextReference, oinfo.Refs, oinfo.ClassName, bShowBaseItemOnly, parameters);
            // A null map makes OnGetData stop with an empty matrix; otherwise the same
            // consolidation rule as the base report applies, and notepad is turned off.
            if (result == null)
                return null;

            if (result.AppConsolidation || result.ICTConsolidation || result.JoinItems)
            {
                result.ShowTimeInfo = false;
                result.ShowServices = false;
            }

            result.ShowNotepad = false;

            return result;
        }

        #endregion
    }
}
