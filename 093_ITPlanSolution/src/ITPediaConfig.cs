/*
 * Loads the ITPedia import configuration from a stored XML definition into a tree of class
 * mappings, each holding attribute and subclass mappings. ITPediaConfig.ReadXml(IAlfaContext)
 * fetches the definition, substitutes server variables and drives an XmlTextReader. Each level's
 * ReadXml reads its own element's attributes and hands known child elements to the next level. It
 * then returns at the first end element it meets, so the parent loop continues from there. The
 * lookup methods search the loaded lists by name, ignoring case.
 */
using QuanoLix;
using AlfaCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;

namespace ITPlanSolution
{
	public class ITPediaConfig
	{
		public const string _configXML = "ITPediaConfig";
		public List<ITPediaClassMapping> ConfiguredClasses { get { return classes; } }
		private bool bActive;
		public bool IsActive { get { return bActive; } }
		/// <summary>
		/// Stays 100 when the maxrecordcount attribute is absent.
		/// </summary>
		private Int32 iMaxRecordCount = 100;
		public Int32 MaxRecordCount { get { return iMaxRecordCount; } }

		private List<ITPediaClassMapping> classes = new List<ITPediaClassMapping> { };

		public void ReadXml(IAlfaContext aCntx)
		{
			var xmlObj = aCntx.ModelSource.ViewManager.GetXmlObjectDef(ITPediaConfig._configXML);
			if (xmlObj == null || string.IsNullOrWhiteSpace(xmlObj.XmlDef))
				return;
			var sxmlDef = xmlObj.XmlDef;

			List<string> dtServerVarIds = new List<string>();
			List<string> dtErrors = new List<string>();
			List<String> dtWarnings = new List<string>();

			// Any substitution error stops loading with an error log, leaving the defaults and an
			// empty class list.
			sxmlDef = aCntx.ModelSource.ApplyServerVarsToXml(sxmlDef, dtServerVarIds, dtErrors, dtWarnings, true);
			if (dtErrors.Any())
			{
				LogHelper.WriteError(LogSubjects.Query, $"Reading server variables failed. " + string.Join(",", dtErrors));
				return;
			}

			MemoryStream memoryStream = null;
			XmlTextReader reader = null;
			try
			{
				memoryStream = new MemoryStream();

				var streamWriter = new StreamWriter(memoryStream);
				streamWriter.Write(sxmlDef);

				streamWriter.Flush();

				memoryStream.Position = 0;

				reader = new XmlTextReader(memoryStream);
				// With no resolver, external resources referenced by the XML are not resolved.
				reader.XmlResolver = null;


				// Whitespace and other node kinds fall through the switch; loading stops at the
				// first end element reached at this level or when input runs out.
				while (reader.Read())
				{
					switch (reader.NodeType)
					{
						case XmlNodeType.Element:
							if (String.Equals(reader.Name, ITPediaConfig._configXML))
							{
								this.ReadXml(reader);
							}
							break;
						case XmlNodeType.EndElement:
							return;
					}
				}
			}
			finally
			{
				if (memoryStream != null)
					memoryStream.Close();
			}
		}

