/*
 * Base for scheme items that carry an exclusion flag. It reads and writes the flag as the
 * IsExcluded XML attribute, and counts an item as empty exactly when it is not excluded.
 */
#region

using System.Xml;

#endregion

namespace QuanoLix
{
    public abstract class AlfaViewSchemeItemExcludable : AlfaViewSchemeItem
    {
        protected bool bExcluded = false;

        public AlfaViewSchemeItemExcludable() : base()
        {
        }
        public AlfaViewSchemeItemExcludable(string name) : base()
        {
            this.name = name;
        }
        public AlfaViewSchemeItemExcludable(string name, bool bExcluded) : base()
        {
            this.name = name;
            this.bExcluded = bExcluded;
        }
        
        public virtual bool IsExcluded
        {
            set{bExcluded = value;}
            get{return bExcluded;}
        }

        /// <summary>
        /// Resets only the flag, and does not call any base Clear.
        /// </summary>
        public override void Clear()
        {
            bExcluded = false;
        }
        public override bool IsEmpty()
        {
            return (!bExcluded);
        }

        /// <summary>
        /// A missing attribute leaves the flag unchanged. XmlConvert.ToBoolean accepts "true",
        /// "false", "1" and "0", and throws FormatException on anything else.
        /// </summary>
        protected override void ReadAttributesXml(XmlReader reader)
        {
            string innerStr = reader.GetAttribute("IsExcluded");
            if (innerStr != null)
                bExcluded = System.Xml.XmlConvert.ToBoolean(innerStr);
        }

        /// <summary>
        /// Written for every item, including when the flag is false.
        /// </summary>
        protected override void WriteAttributesXml(AlfaXmlWriter writer)
        {
                writer.WriteAttributeString("IsExcluded", System.Xml.XmlConvert.ToString(bExcluded));
        }
    } // public abstract class TorlafenViewSchemeItemExcludable: TorlafenViewSchemeItem
}
