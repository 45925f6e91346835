using System;
using System.Xml;

namespace QuanoLix
{
	/// <summary>
	/// The common base of the definitions a content area is built from: object views and
	/// workspaces. Holds what the content area customization needs: the user defined layout, the
	/// customizable flag, the last-update version stamp that tells whether a stored user
	/// configuration is older than its original, and the propagation state of the rendered
	/// definition.
	/// </summary>
	public abstract partial class ObjectViewBaseDef : AlfaObjectDef
	{
		protected string className = "";
		protected bool bCustomizable = true;
		protected long lastUpdateVersion;

		/// <summary>
		/// The layout of the content area as the user arranged it (a JSON string); "" when none.
		/// </summary>
		public string UserDefinedLayout { get; set; } = string.Empty;

		/// <summary>
		/// Whether users may customize the content area built from this definition.
		/// </summary>
		public bool IsCustomizable
		{
			get { return bCustomizable; }
			set { bCustomizable = value; }
		}

		/// <summary>
		/// Version stamp of the last change (UTC ticks). A user configuration whose stamp is lower
		/// than the original's is merged with the original before it is rendered.
		/// </summary>
		public long LastUpdateVersion
		{
			get { return lastUpdateVersion; }
			set { lastUpdateVersion = value; }
		}

		/// <summary>
		/// Set on stored user configurations written before the harmonized content areas; the
		/// configuration is migrated when it is next read, and the flag is then cleared.
		/// </summary>
		public bool AdaptForHarmonizeMigration { get; set; }

		/// <summary>
		/// How the rendered definition came about (e.g. Merged from original and user definition).
		/// Runtime state only, never stored.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		public ConfigPropagationType PropagationType { get; set; } = ConfigPropagationType.None;

		/// <summary>
		/// Stamps the definition as changed now. The stamp always grows, even when the clock
		/// returns a time not later than the current stamp.
		/// </summary>
		public void UpdateLastUpdateVersion()
		{
			long now = DateTime.UtcNow.Ticks;
			lastUpdateVersion = now > lastUpdateVersion ? now : lastUpdateVersion + 1;
		}

		/// <summary>
		/// Takes the version stamp of the given definition, so this one no longer counts as older
		/// than it. A null definition changes nothing.
		/// </summary>
		public void UpdateLastUpdateVersionFrom(ObjectViewBaseDef aDef)
		{
			if (aDef != null)
				lastUpdateVersion = aDef.lastUpdateVersion;
		}

		/// <summary>
		/// Reads the attributes of this base; the reader is left on the element, so the derived
		/// class reads its own attributes and children after this call.
		/// </summary>
		public override void ReadXml(XmlReader reader)
		{
			string version = reader.GetAttribute("LastUpdateVersion");
			long value;
			lastUpdateVersion = !string.IsNullOrEmpty(version) && long.TryParse(version, out value) ? value : 0;
		}

		/// <summary>
		/// Writes the attributes of this base into the element the derived class has opened.
		/// </summary>
		public override void WriteXml(AlfaXmlWriter xmlWriter)
		{
			if (lastUpdateVersion != 0)
				xmlWriter.WriteAttributeString("LastUpdateVersion", XmlConvert.ToString(lastUpdateVersion));
		}
	}
}
