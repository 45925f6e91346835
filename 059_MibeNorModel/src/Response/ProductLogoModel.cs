/*
 * Logo settings: big and small logo paths, link target, alt and tooltip text, custom ID and
 * nullable display flags.
 */
namespace MibeNor.Model.Response
{
    public class ProductLogoModel
    {
        public bool? IsSystemLogo { set; get; }
        public bool? IsFixedHeight { set; get; }
        public string BigLogoRelativePath { set; get; }
        public string SmallLogoRelativePath { set; get; }
        public string AnchorHref { set;  get; }
        public bool? NavigateHomeOnClick { set;  get; }
        public string ImageAltText { set; get; }
        public string ToolTipText { set; get; }
        public string CustomId { set; get; }
        /// <summary>
        /// Holds a string, unlike the nullable boolean flags above.
        /// </summary>
        public string IsPartner { set; get; }
    }
}
