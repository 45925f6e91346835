using QuanoLix;
using System.Collections.Generic;

namespace AlfaCore.DataActionRules
{
    /// <summary>
    /// The data actions to run for one object, collected while editing and run when the
    /// transaction ends (see DataActionRulesManager.ExecuteDataActionRules).
    /// </summary>
    public class DataActionRulesExecutionInfo
    {
        public List<DataAction> DataActions { get; set; } = new List<DataAction>();

        public AlfaReference BaseObject { get; set; }
    }
}
