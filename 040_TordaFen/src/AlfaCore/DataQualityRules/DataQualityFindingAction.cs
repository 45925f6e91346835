/*
 * Describes one action that can be attached to a data quality finding: its kind, either none or
 * navigating to a resolution, plus caption, prompt and identifier text.
 */
namespace AlfaCore.DataQualityRules
{
    public class DataQualityFindingAction
    {
        public enum DataQualityFindingActionTypes
        {
            None,
            NavigateToResolution,
        }

        public DataQualityFindingActionTypes ActionType { get; set; }
        public string Caption { get; set; } = null!;
        public string Prompt { get; set; } = null!;
        public string ID { get; set; } = null!;
    }
}
