/*
 * A picture definition for widgets that adds no fields of its own. It only supplies its XML
 * element tag, and its copy constructor leaves all copying to the base.
 */
namespace QuanoLix
{
    /// <summary>
    /// Widget pictures
    /// </summary>
    public class WidgetPictureDef : PictureDef
    {
        /* -------------------
        Constructor
        ------------------- */
        public WidgetPictureDef()
            : base()
        {
        }

        public WidgetPictureDef(WidgetPictureDef source): base(source)
        {
        }

        public static string XMLTAG {
            // Reads the nested Xml constant, which the overridden XmlTag also returns, so both
            // report the same tag.
            get { return Xml.XMLTAG; }
        }

        // properties

        /// <summary> TAG for xml element </summary>
        [Newtonsoft.Json.JsonIgnore]
        protected override string XmlTag { get { return XMLTAG; } }

        //--------------------
        public class Xml
        {
            public const string XMLTAG = "WidgetPictureDef";
        }
    }
}
