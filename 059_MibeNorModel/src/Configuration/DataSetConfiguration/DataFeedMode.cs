namespace MibeNor.Model.Configuration.DataSetConfiguration
{
    /// <summary>
    /// Data load strategy of a dataset
    /// </summary>
    public enum DataFeedMode
    {
        /// <summary>
        /// No member has the value 1, so a 1 read from configuration has no name.
        /// </summary>
        Immediate = 0,
        OnDemand = 2,
        Server = 3,
        JsonHttpClient = 4,
        Client = 5,
    }
}
