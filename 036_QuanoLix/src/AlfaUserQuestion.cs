using System;
using System.Linq;
using System.Xml;
using Newtonsoft.Json;

namespace QuanoLix
{
    /// <summary>
    /// Advanced class button settings (Briritor 11.2 replacement of ClassButtonSettings).
    /// <para>Main change ist that the Selector is gone and the OperName is used (stored in OperationDefs) to select tha records directly (no complicated Selector mechanism is used anymore. It´s the simple Selection command now, like at other commands in the past).
    /// </para></summary>
    public class ClassButtonSettings : IAlfaXmlSerializable
    {
        #region constants

        /// <summary>
        /// Xml tag used for serialization.
        /// </summary>
        public const string XMLTAG = "ClassButtonSettings";

        #endregion

        #region fields

        private string _ownerType = "";
        private string _ownerName = "";
        private string _operName = "";
        private string _caption = "";
        private string _view = "";
        /// <summary>
        /// Still read and written, so a stored selector survives a load and save.
        /// </summary>
        private string _selector = "";

        private ButtonAccessRight _accessRight = ButtonAccessRight.Access;
        private string _picture = string.Empty;


        private ExecutionObjectUseArray _visibilityConds = new ExecutionObjectUseArray();

        private AlfaExecObjectUsage _readOnlyCond = new AlfaExecObjectUsage();

        #endregion

        #region public properties

        /// <summary>
        /// Gets the xml element tag.
        /// </summary>
        public string XmlElementTag { get { return XMLTAG; } }

        public ButtonLocation Location { get; set; }

        public string ClassName { get; set; }

        /// <summary>
        /// Gets or sets the owner type.
        /// </summary>
        public string OwnerType
        {
            get { return _ownerType; }
            set { _ownerType = value; }
        }
        
        /// <summary>
        /// Gets or sets the owner name.
        /// </summary>
        public string OwnerName
        {
            get { return _ownerName; }
            set { _ownerName = value; }
        }
        
        /// <summary>
        /// Gets or sets the name of the operation definition.
        /// </summary>
        public string OperName
        {
            get { return _operName; }
            set { _operName = value; }
        }

        /// <summary>
        /// Gets or sets the caption.
        /// </summary>
        public string Caption
        {
            get { return _caption; }
            set { _caption = value; }
        }

        /// <summary>
        /// Gets or sets the view.
        /// </summary>
        public string View
        {
            get { return _view; }
            set { _view = value; }
        }

        /// <summary>
        /// Gets or sets the selector.
        /// </summary>
        public string Selector
        {
            get { return _selector; }
            set { _selector = value; }
        }

        /// <summary>
        /// Gets or sets the access right.
        /// </summary>
        public ButtonAccessRight AccessRight
        {
            get { return _accessRight; }
            set { _accessRight = value; }
        }

        /// <summary>
        /// Gets or sets the button picture type.
        /// </summary>
        public string Picture
        {
            get { return _picture; }
            set { _picture = value; }
        }

        /// <summary>
        /// Gets or sets the buttons access right defintion. Designer Use Only.
        /// </summary>
        [JsonIgnore]
        public string AccessRight_Design
        {
            get { return AccessRight.ToString(); }
            set
            {
                // Unparseable text is ignored and the current access right is kept.
                if (Enum.TryParse(value, out ButtonAccessRight parsedValue))
                    AccessRight = parsedValue;
            }
        }
        /// <summary>
        /// User's definition of additional criteria on which class button's visibility depends on.
        /// If any condition is met, class button is visible. Execution object use points to ScriptTrans, RuleQueryDef,
        /// WizardDef, WizardCondTypeDef or WizardActionTypeDef.
        /// </summary>
        public ExecutionObjectUseArray VisibilityConditions
        {
            get { return _visibilityConds; }
            set
            {
                _visibilityConds = value;
                // Tagging each item is what routes it back into this list on the next read. The
                // caller's items are changed in place, and a null list throws here.
                _visibilityConds.ForEach(i => i.Type = "VisibilityConditions");
            }
        }

        /// <summary>
        /// User's definition for class button which is determined by engine if it should be read only or not.
        /// Points to ScriptTrans, RuleQueryDef, WizardDef, WizardCondTypeDef or WizardActionTypeDef.
        /// </summary>
        public AlfaExecObjectUsage ReadOnlyCondition
        {
            get { return _readOnlyCond; }
            set
            {
                _readOnlyCond = value;
                // Tagged so ReadXml routes it back to ReadOnlyCondition. A null value throws.
                _readOnlyCond.Type = "ReadOnlyCondition";
            }
        }

