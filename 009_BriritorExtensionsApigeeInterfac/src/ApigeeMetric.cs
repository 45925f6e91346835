using QuanoLix;

namespace Briritor.Extensions.ApigeeInterface
{
    /// <summary>
    /// A statistics metric with the functions (sum, avg, ...) that may be applied to it.
    /// </summary>
    public class ApigeeMetric
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public AlfaStrArray Functions { get; set; }
    }
}
