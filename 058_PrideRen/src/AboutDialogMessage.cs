/*
 * Holds the values shown in an about dialog and splits ProductComment into plain text and one
 * link. When the comment contains both the ___las___ and ___lae___ markers, three properties
 * expose the text before the start marker, the text between the markers and the text after the end
 * marker, and a fixed legal-notices target serves as the link. Otherwise the whole comment is the
 * leading text and the link parts are empty.
 */
namespace PrideRen
{
    /// <summary>
    /// Class for the About Message
    /// </summary>
    public class AboutDialogMessage
    {
        public string LogoImage { get; set; } = "";
        public string ConfigName { get; set; } = "";
        public string ProductVersion { get; set; } = "";
        public string ProductComment { get; set; } = "";

        /// <summary>
        /// Example: "See ___las___notices___lae___ here" gives "See " here, "notices" from
        /// ProductCommentLinkName and " here" from ProductCommentPost.
        /// </summary>
        public string ProductCommentPre
        {
            get
            {
                if (ProductComment.Contains("___las___") &&
                    ProductComment.Contains("___lae___"))
                {
                    return ProductComment.Substring(0, ProductComment.IndexOf("___las___"));
                }
                else
                    return ProductComment;
            }
        }

        public string ProductCommentPost
        {
            get
            {
                if (ProductComment.Contains("___las___") &&
                    ProductComment.Contains("___lae___"))
                {
                    // Skips the whole end marker so none of its characters appear in the trailing
                    // text.
                    return ProductComment.Substring(ProductComment.IndexOf("___lae___") + "___lae___".Length);
                }
                else
                    return "";
            }
        }

        public string ProductCommentLinkUrl
        {
            get
            {
                if (ProductComment.Contains("___las___") &&
                    ProductComment.Contains("___lae___"))
                {
                    return "https://docs.example/Legal/Legal_Notices.txt";
                }
                else
                    return "";
            }
        }

        public string ProductCommentLinkName
        {
            get
            {
                if (ProductComment.Contains("___las___") &&
                    ProductComment.Contains("___lae___"))
                {
                    string s = ProductComment;
                    // The end marker is searched only in the text that follows the start marker.
                    s = s.Substring(s.IndexOf("___las___") + "___las___".Length);
                    s = s.Substring(0, s.IndexOf("___lae___"));
                    return s;
                }
                else
                    return "";
            }
        }

        public string PartnersLics { get; set; } = "";


        /// <summary>
        /// Values are stored as given; the comment is split again on every read of the derived
        /// properties.
        /// </summary>
        public AboutDialogMessage(string logoImage, string configName, string productVersion, string productComment, string partnersLics)
        {
            LogoImage = logoImage;
            ConfigName = configName;
            ProductVersion = productVersion;
            ProductComment = productComment;
            PartnersLics = partnersLics;
        }
    }
}
