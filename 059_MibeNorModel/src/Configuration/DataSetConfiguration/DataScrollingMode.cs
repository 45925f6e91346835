namespace MibeNor.Model.Configuration.DataSetConfiguration
{
    /// <summary>
    /// Scrolling mode of a dataset
    /// </summary>
    public enum DataScrollingMode
    {
        /// <summary>
        /// Standard is 0 and is therefore the default.
        /// </summary>
        Standard = 0,
        Virtual = 1,
        Infinite = 2
    }
}
