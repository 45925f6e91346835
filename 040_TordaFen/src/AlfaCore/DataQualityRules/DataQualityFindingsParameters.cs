/*
 * Carries the base object reference and view name for a data quality findings request, with a
 * shared Default instance whose properties start unset.
 */
using QuanoLix;

namespace AlfaCore.DataQualityRules
{
    public class DataQualityFindingsParameters
    {
        public static DataQualityFindingsParameters Default { get; } = new DataQualityFindingsParameters();
        public AlfaReference BaseObjectRef { get; set; }
        public string ViewName { get; set; }

    }
}
