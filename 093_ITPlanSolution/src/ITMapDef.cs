/*
 * Builds the IT map settings from an XML text that the model's view manager stores under the name
 * ITMapDef. CreateMapDef makes a fresh instance and reads into it. The reader first looks for the
 * root element, then reads the root's attributes as flags, colours and comma-separated class
 * lists. It then reads the child elements as class entries, node descriptions, aspect groups,
 * relevance, appraisal and fonts, and hands each child to its own type's reader. Every field
 * starts with a default, so a missing XML object, attribute or element leaves that default in
 * place.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	/// <summary>
	/// Definition of the IT maps read from the XML object "ITMapDef": the class entries of the axes
	/// and cells, the level colours of the business supports, the fonts, the provider classes of the
	/// business supports, the aspects, the relevance and the business appraisal settings.
	/// </summary>
	public class ITMapDef
	{
		/// <summary>Name of the XML object that holds the definition.</summary>
		public const string _configXML = "ITMapDef";

		/// <summary>Default row axis of a map (processes; the other choice is domains).</summary>
		public static string XClass = "Process";
		/// <summary>Default column axis of a map (organizations; the other choice is market products).</summary>
		public static string YClass = "Organization";

		/// <summary>
		/// GetClassEntry searches this list in reading order, so when two entries share a name the
		/// first one wins.
		/// </summary>
		private AlfaClassEntryArray classEntries = new AlfaClassEntryArray();
		private List<AlfaNodeDescription> nodes = new List<AlfaNodeDescription>();
		private List<ITMapAspectGroup> aspectGroups = new List<ITMapAspectGroup>();
		private AlfaStrArray aspectClasses = new AlfaStrArray();
		private AlfaStrArray sbsProviders = new AlfaStrArray();
		private AlfaStrArray tbsProviders = new AlfaStrArray();
		private AlfaStrArray obsProviders = new AlfaStrArray();
		private ITMapRelevanceDef relevance = new ITMapRelevanceDef();
		private ITMapBusinessAppraisalDef businessAppraisalDef = new ITMapBusinessAppraisalDef();

		/// <summary>
		/// These defaults are kept when the matching attribute is missing, and ReadColor also falls
		/// back to them when the attribute cannot be parsed.
		/// </summary>
		private Color strategyBColor = Color.LightSkyBlue;
		private Color strategyFColor = Color.Black;
		private Color tacticBColor = Color.LightGreen;
		private Color tacticFColor = Color.Black;
		private Color operationBColor = Color.Khaki;
		private Color operationFColor = Color.Black;
		private Color solutionBColor = Color.LightSalmon;
		private Color solutionFColor = Color.Black;
		private Color solutionRetiredBColor = Color.LightGray;
		private Color solutionRetiredFColor = Color.DimGray;
		private Color bluePrintBColor = Color.White;
		private Color bluePrintFColor = Color.Black;

		/// <summary>
		/// ReadFont starts from these values, so a font element that only sets Size keeps the
		/// family and style. For example, ItemFont with Size="10" gives Tahoma 10 regular.
		/// </summary>
		private Font itemFont = new Font("Tahoma", 8);
		private Font decorationFont = new Font("Tahoma", 8, FontStyle.Bold);
		private Font attributeFont = new Font("Tahoma", 7);

		/// <summary>
		/// Each flag is overwritten only when the root element carries the matching attribute.
		/// </summary>
		private bool useAxisClassColor = false;
		private bool useSupportClassColor = false;
		private bool showShortNames = false;
		private bool sortAxis = true;
		private bool copyResponsibilities = true;

		/// <summary>Reads the definition of the model of the context.</summary>
		public static ITMapDef CreateMapDef(IAlfaContext aCntx)
		{
			var mapDef = new ITMapDef();
			mapDef.ReadXml(aCntx);
			return mapDef;
		}

		public List<AlfaNodeDescription> Nodes { get { return nodes; } }
		public List<ITMapAspectGroup> AspectGroups { get { return aspectGroups; } }
		/// <summary>Classes whose instances are the aspects of the business supports.</summary>
		public AlfaStrArray AspectClasses { get { return aspectClasses; } }
		/// <summary>Classes that may provide strategic business supports.</summary>
		public AlfaStrArray SBSProviders { get { return sbsProviders; } }
		/// <summary>Classes that may provide tactical business supports.</summary>
		public AlfaStrArray TBSProviders { get { return tbsProviders; } }
		/// <summary>Classes that may provide operational business supports.</summary>
		public AlfaStrArray OBSProviders { get { return obsProviders; } }
		public ITMapRelevanceDef Relevance { get { return relevance; } }
		public ITMapBusinessAppraisalDef BusinessAppraisalDef { get { return businessAppraisalDef; } }

		public Color BluePrintBColor { get { return bluePrintBColor; } }
		public Color BluePrintFColor { get { return bluePrintFColor; } }
		public Font ItemFont { get { return itemFont; } }
		public Font DecorationFont { get { return decorationFont; } }
		public Font AttributeFont { get { return attributeFont; } }
		/// <summary>The axis objects take the colours of their class entries.</summary>
		public bool UseAxisClassColor { get { return useAxisClassColor; } }
		/// <summary>The business supports take the colours of their class settings instead of the level colours.</summary>
		public bool UseSupportClassColor { get { return useSupportClassColor; } }
		public bool ShowShortNames { get { return showShortNames; } }
		public bool SortAxis { get { return sortAxis; } }
		/// <summary>Responsibilities are copied along with the artifacts of a business support.</summary>
		public bool CopyResponsibilities { get { return copyResponsibilities; } }

		/// <summary>
		/// The presentation object is not consulted, so every object of one level gets the same
		/// colour.
		/// </summary>
		public Color GetStrategy_BColor(AlfaPresentationObject anObject) { return strategyBColor; }
		public Color GetStrategy_FColor(AlfaPresentationObject anObject) { return strategyFColor; }
		public Color GetTactic_BColor(AlfaPresentationObject anObject) { return tacticBColor; }
		public Color GetTactic_FColor(AlfaPresentationObject anObject) { return tacticFColor; }
		public Color GetOperation_BColor(AlfaPresentationObject anObject) { return operationBColor; }
		public Color GetOperation_FColor(AlfaPresentationObject anObject) { return operationFColor; }
		public Color GetSolution_BColor(AlfaPresentationObject anObject) { return solutionBColor; }
		public Color GetSolution_FColor(AlfaPresentationObject anObject) { return solutionFColor; }
		public Color GetSolutionRetired_BColor(AlfaPresentationObject anObject) { return solutionRetiredBColor; }
		public Color GetSolutionRetired_FColor(AlfaPresentationObject anObject) { return solutionRetiredFColor; }

		/// <summary>The values a relevance can take.</summary>
		public AlfaStrArray GetRelevanceValues()
		{
			return new AlfaStrArray(relevance.Values);
		}

		/// <summary>The class entry of the class, or null when the definition has none.</summary>
		public AlfaClassEntry GetClassEntry(string aClassName)
		{
			// This is a linear scan with an ordinal, case-insensitive comparison. For example,
			// "process" matches an entry named "Process".
			foreach (AlfaClassEntry entry in classEntries)
			{
				if (string.Equals(entry.ClassName, aClassName, StringComparison.OrdinalIgnoreCase))
					return entry;
			}
			return null;
		}

		/// <summary>
		/// The picture of an item of the class: that of the class entry of the stereotype when there
		/// is one, else that of the class entry, else empty.
		/// </summary>
		public string GetClassPicture(AlfaPresentationObject anObject, string aClassName, string aStereotype)
		{
			AlfaClassEntry entry = null;
			// A stereotype entry is looked up under the combined name. For example, class Process
			// with stereotype Core is looked up as "Process.Core".
			if (!string.IsNullOrEmpty(aStereotype))
				entry = GetClassEntry(aClassName + "." + aStereotype);
			// The plain class entry is used when the stereotype has no entry, or when its entry
			// has an empty picture.
			if (entry == null || string.IsNullOrEmpty(entry.Picture))
				entry = GetClassEntry(aClassName);
			// A missing entry or a null picture becomes "", so callers never receive null.
			if (entry == null || entry.Picture == null)
				return "";
			return entry.Picture;
		}

		/// <summary>
		/// Splits on commas, trims each item and drops empty ones. For example, " A, ,B," gives [A,
		/// B], and an empty string gives an empty array.
		/// </summary>
		internal static AlfaStrArray SplitValues(string aValue)
		{
			var result = new AlfaStrArray();
			foreach (string value in aValue.Split(','))
			{
				string item = value.Trim();
				if (item != "")
					result.Add(item);
			}
			return result;
		}

		private static Color ReadColor(string aValue, Color aDefault)
		{
			try
			{
				// FromHtml accepts forms such as "#FF0000" or a known colour name. Any exception
				// returns the caller's current value, so a bad attribute leaves the previous
				// colour in place.
				return ColorTranslator.FromHtml(aValue);
			}
			catch (Exception)
			{
				return aDefault;
			}
		}

		private static Font ReadFont(XmlReader reader, Font aDefault)
		{
			// Family, size and style start from the current font, so only the attributes that are
			// present change it.
			string family = aDefault.FontFamily.Name;
			float size = aDefault.Size;
			FontStyle style = aDefault.Style;
			for (int ix = 0; ix < reader.AttributeCount; ix++)
			{
				reader.MoveToAttribute(ix);
				switch (reader.Name)
				{
					case "Name":
						family = reader.Value;
						break;
					case "Size":
						// XmlConvert.ToSingle uses the invariant format, so a size must be written
						// like "8.5". A value it cannot parse throws, and the exception leaves
						// ReadFont.
						size = XmlConvert.ToSingle(reader.Value);
						break;
					case "Bold":
						// Bold and Italic only add style bits. A value of "false" therefore keeps
						// a style the current font already has; for example, DecorationFont stays
						// bold with Bold="false".
						if (XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()))
							style |= FontStyle.Bold;
						break;
					case "Italic":
						if (XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()))
							style |= FontStyle.Italic;
						break;
				}
			}
			// Moving back to the element lets the caller's read loop continue from the font
			// element rather than from one of its attributes.
			reader.MoveToElement();
			return new Font(family, size, style);
		}

		protected void ReadXml(IAlfaContext aCntx)
		{
			var xmlObj = aCntx.ModelSource.ViewManager.GetXmlObjectDef(ITMapDef._configXML);
			// With no stored object, or only whitespace in it, every setting keeps its default.
			if (xmlObj == null || string.IsNullOrWhiteSpace(xmlObj.XmlDef))
				return;

			using (var reader = new XmlTextReader(new StringReader(xmlObj.XmlDef)))
			{
				// No external entities or DTDs are fetched while parsing.
				reader.XmlResolver = null;
				// Nodes are skipped until the first ITMapDef element. If there is none, the
				// defaults stay.
				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.Element && reader.Name == ITMapDef._configXML)
					{
						ReadXml(reader);
						// Returning here means only the first ITMapDef element is read, and
						// anything after its end tag is ignored.
						return;
					}
				}
			}
		}

		protected void ReadXml(XmlTextReader reader)
		{
			for (int ix = 0; ix < reader.AttributeCount; ix++)
			{
				reader.MoveToAttribute(ix);
				switch (reader.Name)
				{
					case "UseAxisClassColor":
						// The value is lowercased before XmlConvert.ToBoolean, because that method
						// accepts only "true", "false", "1" and "0". Without lowercasing, "True"
						// would throw.
						useAxisClassColor = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
						break;
					case "UseSupportClassColor":
						useSupportClassColor = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
						break;
					case "ShowShortNames":
						showShortNames = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
						break;
					case "SortAxis":
						sortAxis = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
						break;
					case "CopyResponsibilities":
						copyResponsibilities = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
						break;
					case "AspectClasses":
						aspectClasses = SplitValues(reader.Value);
						break;
					case "SBSProviders":
						sbsProviders = SplitValues(reader.Value);
						break;
					case "TBSProviders":
						tbsProviders = SplitValues(reader.Value);
						break;
					case "OBSProviders":
						obsProviders = SplitValues(reader.Value);
						break;
					// Each colour attribute passes the field's current value as the fallback, so
					// an unparsable colour keeps the default.
					case "StrategyBColor": strategyBColor = ReadColor(reader.Value, strategyBColor); break;
					case "StrategyFColor": strategyFColor = ReadColor(reader.Value, strategyFColor); break;
					case "TacticBColor": tacticBColor = ReadColor(reader.Value, tacticBColor); break;
					case "TacticFColor": tacticFColor = ReadColor(reader.Value, tacticFColor); break;
					case "OperationBColor": operationBColor = ReadColor(reader.Value, operationBColor); break;
					case "OperationFColor": operationFColor = ReadColor(reader.Value, operationFColor); break;
					case "SolutionBColor": solutionBColor = ReadColor(reader.Value, solutionBColor); break;
					case "SolutionFColor": solutionFColor = ReadColor(reader.Value, solutionFColor); break;
					case "SolutionRetiredBColor": solutionRetiredBColor = ReadColor(reader.Value, solutionRetiredBColor); break;
					case "SolutionRetiredFColor": solutionRetiredFColor = ReadColor(reader.Value, solutionRetiredFColor); break;
					case "BluePrintBColor": bluePrintBColor = ReadColor(reader.Value, bluePrintBColor); break;
					case "BluePrintFColor": bluePrintFColor = ReadColor(reader.Value, bluePrintFColor); break;
				}
			}
			reader.MoveToElement();
			// An empty root has no end tag, so without this return the loop below would read on to
			// the end of the text.
			if (reader.IsEmptyElement)
				return;

			// Child elements may come in any order. Unknown elements fall through the switch, but
			// Read still walks into their children, so a known element nested inside them is read
			// as well.
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						switch (reader.Name)
						{
							case "Class":
								var entry = new AlfaClassEntry();
								entry.ReadXml(reader);
								classEntries.Add(entry);
								break;
							case "Node":
								var node = new AlfaNodeDescription();
								node.ReadXml(reader);
								nodes.Add(node);
								break;
							// Each group reads its own Aspect children and returns at its end tag,
							// so this loop then carries on with the next sibling.
							case "AspectGroup":
								var group = new ITMapAspectGroup();
								group.ReadXml(reader);
								aspectGroups.Add(group);
								break;
							// Relevance and appraisal are single objects read in place. A repeated
							// element reads into the same object again, and its attributes
							// overwrite the earlier values.
							case "Relevance":
								relevance.ReadXml(reader);
								break;
							case "BusinessAppraisal":
								businessAppraisalDef.ReadXml(reader);
								break;
							case "ItemFont":
								// A font element replaces the whole font with a new one built from
								// the old one plus the element's attributes.
								itemFont = ReadFont(reader, itemFont);
								break;
							case "DecorationFont":
								decorationFont = ReadFont(reader, decorationFont);
								break;
							case "AttributeFont":
								attributeFont = ReadFont(reader, attributeFont);
								break;
						}
						break;
					case XmlNodeType.EndElement:
						// Reading stops at the root's end tag. Anything read after that point is
						// left to the caller, which returns at once.
						if (reader.Name == ITMapDef._configXML)
							return;
						break;
				}
			}
		}
	}
}
