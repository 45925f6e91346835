namespace PrideRen
{
    /// <summary>
    /// Fixed texts of the SVG markup.
    /// </summary>
    public static class AlfaSvgMessageResources
    {
        /// <summary>
        /// Appended to "xmlns:svg" to name the attribute that binds the svg: prefix of the inline
        /// svg:svg element; inferred from AlfaSvgBusinessGraphic.HtmlHeaderSupportForInlineSvg, where
        /// the attribute must read xmlns:svg='http://www.w3.org/2000/svg', so nothing is appended.
        /// </summary>
        public const string SVGNS_PREFFIX = "";
    }
}
