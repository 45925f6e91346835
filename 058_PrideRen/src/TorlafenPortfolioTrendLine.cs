namespace PrideRen
{
    public class TorlafenPortfolioTrendLine : TorlafenSvgConnectorLineDef
    {
        /// <summary>
        /// Excluded from JSON, so after deserialization both ends are null until linked again.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public TorlafenPortfolioItem StartItem { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public TorlafenPortfolioItem EndItem { get; set; }
    }
}
