/*
 * Describes a card perspective and stores it as one XML element. ReadXml takes the base
 * perspective attributes first and then each card setting by name. WriteXml opens the element,
 * writes the same names and closes it, so both methods must keep the same names.
 * SetDefaultCardTemplate fills an empty CardTemplate from the widgets known to the model source.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using QuanoLix;

namespace AlfaCore.DataWorkbench.DataWorkbenchCard
{
    /// <summary>
    /// Summary card perspective, stored as an XML element with the tag DataWorkbenchCardDef.
    /// </summary>
    public class DataWorkbenchCardDef : DataWorkbenchPerspectiveDef
    {
        /// <summary>
        /// XmlElementTag returns this value, and WriteXml opens its element with it.
        /// </summary>
        public const string XMLTAG = "DataWorkbenchCardDef";

        public string Caption { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public bool UseDefaultCurrencyAsMeasurementUnit { get; set; }

        /// <summary>
        /// Starts as an empty reference rather than null, so WriteXml can call ToRefString on a
        /// card that was never read.
        /// </summary>
        public AlfaReference Unit { get; set; } = new AlfaReference();

        /// <summary>
        /// Count is the first member of GroupingOperation, so both a new card and a ReadXml without
        /// the attribute get Count.
        /// </summary>
        public DataWorkbenchCardDef.GroupingOperation Operation { get; set; }

        public string PropertyNameForOperation { get; set; } = string.Empty;

        public string ColumnTypeForOperation { get; set; } = string.Empty;

        public string UIItem { get; set; } = string.Empty;

        public string UIGroup { get; set; } = string.Empty;

        public AlfaStrArray GroupFilter { get; set; } = new AlfaStrArray();

        public string CardTemplate { get; set; } = string.Empty;

        /// <summary>
        /// Passing Card to the base constructor sets the perspective type once, and no member here
        /// changes it.
        /// </summary>
        public DataWorkbenchCardDef() : base(DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.Card)
        {
        }
        public override string XmlElementTag => XMLTAG;

        /// <summary>
        /// Operation falls back to Count and UseDefaultCurrencyAsMeasurementUnit to false when the
        /// attribute is absent. Fields read here must stay in step with the names WriteXml uses.
        /// </summary>
        public override void ReadXml(System.Xml.XmlReader xmlReader)
        {
            // Matches WriteBaseAttributes in WriteXml, so the base part round-trips together with
            // the card fields below.
            ReadBaseAtributes(xmlReader);
            Caption = XmlSerializableUtils.GetString(xmlReader, "Caption");
            Description = XmlSerializableUtils.GetString(xmlReader, "Description");
            Operation = XmlSerializableUtils.GetEnum<GroupingOperation>(xmlReader, "Operation", GroupingOperation.Count);
            PropertyNameForOperation = XmlSerializableUtils.GetString(xmlReader, "PropertyNameForOperation");
            ColumnTypeForOperation = XmlSerializableUtils.GetString(xmlReader, "ColumnTypeForOperation");
            UIItem = XmlSerializableUtils.GetString(xmlReader, "UIItem");
            UIGroup = XmlSerializableUtils.GetString(xmlReader, "UIGroup");
            // The stored ref string is turned back into a new reference, replacing the instance
            // created by the initializer.
            Unit = new AlfaReference(XmlSerializableUtils.GetString(xmlReader, "Unit"));
            UseDefaultCurrencyAsMeasurementUnit = XmlSerializableUtils.GetBoolean(xmlReader, "UseDefaultCurrencyAsMeasurementUnit", false);
            CardTemplate = XmlSerializableUtils.GetString(xmlReader, "CardTemplate");
            // The array read here replaces the existing GroupFilter object and is not merged into
            // it.
            GroupFilter = XmlSerializableUtils.GetStrArray(xmlReader, "GroupFilter");
        }

        public override void WriteXml(AlfaXmlWriter xmlWriter)
        {
            // Unit is written as its ref string, which is the form ReadXml passes back to the
            // TorlafenReference constructor.
            xmlWriter.WriteStartElement(XmlElementTag);
            // Attributes belong to the start element opened just above, so every write from here
            // to WriteEndElement lands on this one element.
            WriteBaseAttributes(xmlWriter);
            XmlSerializableUtils.WriteString(xmlWriter, "Caption", Caption);
            XmlSerializableUtils.WriteString(xmlWriter, "Description", Description);
            XmlSerializableUtils.WriteEnum(xmlWriter, "Operation", Operation);
            XmlSerializableUtils.WriteString(xmlWriter, "PropertyNameForOperation", PropertyNameForOperation);
            XmlSerializableUtils.WriteString(xmlWriter, "ColumnTypeForOperation", ColumnTypeForOperation);
            XmlSerializableUtils.WriteString(xmlWriter, "UIItem", UIItem);
            XmlSerializableUtils.WriteString(xmlWriter, "UIGroup", UIGroup);
            XmlSerializableUtils.WriteString(xmlWriter, "Unit", Unit.ToRefString());
            XmlSerializableUtils.WriteBoolean(xmlWriter, "UseDefaultCurrencyAsMeasurementUnit", UseDefaultCurrencyAsMeasurementUnit);
            XmlSerializableUtils.WriteString(xmlWriter, "CardTemplate", CardTemplate);
            XmlSerializableUtils.WriteStrArray(xmlWriter, "GroupFilter", GroupFilter);
            xmlWriter.WriteEndElement();
        }
        public enum GroupingOperation
        {
            [Description("Records count")]//count the number of records inside the group
            Count,
            [Description("Sum of column values")]
            Sum,
            [Description("Average value for column")]
            Average,
            [Description("Median value for column")]
            Median,
            [Description("Minimum value for column")]
            Minimum,
            [Description("Maximum value for column")]
            Maximum
        }

        /// <summary>
        /// Leaves an existing template as it is. Otherwise picks the default card widget by name,
        /// or failing that the first widget flagged IsWorkbenchCard. If neither exists the template
        /// stays empty.
        /// </summary>
        public void SetDefaultCardTemplate(AlfaModelSource ms)
        {
            // A null or empty template starts the lookup, and any other value, even one that names
            // no existing widget, is kept.
            if (!String.IsNullOrEmpty(CardTemplate))
                return;
            // The widget with the default name wins even when other widgets are flagged
            // IsWorkbenchCard.
            var wgtByName = ms.ViewManager.Widgets.FindByName(DataWorkbenchCardWidgetConfiguration.DefaultDataWorkbenchWidgetCardName);
            if (wgtByName != null)
            {
                this.CardTemplate = wgtByName.Name;
                return;
            }

            List<QuanoLix.Widgets.AlfaWidget> wCards = ms.ViewManager.Widgets.FindAll(w=> w.IsWorkbenchCard);
            // The break takes only the first match in the order FindAll returns, and an empty list
            // leaves CardTemplate empty.
            foreach (var wCard in wCards)
            {
                CardTemplate = wCard.Name;
                break;
            }
            
        }
    }
}
