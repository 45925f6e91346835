/*
 * Holds two data quality finding constants: a per-view item cap and a method-type name.
 */
using QuanoLix;

namespace AlfaCore.DataQualityRules
{
    public class DataQualityFindingModelDefinition
    {
        public const int MAX_ITEMS_COUNT_PER_VIEW = 6;

        public const string CODEBEHIND_ACTION_METHODTYPE = "OnExecuteAction";
    }
}
