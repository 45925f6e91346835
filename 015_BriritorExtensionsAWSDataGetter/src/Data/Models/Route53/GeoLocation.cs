/*
 * A plain holder for a record's continent, country and subdivision codes, each null until
 * assigned.
 */
namespace Briritor.Extensions.AWSDataGetter.Data.Models.Route53
{
    public class GeoLocation
    {
        public string ContinentCode { get; set; }
        public string CountryCode { get; set; }
        public string SubdivisionCode { get; set; }
        // Constructor
        public GeoLocation() { }
    }
}
