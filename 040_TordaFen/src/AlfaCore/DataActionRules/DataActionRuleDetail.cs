using QuanoLix;

namespace AlfaCore.DataActionRules
{
    /// <summary>
    /// One row of DATAACTIONRULEDETAIL: an action of a rule and its place in the rule's order.
    /// </summary>
    public class DataActionRuleDetail
    {
        public AlfaReference RuleRef { get; set; }

        public AlfaReference ActionRef { get; set; }

        public int ExecutionOrder { get; set; }
    }
}
