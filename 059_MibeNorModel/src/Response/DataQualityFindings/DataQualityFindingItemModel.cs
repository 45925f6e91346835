/*
 * Control model tagged DataQualityFindingItem describing one finding: rule name and severity,
 * background color, icon, text and a resolution.
 */
using MibeNor.Model.Response.DataQualityFindings;

namespace MibeNor.Model.Response.DataQualityFindings
{
    public class DataQualityFindingItemModel : AlfaControlModelBase
    {
        public DataQualityFindingItemModel()
        {
            controlModelType = "DataQualityFindingItem";
        }

        public string RuleName { get; set; }
        public string RuleSeverity { set; get; }
        public string BgColor { get; set; }
        public IconModel Icon { set; get; }
        public string ContentText { set; get; }
        /// <summary>
        /// Not initialized, so it stays null until a resolution is assigned.
        /// </summary>
        public DataQualityFindingResolution Resolution { set; get; }
    }
}
