/*
 * Defines a widget that round-trips through XML, keeps a SHA-256 fingerprint of its Content string
 * for change detection, and holds a list of items. For the View type it also holds a parsed view
 * definition linked back to the widget. ReadXml takes the widget's own values before the reader
 * advances, parses Content into an AlfaViewDef when the type is View, then reads child item and
 * IxviDexInfo elements. WriteXml first regenerates Content from the linked view, so the written
 * text matches the view in memory. A list type adds lookup by name or by reference.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;
using System.Security.Cryptography;
using System.Text;

namespace QuanoLix.Widgets
{
    public class AlfaWidget : AlfaObjectDef, IComparable, IIxviDexInfo, IAlfaXmlSerializable, IDisposable
    {
        public enum Types
        {
            /// <summary>
            /// View takes the implicit value 0 and Card 1, so the explicit Grouped = 2 and
            /// TreeWidget = 3 follow on with no gap or clash.
            /// </summary>
            View
          , Card,
          /// New members: kinds of their own that the callers name and no existing member holds.
          Grouped = 2, TreeWidget = 3,
        }

        public const string XMLTAG = "AlfaWidget";

        public override string XmlElementTag
        {
            get
            {
                return XMLTAG;
            }
        }

        public string Group { get; set; } = "";

        public string Content { get; set; } = "";

        public string Caption { get; set; } = "";

        public string Hint { get; set; } = string.Empty;

        public string UIGroup { get; set; } = "";

        public AlfaWidget.Types Type { get; set; }

        public AlfaWidgetItemArray Items { get; set; } = new AlfaWidgetItemArray();

        /// <summary>
        /// Nullable, so null is a possible value besides a colour; a new widget starts as white.
        /// Neither WriteXml nor ReadXml handles it, so it does not survive an XML round trip.
        /// </summary>
        public Color? BackgroundColor { get; set; } = Color.White;

        public AlfaViewDef ViewDef { get; set; }

        public bool IsWorkbenchCard { get; set; }

        /// <summary>
        /// Last fingerprint of Content stored by ComputeContentHash; it stays null until that
        /// method first runs.
        /// </summary>
        private byte[] _hash;

        /// <summary>
        /// Stores an empty array for null or empty Content and otherwise the 32-byte SHA-256 of
        /// Content's UTF-8 bytes, so null and empty Content give the same fingerprint.
        /// </summary>
        public void ComputeContentHash()
        {
            if (string.IsNullOrEmpty(this.Content))
            {
                _hash = Array.Empty<byte>();
                return;
            }

            using (var sha = SHA256.Create())
            {
                _hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Content));
            }
        }

        /// <summary>
        /// Compares the stored fingerprint with a fresh one and keeps the fresh one, so a second
        /// call with no edit in between returns false. ComputeContentHash must have run at least
        /// once before, because a null stored hash makes SequenceEqual throw ArgumentNullException.
        /// </summary>
        public bool CheckIfContentChanged()
        {
            var oldhash = _hash;
            ComputeContentHash();
            return !oldhash.SequenceEqual(_hash);
        }

        /// <summary>
        /// Created eagerly so TechInfo, ChangeTechInfo, ReadXml and WriteXml can use it without a
        /// null check; the TechInfo setter can replace it, and setting null there makes those later
        /// calls throw.
        /// </summary>
        protected IxviDexInfo techInfo = new IxviDexInfo(true, true);


        public AlfaWidget()
        {

        }


        /// <summary>
        /// Orders widgets by name. Anything that is not a TorlafenWidget throws
        /// InvalidCastException.
        /// </summary>
        public int CompareTo(Object anObj)
        {
            // A null argument passes the cast and then throws NullReferenceException when its name
            // is read.
            AlfaWidget aObj = (AlfaWidget)anObj;
            // Uses the culture-sensitive string CompareTo, not an ordinal comparison.
            return name.CompareTo(aObj.name);
        }

        public override string ToString()
        {
            return name;
        }

        public IxviDexInfo TechInfo
        {
            get
            {
                return techInfo;
            }
            set
            {
                techInfo = value;
            }
        }

        public void ChangeTechInfo()
        {
            techInfo.ChangeTechInfo();
        }

        /// <summary>
        /// Overwrites the widget's name, caption, hint, group, accessibility and visibility with
        /// the view's values. It also points the view's OwnerTag back at this widget, so each
        /// refers to the other. A null view throws at the first property read.
        /// </summary>
        public void SetFromView(AlfaViewDef aDef)
        {
            ViewDef = aDef;
            this.name = ViewDef.Name;
            this.Caption = ViewDef.Caption;
            this.Hint = ViewDef.Comment;
            this.Group = ViewDef.Group;
            this.Accessibility = ViewDef.Accessibility;
            this.Visibility = ViewDef.Visibility;
            ViewDef.OwnerTag = this;
        }

        public override void ReadXml(XmlReader reader)
        {
            // Every value here is read before the reader moves, so all of them come from the
            // widget's own start element.
            this.Type = XmlSerializableUtils.GetEnum<AlfaWidget.Types>(reader, "Type", AlfaWidget.Types.View);
            this.Name = XmlSerializableUtils.GetString(reader, "Name");
            this.Group = XmlSerializableUtils.GetString(reader, "Group");
            this.Content = XmlSerializableUtils.GetString(reader, "Content");
            this.Caption = XmlSerializableUtils.GetString(reader, "Caption");
            this.Hint = XmlSerializableUtils.GetString(reader, "Hint");
            this.UIGroup = XmlSerializableUtils.GetString(reader, "UIGroup");
            this.Accessibility = XmlSerializableUtils.GetEnum<AlfaAccessibility>(reader, "Accessibility", AlfaAccessibility.Public);
            this.Visibility = XmlSerializableUtils.GetEnum<Visibility>(reader, "Visibility", QuanoLix.Visibility.Visible);
            this.IsWorkbenchCard = XmlSerializableUtils.GetBoolean(reader, "IsWorkbenchCard", false);
            // The view is parsed from Content and linked to the widget. Its fields are copied
            // to the widget only when no name was read.
            if (this.Type == Types.View)
            {
                // A blank Content leaves a freshly constructed AlfaViewDef rather than null, so
                // after reading every View widget has a ViewDef.
                var viewDef = new AlfaViewDef();
                if (!string.IsNullOrWhiteSpace(Content))
                    XmlSerializableUtils.ReadXml(viewDef, Content);
                // Example: when no name was read, the widget takes its name, caption, hint, group,
                // accessibility and visibility from the parsed view, replacing the values read
                // above.
                if (string.IsNullOrWhiteSpace(name))
                {
                    SetFromView(viewDef);
                }
                else
                {
                    ViewDef = viewDef;
                    viewDef.OwnerTag = this;
                }
            }
            // A self-closing widget element has no children, so Items stays as it was. Items is
            // never cleared here, so reading into a widget that already has items appends to them.
            if (!reader.IsEmptyElement)
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        // Elements with other names are not skipped explicitly; the loop just
                        // reads on into them.
                        case XmlNodeType.Element:
                            {
                                if (reader.Name == AlfaWidgetItem.XMLTAG)
                                {
                                    AlfaWidgetItem item = new AlfaWidgetItem();
                                    (item as IAlfaXmlSerializable).ReadXml(reader);
                                    Items.Add(item);
                                }
                                else if (reader.Name == "IxviDexInfo")
                                {
                                    techInfo.ReadXml(reader);
                                }
                            }
                            break;
                        // Returns at the first end tag it meets, which is the widget's own only if
                        // each child reader has already consumed its own end tag.
                        case XmlNodeType.EndElement:
                            {
                                return;
                            }
                    }
                }
        }

        public override void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(XMLTAG);
            XmlSerializableUtils.WriteEnum(writer, "Type", this.Type);
            // The Content property itself is overwritten before it is written, so after a write it
            // matches ViewDef and a later CheckIfContentChanged may report a change.
            if (this.Type == Types.View && ViewDef != null)
            {
                this.Content = XmlSerializableUtils.WriteXml(ViewDef);
            }
            // Attributes are written first, then tech info, then one child per item, matching
            // ReadXml; items are read back only under the AlfaWidgetItem tag.
            XmlSerializableUtils.WriteString(writer, "Name", this.name, false);
            XmlSerializableUtils.WriteString(writer, "Group", this.Group, false);
            XmlSerializableUtils.WriteString(writer, "Content", this.Content, false);
            XmlSerializableUtils.WriteString(writer, "Caption", this.Caption, false);
            XmlSerializableUtils.WriteString(writer, "Hint", this.Hint, false);
            XmlSerializableUtils.WriteString(writer, "UIGroup", this.UIGroup);
            XmlSerializableUtils.WriteEnum(writer, "Accessibility", this.Accessibility);
            XmlSerializableUtils.WriteEnum(writer, "Visibility", this.Visibility);
            XmlSerializableUtils.WriteBoolean(writer, "IsWorkbenchCard", this.IsWorkbenchCard);
            this.techInfo.WriteXml(writer);
            foreach (AlfaWidgetItem item in Items)
            {
                (item as IAlfaXmlSerializable).WriteXml(writer);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Explicit interface implementation, so Dispose is reachable only through an IDisposable
        /// reference or a using statement. Setting the field to null makes a second call do
        /// nothing.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (customLogo != null)
            {
                customLogo.Dispose();
                customLogo = null;
            }
        }

        private Image customLogo=null;
    }

    /// <summary>
    /// List of widgets starting with room for four; both lookups return the first match, or null
    /// when nothing matches.
    /// </summary>
    public class AlfaWidgetArray : List<AlfaWidget>
    {
        public AlfaWidgetArray()
        : base(4)
        {
        }

        public AlfaWidgetArray(int aSize)
        : base(aSize)
        {
        }

        public AlfaWidget FindByName(string aName)
        {
            // Matches with ==, so the name comparison is ordinal and case-sensitive.
            return this.Find(i => (i).Name == aName);
        }

        public AlfaWidget FindByReference(AlfaReference aRef)
        {
            return Find(i => (i).Reference.Equals(aRef));
        }
    }
}
