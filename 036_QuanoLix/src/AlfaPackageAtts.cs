using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

namespace QuanoLix
{
    /// <summary>
    /// Describes package object visual item attributes.
    /// </summary>
    public class CategorizedVisualItem
        : AlfaObjectDef, IIxviDexInfo, IComparable
    {
        public const string XMLTAG = "CategorizedVisualItem";

        public override string XmlElementTag { get { return XMLTAG; } }

        /// <summary>
        /// Gets or sets tech info.
        /// </summary>
        public IxviDexInfo TechInfo { get; set; } = new IxviDexInfo(false);
        
        /// <summary>
        /// Gets or sets visual item's caption.
        /// </summary>
        public string Caption { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets visual item's comment.
        /// </summary>
        public string Comment { get; set; } = string.Empty;

        /// <summary>
        /// Gets or setss visual item's image.
        /// </summary>
        public string Image { get; set; } = string.Empty;
        
        /// <summary>
        /// Gets or sets visual item's type.
        /// </summary>
        public string CategorizedVisualItemCategory { get; set; } = string.Empty;
        
        /// <summary>
        /// Gets or sets the drill down view type.
        /// </summary>
        public AlfaViewType DrillDownType { get; set; } = AlfaViewType.Report;

        /// <summary>
        /// Gets or sets the target for the drill down.
        /// </summary>
        public string DrillDownTarget { get; set; } = string.Empty;
        
        /// <summary>
        /// Gets or sets secondary placeholder (for template-based drill-downs).
        /// </summary>
        public string SecondaryPlaceholder { get; set; } = string.Empty;
        
        /// <summary>
        /// Gets or sets ContentRepo section (for template-based drill-downs).
        /// </summary>
        public string ContentRepoSection { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets layout template.
        /// </summary>
        public string LayoutTemplate { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets Drill down view type. Used by designer code.
        /// </summary>
        public string DrillDownType_Design
        {
            get
            {
                //For consistency with after-load (when prop is not serialized), to differentiate between 
                //ObjectView (virtual type) and ContentArea
                if (DrillDownType == AlfaViewType.ObjectView)
                    return AlfaViewType.ContentArea.GetDescription();
                else
                    return DrillDownType.GetDescription();
            }

            set
            {
                // Enum.TryParse matches member names case-sensitively and also accepts numeric
                // strings. Any other text, including an empty string, sets None.
                if (Enum.TryParse(value, out AlfaViewType parsedValue))
                {
                    if (parsedValue == AlfaViewType.ContentArea)
                        DrillDownType = AlfaViewType.ObjectView; //This has to be accompanied by presence of ContentRepo object within the CategorizedVisualItem object. 
                    else
                        DrillDownType = parsedValue;
                }
                else
                {
                    DrillDownType = AlfaViewType.None;
                }
            }
        }

        #region IComparable

        public int CompareTo(object obj)
        {
            // Throws InvalidCastException for an object of another type and NullReferenceException
            // for null. Names compare with the current culture.
            var item = (CategorizedVisualItem)obj;
            return name.CompareTo(item.name);
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Reads this instance from an XML stream.
        /// </summary>
        public override void ReadXml(XmlReader reader)
        {
            // Every attribute is reassigned, but TechInfo keeps its existing instance and is only
            // overwritten when an IxviDexInfo child is present.
            Name = XmlSerializableUtils.GetString(reader, "Name");
            Caption = XmlSerializableUtils.GetString(reader, "Caption");
            Comment = XmlSerializableUtils.GetString(reader, "Comment");
            Image = XmlSerializableUtils.GetString(reader, "Image");
            CategorizedVisualItemCategory = XmlSerializableUtils.GetString(reader, "CategorizedVisualItemCategory");
            // The missing-attribute default matches the property's initial value, Report.
            DrillDownType = XmlSerializableUtils.GetEnum<AlfaViewType>(reader, "DrillDownType", AlfaViewType.Report);
            DrillDownTarget = XmlSerializableUtils.GetString(reader, "DrillDownTarget");
            SecondaryPlaceholder = XmlSerializableUtils.GetString(reader, "SecondaryPlaceholder");
            ContentRepoSection = XmlSerializableUtils.GetString(reader, "ContentRepoSection");
            LayoutTemplate = XmlSerializableUtils.GetString(reader, "LayoutTemplate");
            Accessibility = (AlfaAccessibility)XmlSerializableUtils.GetEnum<AlfaAccessibility>(reader, "Accessibility", AlfaAccessibility.Public);
            Visibility = XmlSerializableUtils.GetEnum<Visibility>(reader, "Visibility", QuanoLix.Visibility.Visible);

            if (reader.IsEmptyElement)
                return;

            // Returns at the first end tag, so TechInfo.ReadXml must consume its own end tag.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == "IxviDexInfo")
                            TechInfo.ReadXml(reader);
                        break;

                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }

        /// <summary>
        /// Writes this instance into an XML stream.
        /// </summary>
        public override void WriteXml(AlfaXmlWriter writer)
        {
            //element
            writer.WriteStartElement(XMLTAG);

            XmlSerializableUtils.WriteString(writer, "Name", Name);
            XmlSerializableUtils.WriteString(writer, "Caption", Caption);
            XmlSerializableUtils.WriteString(writer, "Comment", Comment);
            XmlSerializableUtils.WriteString(writer, "Image", Image);

            XmlSerializableUtils.WriteString(writer, "CategorizedVisualItemCategory", CategorizedVisualItemCategory);
            // Stored by enum name, so ObjectView is written as ObjectView even though the designer
            // property shows it as ContentArea.
            XmlSerializableUtils.WriteString(writer, "DrillDownType", DrillDownType.ToString());
            XmlSerializableUtils.WriteString(writer, "DrillDownTarget", DrillDownTarget);
            XmlSerializableUtils.WriteString(writer, "SecondaryPlaceholder", SecondaryPlaceholder);
            XmlSerializableUtils.WriteString(writer, "ContentRepoSection", ContentRepoSection);
            XmlSerializableUtils.WriteString(writer, "LayoutTemplate", LayoutTemplate);
            XmlSerializableUtils.WriteString(writer, "Accessibility", accessibility.ToString());
            XmlSerializableUtils.WriteString(writer, "Visibility", visibility.ToString());

            // TechInfo is always written, so it must not be null.
            TechInfo.WriteXml(writer);

            writer.WriteEndElement();
        }

        #endregion
    }

    /// <summary>
    /// Typesafe array for <c>CategorizedVisual</c> objects.
    /// </summary>
    public class CategorizedVisualItemArray
        : List<CategorizedVisualItem>
    {
        /// <summary>
        /// Finds name in list.
        /// </summary>
        public CategorizedVisualItem this[string aName]
        {
            get
            {
                // Case-insensitive lookup that returns the first match, or null when none exists.
                // An item with a null Name throws.
                return Find(x => x.Name.Equals(aName, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// Finds reference in list.
        /// </summary>
        public CategorizedVisualItem this[AlfaReference aRef]
        {
            get
            {
                // Returns the first item whose Reference equals aRef, or null when none matches.
                return Find(x => x.Reference.Equals(aRef));
            }
        }
    }
}
