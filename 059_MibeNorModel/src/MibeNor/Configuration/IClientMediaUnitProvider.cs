namespace MibeNor.Configuration
{
    /// <summary>
    /// Converts media unit values into CSS size strings.
    /// </summary>
    public interface IClientMediaUnitProvider
    {
        /// <summary>
        /// Returns a CSS size value for a number of media size unit items
        /// </summary>
        /// <param name="units">Identifies a value which embodies the selected media unit scaling value as a fraction of the scale = 1 value</param>
        /// <returns></returns>
        string GetCssUnits(double units);
    }
}
