namespace MibeNor.Model.Configuration.DataSetConfiguration
{
    /// <summary>
    /// Rendering mode of dataset rows
    /// </summary>
    public enum RowRenderingMode
    {
        /// <summary>
        /// Standard is 0 and is therefore the default.
        /// </summary>
        Standard = 0,
        Virtual = 1
    }
}
