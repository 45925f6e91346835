/*
 * Ways a rights rule can be executed: exclusive, standard or view.
 */
namespace AlfaCore
{
    public enum RightsRuleExecutionType
    {
        Exclusive,
        Standard,
        View,
    }
}
