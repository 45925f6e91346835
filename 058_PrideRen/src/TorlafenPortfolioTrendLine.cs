/*
 * Connector line holding its start and end portfolio items, which JSON serialization skips.
 */
namespace PrideRen
{
    public class AlfaPortfolioTrendLine : AlfaSvgConnectorLineDef
    {
        [Newtonsoft.Json.JsonIgnore]
        public AlfaPortfolioItem StartItem { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public AlfaPortfolioItem EndItem { get; set; }
    }
}
