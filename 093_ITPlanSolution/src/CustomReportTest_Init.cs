/*
 * Prepares a custom report by creating a temporary instance of the ContextClassTmp class and
 * returning it, with a fixed graphic view, to the caller.
 */
using AlfaCore;
using QuanoLix;
using PrideRen;

using MibeNor;

namespace ITPlanSolution
{
	////////////////////////////////////////////////////
	// CustomReportTest_Init
	////////////////////////////////////////////////////
	[AlfaClass("CustomReportHandler")]
	public class CustomReportTest_Init : AlfaExecutable
	{
		public CustomReportTest_Init()
		{
		}

		public void InitCustomReport(
			AlfaReference aBaseRef, AlfaActionInfo anInfo)
		{
			AlfaClass cl = Cntx.ModelSource.FindClassByName("ContextClassTmp");
			// The report runs against a new temporary context instance, not the base reference.
			AlfaInstance context = Cntx.ModelSource.CreateTmpInstance(cl);
			// Both results go back to the caller through anInfo.
			anInfo.Reference = context.Reference;
			anInfo.View = "GraphicView:BRIRITOR_CustomReportTest";
		}
	}
}
