/*
 * Returns the indicator visualization stored under a key.
 */
using QuanoLix;

namespace AlfaCore.ModelSource.ModelSourceServices
{
    public interface IIndicatorVisualizationService
    {
        IndicatorVisualization GetIndicatorVisualization(string aKey);
    }
}
