using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Xml;
using Newtonsoft.Json;

namespace QuanoLix
{
    /// <summary>
    /// Defines an AlfaWizardCondition element that belongs to the definition of a front-end application.
    /// </summary>
    public class AlfaWizardCondition : IAlfaXmlSerializable
    {
        [JsonIgnore]
        public string XmlElementTag { get { return XMLTAG; } }

        /// <summary>
        /// Id.
        /// </summary>
        public const string XMLTAG = "AlfaWizardCondition";

        /// <summary>
        /// Stores the query.
        /// </summary>
        protected string sql = "";

        /// <summary>
        /// Stores the result type, which defines whether the condition is a positive or
        /// negative one.
        /// </summary>
        protected AlfaRuleResultType resultType;

        /// <summary>
        /// Stores the methods.
        /// </summary>
        protected AlfaMethodArray methods = new();

        /// <summary>
        /// Stores the name.
        /// </summary>
        protected string name = "";

        /// <summary>
        /// Stores the comment.
        /// </summary>
        protected string comment = "";

        /// <summary>
        /// Stores the message.
        /// </summary>
        protected string message = "";

        /// <summary>
        /// A basic constructor.
        /// </summary>
        public AlfaWizardCondition()
        {
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        public AlfaWizardCondition(AlfaWizardCondition anObj)
        {
            XmlSerializableUtils.Copy(anObj, XMLTAG, this);
        }

        /// <summary>
        /// Checks defined or not.
        /// </summary>
        [JsonIgnore]
        public bool IsDefined
        {
            get
            {
                // Whitespace-only SQL counts as undefined. Sql must not be null here, since Trim
                // would throw.
                if (sql.Trim() == "")
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Gets or sets name.
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        /// <summary>
        ///  Gets or sets the comment.
        /// </summary>
        public string Comment
        {
            get { return comment; }
            set { comment = value; }
        }
        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        public override string ToString()
        {
            // Falls back from name to comment to SQL, so the display text changes once a name is
            // set. A whitespace-only name is returned as is.
            if (name != "") return name;
            if (comment != "") return comment;
            if (sql != "") return sql;
            return "Pre-Condition";
        }

        /// <summary>
        /// Gets the methods.
        /// </summary>
        public AlfaMethodArray Methods
        {
            get { return methods; }
        }

        /// <summary>
        /// Stores query string.
        /// </summary>
        public string Sql
        {
            get { return sql; }
            set { sql = value; }
        }

        /// <summary>
        /// Gets or sets the result type.
        /// </summary>
        public AlfaRuleResultType ResultType
        {
            get { return resultType; }
            set { resultType = value; }
        }

        public void ReadXml(XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "Sql")
                {
                    sql = reader.Value;
                }
                else if (reader.Name == "Name")
                {
                    name = reader.Value;
                }
                else if (reader.Name == "Comment")
                {
                    comment = reader.Value;
                }
                else if (reader.Name == "Message")
                {
                    message = reader.Value;
                }
                else if (reader.Name == "ResultType")
                {
                    try
                    {
                        // Parsing ignores case. An unknown value is logged at debug level and the
                        // previous result type is kept.
                        resultType = (AlfaRuleResultType)Enum.Parse(typeof(AlfaRuleResultType), reader.Value, true);
                    }
                    catch (Exception anE)
                    {
                        LogHelper.WriteDebug(LogSubjects.System, anE.Message, anE);
                    }
                }
            }

            // Clearing before the child loop keeps a second read into the same instance from
            // appending duplicate methods. Attributes absent from the XML, by contrast, keep their
            // previous values.
            methods.Clear();

            // After the attribute loop the reader sits on an attribute, where IsEmptyElement is
            // always false. Moving back to the element lets a self-closing tag return here instead
            // of reading on into the following siblings.
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return;

            // Returns at the first end tag it meets, so each child's ReadXml must consume up to
            // and including its own end tag. Any other child element is stepped over node by node.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == "AlfaMethod")
                        {
                            if (methods == null) methods = new AlfaMethodArray();
                            AlfaMethod method = new();
                            method.ReadXml(reader);
                            methods.Add(method);
                        }
                        break;

                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }

        /// <summary>
        /// Empty strings are left out, so reading the element back into a fresh instance gives the
        /// same empty defaults. ResultType is always written.
        /// </summary>
        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            // Element "AlfaWizardCondition":
            xmlWriter.WriteStartElement(XMLTAG);
            // Attribute "Sql":
            if (sql != "") xmlWriter.WriteAttributeString("Sql", sql);
            // Attribute "ResultType":
            xmlWriter.WriteAttributeString("ResultType", resultType.ToString());
            // Attributes "Name" and "Comment"
            if (name != "") xmlWriter.WriteAttributeString("Name", name);
            if (comment != "") xmlWriter.WriteAttributeString("Comment", comment);
            if (message != "") xmlWriter.WriteAttributeString("Message", message);

            // Children elements:
            for (int i = 0; i < methods.Count; i++)
                methods[i].WriteXml(xmlWriter);

            xmlWriter.WriteEndElement();
        }
    }

