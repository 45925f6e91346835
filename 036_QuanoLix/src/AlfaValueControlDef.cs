using System;
using System.Xml;

namespace QuanoLix
{
    /// <summary>
    /// What a value control shows: a property of the view's object (PropName, ShowProps,
    /// SortProps), the result of a query (Sql), an indicator (IndicatorType), a check (Sql with
    /// Message and CheckResultType), a dynamic web link (WebLink) or personal information (the
    /// Show... flags). Stored as the "ValueControl" child element of a control definition; only
    /// the set values are written.
    /// </summary>
    public class AlfaValueControlDef : IAlfaXmlSerializable
    {
        public const string XMLTAG = "ValueControl";

        public AlfaValueControlDef()
        {
        }

        /// <summary>
        /// Copy of another definition, with every setting.
        /// </summary>
        public AlfaValueControlDef(AlfaValueControlDef aSource)
        {
            PropName = aSource.PropName;
            ShowProps = aSource.ShowProps;
            SortProps = aSource.SortProps;
            FormatString = aSource.FormatString;
            Sql = aSource.Sql;
            IndicatorType = aSource.IndicatorType;
            Picture = aSource.Picture;
            Message = aSource.Message;
            WebLink = aSource.WebLink;
            Filters = aSource.Filters;
            DisplayStyle = aSource.DisplayStyle;
            CheckResultType = aSource.CheckResultType;
            TranslateMM = aSource.TranslateMM;
            ShowAssignments = aSource.ShowAssignments;
            ShowWorkflows = aSource.ShowWorkflows;
            ShowWizardValidations = aSource.ShowWizardValidations;
            ShowCollaborations = aSource.ShowCollaborations;
            ShowTeamsMeetings = aSource.ShowTeamsMeetings;
        }

        /// <summary>Puts every setting back to that of a new definition (a control that shows no value).</summary>
        public void Clear()
        {
            AlfaValueControlDef empty = new AlfaValueControlDef();
            PropName = empty.PropName;
            ShowProps = empty.ShowProps;
            SortProps = empty.SortProps;
            FormatString = empty.FormatString;
            Sql = empty.Sql;
            IndicatorType = empty.IndicatorType;
            Picture = empty.Picture;
            Message = empty.Message;
            WebLink = empty.WebLink;
            Filters = empty.Filters;
            DisplayStyle = empty.DisplayStyle;
            CheckResultType = empty.CheckResultType;
            TranslateMM = empty.TranslateMM;
            ShowAssignments = empty.ShowAssignments;
            ShowWorkflows = empty.ShowWorkflows;
            ShowWizardValidations = empty.ShowWizardValidations;
            ShowCollaborations = empty.ShowCollaborations;
            ShowTeamsMeetings = empty.ShowTeamsMeetings;
        }

        public string XmlElementTag
        {
            get { return XMLTAG; }
        }

        /// <summary>
        /// Property (path) of the view's object whose value is shown.
        /// </summary>
        public string PropName { get; set; } = "";

        /// <summary>
        /// Comma-separated properties shown from the referenced objects or query rows.
        /// </summary>
        public string ShowProps { get; set; } = "";

        public string SortProps { get; set; } = "";

        /// <summary>
        /// Format of the shown value; for a query, a format with placeholders for the shown
        /// columns.
        /// </summary>
        public string FormatString { get; set; } = "";

        /// <summary>
        /// Query run for the view's object.
        /// </summary>
        public string Sql { get; set; } = "";

        public string IndicatorType { get; set; } = "";

        public string Picture { get; set; } = "";

        /// <summary>
        /// Text shown by a check when its query gives the check result.
        /// </summary>
        public string Message { get; set; } = "";

        /// <summary>
        /// Caption path of the dynamic web link ("view caption - caption").
        /// </summary>
        public string WebLink { get; set; } = "";

        /// <summary>
        /// Colour and picture rules applied to the shown value, separated by semicolons.
        /// </summary>
        public string Filters { get; set; } = "";

        public ValueDisplayStyle DisplayStyle { get; set; } = ValueDisplayStyle.Default;

        public AlfaRuleResultType CheckResultType { get; set; } = AlfaRuleResultType.Positive;

        /// <summary>
        /// True when the shown texts are translated with the meta-model vocabulary.
        /// </summary>
        public bool TranslateMM { get; set; }

        public bool ShowAssignments { get; set; }

        public bool ShowWorkflows { get; set; }

        public bool ShowWizardValidations { get; set; }

        public bool ShowCollaborations { get; set; }

        public bool ShowTeamsMeetings { get; set; }

