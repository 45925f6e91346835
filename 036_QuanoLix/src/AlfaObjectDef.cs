using System;
using System.IO;
using System.Xml;

namespace QuanoLix
{
	/// <summary>
	/// The base of the named definitions of the model (views, explorers, functions, templates...):
	/// name, accessibility, visibility, XML definition text, technical comment and the flags that
	/// say which attributes a serializer writes and reads.
	/// </summary>
	public abstract partial class AlfaObjectDef : IDefAttributes, IDefConfig
	{
		/// <summary>Separates the view type from the view name in a view link ("Report:Sales").</summary>
		public const char ViewLinkSeparator = ':';

		protected string name = "";
		protected AlfaAccessibility accessibility = AlfaAccessibility.Public;
		protected Visibility visibility = default(Visibility);
		protected string xmlDef = "";
		protected string techComment = "";
		protected string tag = "";
		protected bool bChanged;
		protected bool bCachedDef = true;
		protected AlfaReference reference = AlfaReference.Empty;

		public virtual string Name
		{
			get { return name; }
			set { name = value; }
		}

		public virtual AlfaAccessibility Accessibility
		{
			get { return accessibility; }
			set { accessibility = value; }
		}

		public virtual Visibility Visibility
		{
			get { return visibility; }
			set { visibility = value; }
		}

		public string XmlDef
		{
			get { return xmlDef; }
			set { xmlDef = value; }
		}

		public string TechComment
		{
			get { return techComment; }
			set { techComment = value; }
		}

		public bool Changed
		{
			get { return bChanged; }
			set { bChanged = value; }
		}

		public bool CachedDef
		{
			get { return bCachedDef; }
			set { bCachedDef = value; }
		}

		public AlfaReference Reference
		{
			get { return reference; }
			set { reference = value; }
		}

		/// <summary>Any object a user of the definition hangs on it; not serialized.</summary>
		public object TagObject { get; set; }

		public bool IsPublic
		{
			get { return accessibility == AlfaAccessibility.Public; }
		}

		public abstract string XmlElementTag { get; }

		public virtual void ReadXml(XmlReader reader)
		{
		}

		public virtual void WriteXml(AlfaXmlWriter xmlWriter)
		{
		}

		/// <summary>Remembers the values that identify the definition, so CompareTag can tell whether they changed.</summary>
		public virtual void SetTag()
		{
			tag = name;
		}

		/// <summary>True while the identifying values are those remembered by SetTag.</summary>
		public virtual bool CompareTag()
		{
			return tag == name;
		}

		/// <summary>Writes one row of the HTML documentation of the definition.</summary>
		public virtual void WriteHtmlDocRow(StreamWriter wr, string arg1, string arg2, string arg3)
		{
			wr.WriteLine("<tr><td>" + arg1 + "</td><td>" + arg2 + "</td><td>" + arg3 + "</td></tr>");
		}

		// Serializer switches (ShouldSerializeX / ShouldDeserializeX): the base writes and reads none
		// of these attributes; definitions that carry them override the switch.
		public virtual bool ShouldSerializeName() { return false; }
		public virtual bool ShouldDeserializeName() { return false; }
		public virtual bool ShouldSerializeAccessibility() { return false; }
		public virtual bool ShouldDeserializeAccessibility() { return false; }
		public virtual bool ShouldSerializeVisibility() { return false; }
		public virtual bool ShouldDeserializeVisibility() { return false; }
		public virtual bool ShouldSerializeXmlDef() { return false; }
		public virtual bool ShouldDeserializeXmlDef() { return false; }
		public virtual bool ShouldSerializeTechComment() { return false; }
		public virtual bool ShouldDeserializeTechComment() { return false; }
		public virtual bool ShouldSerializeShortName() { return false; }
		public virtual bool ShouldDeserializeShortName() { return false; }
		public virtual bool ShouldSerializeCategory() { return false; }
		public virtual bool ShouldDeserializeCategory() { return false; }
		public virtual bool ShouldSerializeIsCustomizable() { return false; }
		public virtual bool ShouldDeserializeIsCustomizable() { return false; }
		public virtual bool ShouldSerializeEmptyDBContent() { return false; }
		public virtual bool ShouldDeserializeEmptyDBContent() { return false; }
		public virtual bool ShouldSerializeXmlXsd() { return false; }
		public virtual bool ShouldDeserializeXmlXsd() { return false; }
		public virtual bool ShouldSerializeXmlTemplate() { return false; }
		public virtual bool ShouldDeserializeXmlTemplate() { return false; }

		/// <summary>Builds a view link "ViewType:Name".</summary>
		public static string CreateViewLink(AlfaViewType aViewType, string aViewName)
		{
			return aViewType.ToString() + ViewLinkSeparator + aViewName;
		}

		/// <summary>
		/// Splits a view link "ViewType:Name": returns the view type and leaves the name in aLink. A
		/// string without a known view-type prefix is left as it is and gives AlfaViewType.None.
		/// </summary>
		public static AlfaViewType ParseViewLink(ref string aLink)
		{
			if (string.IsNullOrEmpty(aLink))
				return AlfaViewType.None;
			int pos = aLink.IndexOf(ViewLinkSeparator);
			if (pos <= 0)
				return AlfaViewType.None;
			string prefix = aLink.Substring(0, pos).Trim();
			AlfaViewType viewType;
			if (!Enum.TryParse(prefix, true, out viewType) || !Enum.IsDefined(typeof(AlfaViewType), viewType))
				return AlfaViewType.None;
			aLink = aLink.Substring(pos + 1);
			return viewType;
		}
	}
}