        #endregion

        #region IAlfaXmlSerializable Members

        /// <summary>
        /// Reads from an xml stream.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // The visibility list is not cleared, so reading into an instance that already holds
            // conditions appends to them.
            OperName = XmlSerializableUtils.GetString(reader, "OperName");
            OwnerType = XmlSerializableUtils.GetString(reader, "OwnerType");
            OwnerName = XmlSerializableUtils.GetString(reader, "OwnerName");
            AccessRight = XmlSerializableUtils.GetEnum<ButtonAccessRight>(reader, "AccessRight", ButtonAccessRight.Access);
            Caption = XmlSerializableUtils.GetString(reader, "Caption");
            View = XmlSerializableUtils.GetString(reader, "View");
            Selector = XmlSerializableUtils.GetString(reader, "Selector");
            Picture = XmlSerializableUtils.GetString(reader, "Picture");
            Location = XmlSerializableUtils.GetEnum<ButtonLocation>(reader, "Location", ButtonLocation.NoPreference);
            // Assigned only when non-blank, so otherwise ClassName keeps its current value, which
            // is null on a new instance.
            if (!string.IsNullOrWhiteSpace(XmlSerializableUtils.GetString(reader, "ClassName")))
            {
                ClassName = XmlSerializableUtils.GetString(reader, "ClassName");
            }

            if (reader.IsEmptyElement)
                return;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Children are routed by their Type. Empty usages are dropped, unknown
                        // types are ignored, and a later read-only condition replaces an earlier
                        // one.
                        if (reader.Name == "ExecutionObjectUse")
                        {
                            AlfaExecObjectUsage visCondUsage = new();
                            visCondUsage.ReadXml(reader);
                            if (!visCondUsage.IsEmpty)
                            {
                                if (visCondUsage.Type == "VisibilityConditions")
                                    _visibilityConds.Add(visCondUsage);
                                else if (visCondUsage.Type == "ReadOnlyCondition")
                                    _readOnlyCond = visCondUsage;
                            }
                        }

                        break;

                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }

        /// <summary>
        /// Writes to an xmlstream.
        /// </summary>
        public virtual void WriteXml(AlfaXmlWriter xmlWriter)
        {
            // Element ClassButtonSettings
            xmlWriter.WriteStartElement(XMLTAG);

            XmlSerializableUtils.WriteString(xmlWriter, "OperName", OperName);
            XmlSerializableUtils.WriteString(xmlWriter, "OwnerType", OwnerType);
            XmlSerializableUtils.WriteString(xmlWriter, "OwnerName", OwnerName);
            XmlSerializableUtils.WriteEnum(xmlWriter, "AccessRight", AccessRight);
            XmlSerializableUtils.WriteString(xmlWriter, "Caption", Caption);
            XmlSerializableUtils.WriteString(xmlWriter, "Picture", Picture);
            XmlSerializableUtils.WriteEnum(xmlWriter, "Location", Location);
            XmlSerializableUtils.WriteString(xmlWriter, "View", View);
            XmlSerializableUtils.WriteString(xmlWriter, "Selector", Selector);
            // Omitted when blank, which the reader treats the same as absent.
            if (!string.IsNullOrWhiteSpace(ClassName))
            {
                XmlSerializableUtils.WriteString(xmlWriter, "ClassName", ClassName);
            }
            // Written before the visibility conditions. The order does not matter on read, which
            // routes children by Type.
            if (_readOnlyCond != null && !_readOnlyCond.IsEmpty)
            {
                _readOnlyCond.WriteXml(xmlWriter);
            }
            _visibilityConds.ForEach(v =>
            {
                // Empty conditions are skipped, matching the reader, which discards them.
                if (!v.IsEmpty)
                {
                    v.WriteXml(xmlWriter);
                }
            });
            xmlWriter.WriteEndElement();
        }

        #endregion
    }

    public class ClassButtonSettingsArray : System.Collections.Generic.List<ClassButtonSettings>
    {
        public bool HasOperation(string aOperName)
        {
            // Exact, case-sensitive match on OperName. A null argument matches settings whose
            // OperName is null.
            return Find((s) => { return s.OperName == aOperName; }) != null;
        }

        public ClassButtonSettings GetOperation(string aOperName)
        {
            // Returns the first match, or null when none exists.
            return Find((s) => { return s.OperName == aOperName; });
        }
    }
}
