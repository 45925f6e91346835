/*
 * Describes one evaluation report item: a name, an items query, a list of evaluation types, a
 * visibility flag and nested sub-items of the same type. It is serialized as an "Item" element.
 * ReadXml is called by EvaluationReportDef and recursively by itself for nested items, and
 * WriteXml writes the matching shape. The Query, NativeSqlEditor and AQLEditor properties all
 * alias ItemsQuery and trim on set, so whichever editor is used writes the same field.
 * ToDesignString derives a short label from the name or the query.
 */
using System.Xml;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    public class EvaluationReportItem : IAlfaXmlSerializable, INameable, IReportQuery
    {
        public const string XMLTAG = "Item";
        public string XmlElementTag => XMLTAG;

        private string name = "";
        private string itemsQuery = "";
        /// <summary>
        /// Stored in XML as one comma-separated attribute.
        /// </summary>
        private AlfaStrArray evaluationTypes = new AlfaStrArray();
        private bool bVisible = true;
        private NameableObjectArray items = new NameableObjectArray();

        public EvaluationReportItem()
        {
        }

        public string ItemsQuery
        {
            get => itemsQuery;
            set => itemsQuery = value;
        }

        public AlfaStrArray EvaluationTypes
        {
            get => evaluationTypes;
            set => evaluationTypes = value;
        }

        public bool Visible
        {
            get => bVisible;
            set => bVisible = value;
        }

        public NameableObjectArray Items => items;

        /// <summary>
        /// Name and ItemsQuery are copied verbatim, not trimmed as the Query setter would do.
        /// EvaluationTypes is split on commas, and an unparsable Visible keeps its previous value.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; ++i)
            {
                reader.MoveToAttribute(i);
                switch (reader.Name)
                {
                    case "Name":
                        name = reader.Value;
                        break;
                    case "ItemsQuery":
                        itemsQuery = reader.Value;
                        break;
                    case "EvaluationTypes":
                        evaluationTypes = new AlfaStrArray(reader.Value, ',');
                        break;
                    case "Visible":
                        try
                        {
                            Visible = XmlConvert.ToBoolean(reader.Value);
                            break;
                        }
                        catch
                        {
                            break;
                        }
                }
            }
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return;
            // A parent and its children share the "Item" tag. Each child's ReadXml consumes its
            // own closing tag, so the first "Item" end tag this loop sees belongs to this item.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name.Equals(XMLTAG))
                        {
                            EvaluationReportItem evaluationReportItem = new EvaluationReportItem();
                            evaluationReportItem.ReadXml(reader);
                            items.Add((object)evaluationReportItem);
                            break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name == XMLTAG)
                            return;
                        break;
                }
            }
        }

        /// <summary>
        /// Name, ItemsQuery and EvaluationTypes are written only when non-empty, and Visible is
        /// always written. Children follow in list order.
        /// </summary>
        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(XMLTAG);
            if (!string.IsNullOrEmpty(name))
                writer.WriteAttributeString("Name", name);
            if (!string.IsNullOrEmpty(itemsQuery))
                writer.WriteAttributeString("ItemsQuery", itemsQuery);
            if (evaluationTypes.Count > 0)
                writer.WriteAttributeString("EvaluationTypes", evaluationTypes.ToCommaString());
            writer.WriteAttributeString("Visible", XmlConvert.ToString(bVisible));
            for (int index = 0; index < items.Count; ++index)
                ((IAlfaXmlSerializable)items[index]).WriteXml(writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Without a name, the label comes from the query with CR, LF and tab turned into spaces;
        /// for an AQL query, everything up to and including "FIND " is dropped. For example, "FIND
        /// Application WHERE x" gives "Application WHERE x". With neither a name nor a query the
        /// label is "Item". Anything over 35 characters is cut to 32 plus "...", exactly 35.
        /// </summary>
        public string ToDesignString()
        {
            string designString = name;
            if (designString == "" && Query != "")
            {
                designString = Query;
                designString = designString.Replace('\r', ' ');
                designString = designString.Replace('\n', ' ');
                designString = designString.Replace('\t', ' ');
                if (AlfaSqlParser.IsAQL(designString))
                {
                    // Adding 5 skips the length of "FIND " so the label starts at what follows it.
                    int length = designString.IndexOf("FIND ", System.StringComparison.InvariantCultureIgnoreCase);
                    if (length != -1)
                        designString = designString.Substring(length + 5);
                }
            }
            if (designString == "")
                designString = XMLTAG;
            if (designString.Length > 35)
                designString = designString.Substring(0, 32) + "...";
            return designString;
        }

        public string Name
        {
            get => name;
            set => name = value;
        }

        /// <summary>
        /// Three aliases of ItemsQuery, one per editor; each setter trims surrounding whitespace.
        /// </summary>
        public string Query
        {
            get => ItemsQuery;
            set => ItemsQuery = value.Trim();
        }

        public string NativeSqlEditor
        {
            get => ItemsQuery;
            set => ItemsQuery = value.Trim();
        }

        public string AQLEditor
        {
            get => ItemsQuery;
            set => ItemsQuery = value.Trim();
        }
    }
}
