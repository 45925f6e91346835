using QuanoLix;

namespace TordaFen.DataQualityRules
{
    /// <summary>
    /// Parameters for a findings query. BaseObjectRef and ViewName may be left null.
    /// </summary>
    public class DataQualityFindingsParameters
    {
        public static DataQualityFindingsParameters Default { get; } = new DataQualityFindingsParameters();
        public TorlafenReference BaseObjectRef { get; set; }
        public string ViewName { get; set; }

    }
}