        /// <summary>
        /// True when the definition shows nothing: no property, query, indicator, picture,
        /// message, web link or personal information is set.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return string.IsNullOrEmpty(PropName)
                    && string.IsNullOrEmpty(ShowProps)
                    && string.IsNullOrEmpty(Sql)
                    && string.IsNullOrEmpty(IndicatorType)
                    && string.IsNullOrEmpty(Picture)
                    && string.IsNullOrEmpty(Message)
                    && string.IsNullOrEmpty(WebLink)
                    && !ShowAssignments
                    && !ShowWorkflows
                    && !ShowWizardValidations
                    && !ShowCollaborations
                    && !ShowTeamsMeetings;
            }
        }

        public void ReadXml(XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                switch (reader.Name)
                {
                    case "PropName": PropName = reader.Value; break;
                    case "ShowProps": ShowProps = reader.Value; break;
                    case "SortProps": SortProps = reader.Value; break;
                    case "FormatString": FormatString = reader.Value; break;
                    case "Sql": Sql = reader.Value; break;
                    case "IndicatorType": IndicatorType = reader.Value; break;
                    case "Picture": Picture = reader.Value; break;
                    case "Message": Message = reader.Value; break;
                    case "WebLink": WebLink = reader.Value; break;
                    case "Filters": Filters = reader.Value; break;
                    case "TranslateMM": TranslateMM = XmlConvert.ToBoolean(reader.Value); break;
                    case "ShowAssignments": ShowAssignments = XmlConvert.ToBoolean(reader.Value); break;
                    case "ShowWorkflows": ShowWorkflows = XmlConvert.ToBoolean(reader.Value); break;
                    case "ShowWizardValidations": ShowWizardValidations = XmlConvert.ToBoolean(reader.Value); break;
                    case "ShowCollaborations": ShowCollaborations = XmlConvert.ToBoolean(reader.Value); break;
                    case "ShowTeamsMeetings": ShowTeamsMeetings = XmlConvert.ToBoolean(reader.Value); break;
                    case "DisplayStyle":
                        // An unknown style is logged and the previous style is kept.
                        try
                        {
                            DisplayStyle = (ValueDisplayStyle)Enum.Parse(typeof(ValueDisplayStyle), reader.Value, true);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
                        }
                        break;
                    case "CheckResultType":
                        try
                        {
                            CheckResultType = (AlfaRuleResultType)Enum.Parse(typeof(AlfaRuleResultType), reader.Value, true);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
                        }
                        break;
                }
            }
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return;
            // The element has no children of its own; skip to its end tag.
            int depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth)
                    break;
            }
        }

        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);
            WriteIfSet(xmlWriter, "PropName", PropName);
            WriteIfSet(xmlWriter, "ShowProps", ShowProps);
            WriteIfSet(xmlWriter, "SortProps", SortProps);
            WriteIfSet(xmlWriter, "FormatString", FormatString);
            WriteIfSet(xmlWriter, "Sql", Sql);
            WriteIfSet(xmlWriter, "IndicatorType", IndicatorType);
            WriteIfSet(xmlWriter, "Picture", Picture);
            WriteIfSet(xmlWriter, "Message", Message);
            WriteIfSet(xmlWriter, "WebLink", WebLink);
            WriteIfSet(xmlWriter, "Filters", Filters);
            if (DisplayStyle != ValueDisplayStyle.Default)
                xmlWriter.WriteAttributeString("DisplayStyle", DisplayStyle.ToString());
            if (CheckResultType != AlfaRuleResultType.Positive)
                xmlWriter.WriteAttributeString("CheckResultType", CheckResultType.ToString());
            if (TranslateMM)
                xmlWriter.WriteAttributeString("TranslateMM", XmlConvert.ToString(true));
            if (ShowAssignments)
                xmlWriter.WriteAttributeString("ShowAssignments", XmlConvert.ToString(true));
            if (ShowWorkflows)
                xmlWriter.WriteAttributeString("ShowWorkflows", XmlConvert.ToString(true));
            if (ShowWizardValidations)
                xmlWriter.WriteAttributeString("ShowWizardValidations", XmlConvert.ToString(true));
            if (ShowCollaborations)
                xmlWriter.WriteAttributeString("ShowCollaborations", XmlConvert.ToString(true));
            if (ShowTeamsMeetings)
                xmlWriter.WriteAttributeString("ShowTeamsMeetings", XmlConvert.ToString(true));
            xmlWriter.WriteEndElement();
        }

        private static void WriteIfSet(AlfaXmlWriter xmlWriter, string aName, string aValue)
        {
            if (!string.IsNullOrEmpty(aValue))
                xmlWriter.WriteAttributeString(aName, aValue);
        }
    }
}
