namespace AlfaCore.Licensing
{
    /// <summary>
    /// The consumption of a licence policy in one period, as the policy's consumption query
    /// reports it.
    /// </summary>
    public class AlfaLicenseUsageBreakups
    {
        public string Period { get; set; } = string.Empty;
        public int ConsumedCount { get; set; }
    }
}
