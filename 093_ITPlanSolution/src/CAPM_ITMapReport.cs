/*
 * Shows a business support matrix for the capabilities in Globals["Capabilities"], built on
 * ITMPM_MatrixReport. OnGetData computes a CapabilityUsage with functions and business support and
 * hands over to the base only when business support rows exist. CreateObjectMap reads that usage
 * field, so it relies on OnGetData having set it before base.OnGetData runs.
 */
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class CAPM_ITMapReport : ITMPM_MatrixReport
	{
		private CapabilityUsage usage;

		public CAPM_ITMapReport()
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaMatrix anObject)
		{
			AlfaRefArray capRefs = (AlfaRefArray)anObject.Globals["Capabilities"];
			if (capRefs == null)
			{
				return;
			}
            usage = new CapabilityUsage(Cntx);
            usage.ConsiderFunctions = true;
			usage.ConsiderBusinessSupport = true;
            usage.Create(capRefs);

			// With no business support rows the base OnGetData is skipped and the matrix is not
			// filled.
			if (usage.BusinessSupportDataSet == null || usage.BusinessSupportDataSet.Count == 0)
			{
				return;
			}
			base.OnGetData(anObject);
		}

		protected override ITMap CreateObjectMap(AlfaPresentationObject anObject)
		{
			AlfaRefArray xRefs = new AlfaRefArray();
			AlfaRefArray yRefs = new AlfaRefArray();
			// The X and Y objects of all business support rows become the axes of a temporary
			// capability map.
			for (int i = 0; i < usage.BusinessSupportDataSet.Count; i++)
			{
				xRefs.Adjoin(usage.BusinessSupportDataSet.GetReference(i, "XObject"));
				yRefs.Adjoin(usage.BusinessSupportDataSet.GetReference(i, "YObject"));
			}
			ITMasterMap capMap = ITMasterMap.CreateCapabilityTmpMap(Cntx, anObject.ContextReference, xRefs, yRefs);
			if (capMap == null)
			{
				return null;
			}
			// When any consolidation or item joining is set, time info and services are hidden on
			// the map.
			if (capMap.AppConsolidation || capMap.ICTConsolidation || capMap.JoinItems)
			{
				capMap.ShowTimeInfo = false;
				capMap.ShowServices = false;
			}
			return capMap;
		}
	}
}
