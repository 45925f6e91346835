/*
 * Extends the generic connection record with sign-in credentials, a profile name and paging
 * limits. It round-trips these as XML attributes under short names such as "user", "psw" and
 * "data_portion". Reading and writing always defer to the base class first, so base attributes are
 * handled before these. Numbers are written with the invariant culture and the boolean through
 * XmlConvert, so their text does not depend on the current locale. A second type describes a class
 * by name and parent and serializes itself as an ImplementedClass element.
 */
using System.Collections.Generic;
using QuanoLix;

namespace AlfaCore.Rest.v2
{
    //
    // TorlafenRestConnectionInfo
    //
	public class AlfaRestConnectionInfo : RestConnectionInfo
	{
		/// <summary>
		/// These three start empty; ReadXmlAttrs overwrites all of them with whatever
		/// GetStringValue returns for "user", "psw" and "profile".
		/// </summary>
		public string UserName			= "";
        public string UserPassword		= "";
		public string Profile			= "";

		/// <summary>Objects asked for in one request, the most objects a search reads, and whether empty values are sent.</summary>
		public int DataPortion			= 100;
		public int SearchLimit			= 300;
		public bool EmptyValues;
        
        // Extended Data
        public List<AlfaRestImplementedClass> ImplementedToClasses = new List<AlfaRestImplementedClass>();

        /// <summary>
        /// Reads the base attributes first. data_portion and search_limit replace the defaults only
        /// when they are present and positive: data_portion="0" or "-5" keeps 100, while "50" sets
        /// 50.
        /// </summary>
        protected override void ReadXmlAttrs(System.Xml.XmlReader xmlReader)
        {
            base.ReadXmlAttrs(xmlReader);
            this.UserName       = XmlSerializableUtils.GetStringValue(xmlReader, "user");
            this.UserPassword   = XmlSerializableUtils.GetStringValue(xmlReader, "psw");
            this.Profile        = XmlSerializableUtils.GetStringValue(xmlReader, "profile");
            int iVal;
            if (XmlSerializableUtils.GetIntValue(xmlReader, "data_portion", out iVal) && iVal > 0)
                this.DataPortion = iVal;
            if (XmlSerializableUtils.GetIntValue(xmlReader, "search_limit", out iVal) && iVal > 0)
                this.SearchLimit = iVal;
            this.EmptyValues    = XmlSerializableUtils.GetBoolValue(xmlReader, "empty_values");
        }

        /// <summary>
        /// Writes every field, defaults included, so a connection that is read back gets the same
        /// values; the boolean comes out as "true" or "false".
        /// </summary>
        protected override void WriteXmlAttrs(AlfaXmlWriter xmlWriter)
        {
            base.WriteXmlAttrs(xmlWriter);
            xmlWriter.WriteAttributeString("user", this.UserName);
            xmlWriter.WriteAttributeString("psw", this.UserPassword);
            xmlWriter.WriteAttributeString("profile", this.Profile);
            xmlWriter.WriteAttributeString("data_portion", this.DataPortion.ToString(System.Globalization.CultureInfo.InvariantCulture));
            xmlWriter.WriteAttributeString("search_limit", this.SearchLimit.ToString(System.Globalization.CultureInfo.InvariantCulture));
            xmlWriter.WriteAttributeString("empty_values", System.Xml.XmlConvert.ToString(this.EmptyValues));
        }

        protected override void ReadXmlElements(System.Xml.XmlReader xmlReader)
        {
            base.ReadXmlElements(xmlReader);
        }

        protected override void WriteXmlElements(AlfaXmlWriter xmlWriter)
        {
            base.WriteXmlElements(xmlWriter);
        }
    }

    //
    // TorlafenRestImplementedClass
    //
    public class AlfaRestImplementedClass : IAlfaXmlSerializable
    {
        public string       XmlElementTag { get { return AlfaRestImplementedClass.XMLTAG; } }
        public const string XMLTAG = "ImplementedClass";

        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }
        private string name         = "";

        public string Parent
        {
            get { return this.parent; }
            set { this.parent = value; }
        }
        private string parent       = "";
        
        /// <summary>
        /// Reads attributes only. It visits each one by index, keeps "name" and "parent", ignores
        /// the rest, and then moves the reader back to the element so the caller can continue from
        /// there. A missing attribute leaves the previous value, which is "" for a new object, and
        /// child nodes are not consumed.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                switch (reader.Name)
                {
                    case "name":
                        this.Name = reader.Value;
                        break;

                    case "parent":
                        this.Parent = reader.Value;
                        break;
                }
            }
            reader.MoveToElement();
        }

        /// <summary>
        /// Writes one self-contained element with both attributes, empty strings included, so the
        /// output pairs with ReadXml.
        /// </summary>
        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(AlfaRestImplementedClass.XMLTAG);

            xmlWriter.WriteAttributeString("name", this.Name);
            xmlWriter.WriteAttributeString("parent", this.Parent);
            xmlWriter.WriteEndElement();
        }
    }
}
