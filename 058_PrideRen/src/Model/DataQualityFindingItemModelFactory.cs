namespace PrideRen.Model
{
    /// <summary>
    /// Factory of the models of data quality finding items. The presentation manager resolves it
    /// from the services before it handles a data quality finding event (which navigates to the
    /// finding's item), so the event fails early when the factory is not registered; no member
    /// of it is called yet.
    /// </summary>
    public class DataQualityFindingItemModelFactory
    {
    }
}
