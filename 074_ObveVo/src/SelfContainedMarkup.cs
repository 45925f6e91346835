namespace ObveVo
{
    using System.Collections.Generic;

    /// <summary>
    /// Plain data holder with no validation, so MarkupContent and ReferencedResourceFiles may be
    /// null until a producer such as GetFusionChartsSvg sets them.
    /// </summary>
    public class SelfContainedMarkup
    {
        /// <summary>
        /// Contains all the  html markup needed for displaying fusion chart (for instance)
        /// </summary>
        public string MarkupContent { get; set; }

        /// <summary>
        /// Contains all the binaries markups is depending upon, such as icons, images, flash, etc.
        /// </summary>
        public List<string> ReferencedResourceFiles { get; set; }

    }
}
