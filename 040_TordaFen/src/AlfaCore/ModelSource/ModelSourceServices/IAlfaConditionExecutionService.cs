/*
 * Runs conditions, either a whole array of execution object usages or a single usage, against
 * control values and base and context references, and returns an ErrorState.
 */
using QuanoLix;

namespace AlfaCore.ModelSource.ModelSourceServices
{
    public interface IAlfaConditionExecutionService
    {
        ErrorState ExecuteConditions(ExecutionObjectUseArray array, string anOwner, AlfaNameValueCollection controlValues,
            AlfaReference baseRef, AlfaReference cntxRef, bool bTestMode = false);

        ErrorState ExecuteCondition(AlfaExecObjectUsage usage, string anOwner, AlfaNameValueCollection controlValues,
            AlfaReference baseRef, AlfaReference cntxRef, bool bTestMode = false);
    }
}
