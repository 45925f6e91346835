/*
 * Abstract base for named execution-object definitions, adding a group, a lifecycle state and a
 * technical-info block. Equality, ordering and hashing all go by Name, and each also accepts a
 * plain string to compare against. XML reading and writing follow a fixed template: attributes
 * first, then child elements, through virtual hooks that subclasses override to add their own
 * data.
 */
using System;
using System.Xml;
using QuanoLix;

namespace QuanoLix
{
    public abstract class AlfaExecObjectDef : AlfaObjectDef, IExecutionObject, IComparable
    {
		#region Properties

		private DefStates state;

		protected string group = "";

        public string Group
        {
            get { return group; }
            set { group = value; }
        }

        public DefStates State
        {
            get { return state; }
            set { state = value; }
        }

        /// <summary>
        /// Every instance starts with its own technical-info object, which ReadXmlElements fills
        /// from a child element.
        /// </summary>
        public IxviDexInfo TechInfo { get; set; } = new IxviDexInfo(false, true);

		#endregion Properties

		protected AlfaExecObjectDef()
            : base()
        {
        }


        #region IComparable Members

        public int CompareTo(object obj)
        {
            // A string argument is compared with Name directly. Any other argument is cast to
            // AlfaExecObjectDef, so another type throws InvalidCastException and null throws
            // NullReferenceException.
            if (obj is string)
                return Name.CompareTo((string)obj);

            return Name.CompareTo(((AlfaExecObjectDef)obj).Name);
        }

        #endregion

        #region Object overrides

        public override bool Equals(object obj)
        {
            // Equals uses the same rule as CompareTo, so a definition equals the string of its
            // name. The hash also comes from Name, keeping equal objects in the same hash bucket.
            if (obj is string)
                return Name.Equals((string)obj);

            return Name.Equals(((AlfaExecObjectDef)obj).Name);
        }

		public override string ToString()
		{
			return Name.ToString();
		}

		public override int GetHashCode()
		{
			return Name.GetHashCode();
		}

		#endregion

		public override void ReadXml(XmlReader xmlReader)
		{
            // Attributes are read while the reader is still on the start tag, because reading
            // further moves it away from them.
            ReadXmlAttrs(xmlReader);

            if (xmlReader.IsEmptyElement)
                return;

            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Each child start tag goes to the virtual hook, and the loop ends at the
                        // end tag that ReadXml returns on.
                        ReadXmlElements(xmlReader);
                        break;
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }
		protected virtual void ReadXmlAttrs(XmlReader xmlReader)
		{
            Name = XmlSerializableUtils.GetStringValue(xmlReader, "Name");
            TechComment = XmlSerializableUtils.GetStringValue(xmlReader, "TechComment");

            Accessibility = AccessibilityUtils.Parse(xmlReader.GetAttribute("Accessibility"));
            Visibility = VisibilityUtils.Parse(xmlReader.GetAttribute("Visibility"));

            Group = XmlSerializableUtils.GetStringValue(xmlReader, "Group");
            // A State attribute that GetEnumValue cannot read falls back to Plan.
            if (!XmlSerializableUtils.GetEnumValue(xmlReader, "State", out DefStates defState))
                defState = DefStates.Plan;
            State = defState;
        }
		protected virtual void ReadXmlElements(XmlReader xmlReader)
		{
            // The base class handles only the IxviDexInfo child; overrides can handle more
            // children and call this for it.
            if (xmlReader.Name == "IxviDexInfo")
                TechInfo.ReadXml(xmlReader);
        }


        public override void WriteXml(AlfaXmlWriter xmlWriter)
		{
			// XmlElementTag comes from the concrete subclass, so each kind writes its own element
			// name.
			xmlWriter.WriteStartElement(XmlElementTag);

            // Attributes must be written before child elements, because an XML writer cannot add
            // attributes once element content has started.
            WriteXmlAttrs(xmlWriter);
            WriteXmlElements(xmlWriter);

            xmlWriter.WriteEndElement();
        }
		protected virtual void WriteXmlAttrs(AlfaXmlWriter xmlWriter)
		{
            xmlWriter.WriteAttributeString("Name", Name);
            xmlWriter.WriteAttributeString("TechComment", TechComment);

            xmlWriter.WriteAttributeString("Accessibility", Accessibility.ToString());
            xmlWriter.WriteAttributeString("Visibility", Visibility.ToString());
            xmlWriter.WriteAttributeString("Group", Group);
            xmlWriter.WriteAttributeString("State", State.ToString());
        }
		protected virtual void WriteXmlElements(AlfaXmlWriter xmlWriter)
		{
            TechInfo.WriteXml(xmlWriter);
        }

        /// <summary>
        /// All eight ShouldSerialize and ShouldDeserialize overrides return true, so name, comment,
        /// accessibility and visibility are always written and read for these definitions.
        /// </summary>
        public override bool ShouldSerializeName()
        {
            return true;
        }

        public override bool ShouldSerializeTechComment()
        {
            return true;
        }

        public override bool ShouldSerializeAccessibility()
        {
            return true;
        }

        public override bool ShouldSerializeVisibility()
        {
            return true;
        }

        public override bool ShouldDeserializeName()
        {
            return true;
        }

        public override bool ShouldDeserializeTechComment()
        {
            return true;
        }

        public override bool ShouldDeserializeAccessibility()
        {
            return true;
        }

        public override bool ShouldDeserializeVisibility()
        {
            return true;
        }
    }
}
