using QuanoLix;

namespace AlfaCore.DataActionRules
{
    /// <summary>
    /// One instance of the DataAction class: a SQL statement or an event template run for an
    /// object, when its qualifying query (if any) succeeds.
    /// </summary>
    public class DataAction
    {
        public AlfaReference Reference { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public DataActionType Type { get; set; }

        public string QueryDefinition { get; set; }

        public string EventTemplate { get; set; }

        public string QualifyingQuery { get; set; }

        public bool IsAsynchronous { get; set; }

        /// <summary>
        /// The rule detail (DataActionRuleDetail instance) through which the action was loaded;
        /// set only when the action was read for a rule.
        /// </summary>
        public AlfaReference RuleDetailRef { get; set; }

        public override string ToString()
        {
            return Name ?? string.Empty;
        }
    }
}
