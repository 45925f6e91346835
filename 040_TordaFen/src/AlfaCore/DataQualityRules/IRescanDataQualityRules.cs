/*
 * Contract for rechecking data quality rules on one object, given its changed properties.
 */
using QuanoLix;

namespace AlfaCore.DataQualityRules
{
    public interface IRescanDataQualityRules
    {
        void RescanDataQualityRules(AlfaReference aRef, AlfaStrArray changedProperties);
    }
}