    /// <summary>
    /// Provides a typesafe array for the AlfaWizardCondition elements.
    /// </summary>
    public class AlfaWizardConditionArray : List<AlfaWizardCondition>
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public AlfaWizardConditionArray() : base(4)
        {
        }

        /// <summary>
        /// Constructor with size.
        /// </summary>
        public AlfaWizardConditionArray(int aSize) : base(aSize)
        {
        }
    }

    /// <summary>
    /// Describes a wizard action that occurs during the execution of a wizard.
    /// </summary>
    public class AlfaWizardAction : IAlfaXmlSerializable
    {
        [JsonIgnore]
        public string XmlElementTag { get { return XMLTAG; } }

        /// <summary>
        /// Xml tag for serialization.
        /// </summary>
        public const string XMLTAG = "AlfaWizardAction";

        private string name = "Action";
        private string comments = "";
        /// <summary>
        /// A new instance starts at StepExited, while ReadXml falls back to StepEntered when the
        /// attribute is missing.
        /// </summary>
        private WizardActionEventType eventType = WizardActionEventType.StepExited;
        private WizardActionType actionType = WizardActionType.Script;
        private string text = "";
        private string prompt = "";
        private string parameters = "";
        private WizardActionCancelStepMessageBoxButtons buttons = WizardActionCancelStepMessageBoxButtons.OK;
        protected AlfaMethodArray methods = new AlfaMethodArray();

        /// <summary>
        /// SQL string for check, in Native SQL.
        /// </summary>
        public string CheckSql { get; set; } = "";

        /// <summary>
        /// Default constructor.
        /// </summary>
        public AlfaWizardAction()
        {
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        public AlfaWizardAction(AlfaWizardAction anObj)
        {
            XmlSerializableUtils.Copy(anObj, XMLTAG, this);
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Gets or sets the WizardActionEvent object.
        /// </summary>
        public WizardActionEventType EventType
        {
            get { return eventType; }
            set { eventType = value; }
        }

        /// <summary>
        /// Gets or sets the WizardActionType object.
        /// </summary>
        public WizardActionType ActionType
        {
            get { return actionType; }
            set { actionType = value; }
        }

        /// <summary>
        /// Gets or sets WizardActionCancelStepMessageBoxButtons object.
        /// </summary>
        public WizardActionCancelStepMessageBoxButtons Buttons
        {
            get { return buttons; }
            set { buttons = value; }
        }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        /// <summary>
        /// Gets or sets message box prompt text.
        /// </summary>
        public string Prompt
        {
            get { return prompt; }
            set { prompt = value; }
        }

        /// <summary>
        /// Gets or sets the parameters.
        /// </summary>
        public string Parameters
        {
            get { return parameters; }
            set { parameters = value; }
        }

        /// <summary>
        /// Gets or sets the comments.
        /// </summary>
        public string Comments
        {
            get { return comments; }
            set { comments = value; }
        }

        /// <summary>
        /// Gets or sets CheckEventType query in AlfaSql.
        /// This property is for designer use.
        /// </summary>
        [JsonIgnore]
        public string CheckAlfaSql_Design
        {
            // This and CheckNativeSql_Design both read and write CheckSql, so setting either one
            // replaces the other's value.
            get { return CheckSql; }
            set { CheckSql = value; }
        }

        /// <summary>
        /// Gets or sets CheckEventType query in NativeSql.
        /// This property is for designer use.
        /// </summary>
        [JsonIgnore]
        public string CheckNativeSql_Design
        {
            get { return CheckSql; }
            set { CheckSql = value; }
        }

        /// <summary>
        /// Gets or sets the general result type of the conditions.
        /// </summary>
        public AlfaRuleResultType CheckResultType  { get; set; }

        /// <summary>
        /// Gets the methods.
        /// </summary>
        public AlfaMethodArray Methods
        {
            get { return methods; }
        }

        public void ReadXml(XmlReader reader)
        {
            // Cleared first so reading into a reused instance does not accumulate methods. Every
            // attribute below is assigned whether present or not. A missing one therefore replaces
            // the current value, including the "Action" default name, with whatever the helper
            // returns for it.
            methods.Clear();

            //attributes
            name = XmlSerializableUtils.GetString(reader, "Name");
            comments = XmlSerializableUtils.GetString(reader, "Comments");
            parameters = XmlSerializableUtils.GetString(reader, "Parameters");
            buttons = (WizardActionCancelStepMessageBoxButtons)XmlSerializableUtils.GetEnum<WizardActionCancelStepMessageBoxButtons>(reader, "Buttons", WizardActionCancelStepMessageBoxButtons.OK);
            eventType = (WizardActionEventType)XmlSerializableUtils.GetEnum<WizardActionEventType>(reader, "EventType", WizardActionEventType.StepEntered);

            actionType = (WizardActionType)XmlSerializableUtils.GetEnum<WizardActionType>(reader, "ActionType", WizardActionType.Script);
            text = XmlSerializableUtils.GetString(reader, "Text");
            prompt = XmlSerializableUtils.GetString(reader, "Prompt");

            CheckResultType = (AlfaRuleResultType)XmlSerializableUtils.GetEnum<AlfaRuleResultType>(reader, "CheckResultType", AlfaRuleResultType.Positive);
            CheckSql = XmlSerializableUtils.GetString(reader, "CheckSql");

            //children
            if (reader.IsEmptyElement)
                return;

            // Same rule as the condition reader: stops at the first end tag, relying on
            // AlfaMethod.ReadXml to consume its own.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == "AlfaMethod")
                        {
                            AlfaMethod method = new AlfaMethod();
                            method.ReadXml(reader);
                            methods.Add(method);
                        }
                        break;

                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }

        /// <summary>
        /// Unlike the condition writer, every attribute is written even when empty.
        /// </summary>
        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            // Element "AlfaWizardAction":
            xmlWriter.WriteStartElement(XMLTAG);
            // Attributes:
            xmlWriter.WriteAttributeString("Name", name);
            xmlWriter.WriteAttributeString("Comments", comments);
            xmlWriter.WriteAttributeString("Parameters", parameters);
            XmlSerializableUtils.WriteEnum(xmlWriter, "Buttons", buttons);
            XmlSerializableUtils.WriteEnum(xmlWriter, "EventType", eventType);

            XmlSerializableUtils.WriteEnum(xmlWriter, "ActionType", actionType);
            xmlWriter.WriteAttributeString("Text", text);
            xmlWriter.WriteAttributeString("Prompt", prompt);
            XmlSerializableUtils.WriteString(xmlWriter, "CheckSql", CheckSql);
            XmlSerializableUtils.WriteEnum(xmlWriter, "CheckResultType", CheckResultType);

            // Children:
            for (int i = 0; i < methods.Count; i++)
                methods[i].WriteXml(xmlWriter);

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Gets the methods for the Actions.
        /// </summary>
        public void GetActionMethods(AlfaMethodArray tmp)
        {
            // Appends to tmp without clearing it, so one array can collect the methods of several
            // actions.
            for (int i = 0; i < methods.Count; i++)
            {
                tmp.Add(methods[i]);
            }
        }

        public override string ToString()
        {
            // May be empty, since the name comes straight from the XML.
            return name;
        }
    }
}