		/// <summary>
		/// Reads active through XmlConvert, which accepts true, false, 1 or 0 and throws on other
		/// text. It then reads maxrecordcount and each ClassMapping child until this element's end
		/// tag.
		/// </summary>
		protected void ReadXml(XmlTextReader reader)
		{
			for (var ix = 0; ix < reader.AttributeCount; ix++)
			{
				reader.MoveToAttribute(ix);

				switch (reader.Name)
				{
					case "active":
						this.bActive = XmlConvert.ToBoolean(reader.Value);
						break;
					case "maxrecordcount":
						this.iMaxRecordCount = XmlConvert.ToInt32(reader.Value);
						break;
					default:
						break;
				}
			}


			reader.MoveToElement();

			// An empty element has no end tag, so reading on would consume the parent's content.
			if (reader.IsEmptyElement)
				return;

			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						if (reader.Name == "ClassMapping")
						{
							var classMapping = new ITPediaClassMapping();
							classMapping.ReadXml(reader);
							classes.Add(classMapping);
						}
						break;
					case XmlNodeType.EndElement:
						return;
				}
			}
		}

		/// <summary>
		/// Returns the first mapping whose ClassName equals aName ignoring case, or null when
		/// nothing is loaded or nothing matches.
		/// </summary>
		public ITPediaClassMapping FindClassMappingByName(string aName)
		{
			ITPediaClassMapping portMapping = null;

			if (classes == null || !classes.Any())
				return portMapping;

			portMapping = classes.Find(item => string.Equals(item.ClassName, aName, StringComparison.OrdinalIgnoreCase));

			return portMapping;
		}
	}

	public class ITPediaClassMapping
	{
		public enum UpdateMode : byte
		{
			None,
			Create,
			Merge,
			CreateOrMerge
		}

		private string className = "";
		private string lcPhases = "";
		private string sw_stereotype = "";
		private string hw_stereotype = "";
		/// <summary>
		/// Create is the default mode for a mapping.
		/// </summary>
		private UpdateMode mode = UpdateMode.Create;
		private string mergeProperties = "";
		private List<ITPediaAttributeMapping> attributes = new List<ITPediaAttributeMapping>();
		private List<ITPediaSubClassMapping> subclasses = new List<ITPediaSubClassMapping>();

		public UpdateMode Mode
		{
			get { return this.mode; }
			set { this.mode = value; }
		}

		public string ClassName
		{
			get { return this.className; }
			set { this.className = value; }
		}
		

		public List<string> LCPhases
		{
			// Split on each read; an empty lc_phases gives a list holding one empty string, not an
			// empty list.
			get { return lcPhases.Split(',').ToList(); }
		}

		public string SW_Stereotype
		{
			get { return this.sw_stereotype; }
			set { this.sw_stereotype = value; }
		}

		public string HW_Stereotype
		{
			get { return this.hw_stereotype; }
			set { this.hw_stereotype = value; }
		}
		public string MergeProperties
		{
			get { return this.mergeProperties; }
			set { this.mergeProperties = value; }
		}

		public List<ITPediaAttributeMapping> Attributes { get { return attributes; } }
		public List<ITPediaSubClassMapping> Subclasses { get { return subclasses; } }

		internal void ReadXml(XmlTextReader reader)
		{
			for (var ix = 0; ix < reader.AttributeCount; ix++)
			{
				reader.MoveToAttribute(ix);

				UpdateMode parsedEnum;
				switch (reader.Name)
				{
					case "class":
						this.className = reader.Value;
						break;
					case "lc_phases":
						this.lcPhases = reader.Value;
						break;
					case "sw_stereotype":
						this.sw_stereotype = reader.Value;
						break;
					case "hw_stereotype":
						this.hw_stereotype = reader.Value;
						break;
					case "update_mode":
						// The mode stays as before when update_mode fails Enum.TryParse, which
						// compares member names case-sensitively here.
						if (Enum.TryParse(reader.Value, out parsedEnum))
							this.mode = parsedEnum;
						break;
					case "merge_props":
						this.mergeProperties = reader.Value;
						break;
					default:
						break;
				}
			}


			reader.MoveToElement();

			if (reader.IsEmptyElement)
				return;


			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						// AttributeMapping and SubClassMapping children are each read by their own
						// ReadXml, which returns at that child's end.
						if (reader.Name == "AttributeMapping")
						{
							var attrMapping = new ITPediaAttributeMapping();
							attrMapping.ReadXml(reader);
							attributes.Add(attrMapping);
						}
						if (reader.Name == "SubClassMapping")
						{
							var subclassMapping = new ITPediaSubClassMapping();
							subclassMapping.ReadXml(reader);
							subclasses.Add(subclassMapping);
						}
						break;
					case XmlNodeType.EndElement:
						return;
				}
			}
		}

		/// <summary>
		/// Returns the first mapping whose ItpAttr equals aName under invariant culture ignoring
		/// case, or null.
		/// </summary>
		public ITPediaAttributeMapping FindAttributeMappingByTPName(string aName)
		{
			for (var portIx = 0; portIx < this.attributes.Count; portIx++)
			{
				if (attributes[portIx].ItpAttr.Equals(aName, StringComparison.InvariantCultureIgnoreCase))
					return attributes[portIx];
			}
			return null;
		}

		/// <summary>
		/// Same search as FindAttributeMappingByTPName, but matched on AlfaAttr.
		/// </summary>
		public ITPediaAttributeMapping FindAttributeMappingByBriritorName(string aName)
		{
			for (var portIx = 0; portIx < this.attributes.Count; portIx++)
			{
				if (attributes[portIx].AlfaAttr.Equals(aName, StringComparison.InvariantCultureIgnoreCase))
					return attributes[portIx];
			}
			return null;
		}
	}

	public class ITPediaAttributeMapping
	{
		public ITPediaAttributeMapping()
		{
		}

		public ITPediaAttributeMapping(string aITPAttr, string anAlfaAttr)
		{
			this.itpAttr = aITPAttr;
			this.alfaAttr = anAlfaAttr;
		}

		private string itpAttr = "";
		private string alfaAttr = "";
		private bool showInUI;
		/// <summary>
		/// Stays -1 when SearchableKey is absent or not an integer.
		/// </summary>
		private int searchableKey = -1;

		public string ItpAttr
		{
			get { return this.itpAttr; }
			set { this.itpAttr = value; }
		}

		public string AlfaAttr
		{
			get { return this.alfaAttr; }
			set { this.alfaAttr = value; }
		}

		public bool ShowInUI
		{
			get { return showInUI; }
		}

		public int SearchableKey { get { return searchableKey; } }

		internal void ReadXml(XmlTextReader reader)
		{
			for (var ix = 0; ix < reader.AttributeCount; ix++)
			{
				reader.MoveToAttribute(ix);

				switch (reader.Name)
				{
					case "itp_attr":
						this.itpAttr = reader.Value;
						break;
					case "alfa_attr":
						this.alfaAttr = reader.Value;
						break;
					case "ShowInUI":
						bool isShowInUI;
						// ShowInUI text that bool.TryParse rejects leaves the value false.
						if (bool.TryParse(reader.Value, out isShowInUI))
						{
							showInUI = isShowInUI;
						}
						break;
					case "SearchableKey":
						int searchkey;
						if (int.TryParse(reader.Value, out searchkey))
						{
							searchableKey = searchkey;
						}
						break;

					default:
						break;
				}
			}


			reader.MoveToElement();
			if (reader.IsEmptyElement)
				return;
			// Skips content up to the first end element, which for text-only content is this
			// element's own end tag.
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.EndElement:
						return;
				}
			}
		}
	}
}
