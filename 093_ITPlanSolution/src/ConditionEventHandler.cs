/*
 * Evaluates a condition template by turning the condition's result type into an ErrorState: a
 * Negative result type gives an error carrying the condition's message, and any other gives an
 * info entry with no text.
 */
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution;

[AlfaClass("ConditionTemplate")]
public class ConditionEventHandler : AlfaExecutable
{
    [AlfaMethod("ConditionTemplate", "OnExecute")]
    public ErrorState OnExecute(AlfaConditionEventArg arg)
    {
        AlfaConditionDef condition = arg.Condition;
        ErrorState state = new ErrorState();

        bool satisfied = false;

        if ((satisfied == false && condition.ResultType == AlfaConditionDef.ResultTypes.Negative) ||
            (satisfied == true && condition.ResultType == AlfaConditionDef.ResultTypes.Negative))
        {
            state.SetError(condition.Message);
        }
        else
        {
            state.SetInfo(""); //->no error message
        }

        return state;
    }
}
