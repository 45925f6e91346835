/*
 * Reuses the current-step event listing, but resolves the step as the PreviousStep of the base
 * step, so the events of its predecessor are shown.
 */
using AlfaCore;
using QuanoLix;
using ZendeLin;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
	/// <summary>
	/// Summary description for WF_PreviousStepEvents.
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class WF_PreviousStepEvents : WF_CurrentStepEvents
	{
		public WF_PreviousStepEvents()
			: base()
		{
		}
		public override AlfaReference GetStepReference(AlfaPresentationObject anObject)
		{
			AlfaSelectSql asql = new AlfaSelectSql("WorkflowStep", anObject.BaseReference, "PreviousStep");
			AlfaDataSet ds = Cntx.GetDataSet(asql);
			// Takes PreviousStep from the first row. When no row is found, Empty is returned and
			// the base class shows nothing.
			if (ds.Count > 0)
				return ds.GetReference(0, "PreviousStep");
			return AlfaReference.Empty;
		}
	}
}
