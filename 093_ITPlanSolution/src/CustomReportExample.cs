/*
 * Registers two RPC handlers under "CustomReportHandler". One stores a fixed result string on the
 * RPC object. The other stores the same result and then throws a translated solution exception.
 */
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
    [AlfaClass("CustomReportHandler")]
    public class CustomReportExample : AlfaExecutable
    {
        public CustomReportExample()
        {
            
        }
		[AlfaMethod("CustomReportHandler", "CreateCustomReport")]
        public void CreateCustomReport(AlfaRPCObject anObject)
        {
			anObject.Result = "Job is done!";
        }
		[AlfaMethod("CustomReportHandler", "CreateCustomReportWithError")]
        public void CreateCustomReportWithError(AlfaRPCObject anObject)
        {
			anObject.Result = "Job is done!";
			throw new AlfaSolutionException(SolTr.Translate("An error has occurred for CreateCustomReportWithError."));
        }
    }
}
