/*
 * Holds the description of one diagram node class, keyed by its class name. It carries display and
 * sort settings, item and button operation flags, a main source image plus extra images, groups,
 * presentations, methods, views and decorations. ReadXml resets every field to its default and
 * then fills it from the attributes and child elements of a NodeDescription element. WriteXml
 * emits the same data, leaving out several attributes while they hold their default, so reading
 * the output back restores the same state. Equality, hashing, ordering and the comma-string form
 * depend only on the class name, and ScanForQueries turns query-based groups into a query tree.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using Newtonsoft.Json;

namespace QuanoLix
{
	/// <summary>
	/// The TorlafenNodeDescriptionClass
	/// </summary>
	
	public class AlfaNodeDescription : IAlfaDiagramObjectDescription, IAlfaXmlSerializable, IAlfaMethodContainer, IComparable
	{
		/// <summary>
		/// An empty value means the description is undefined (see IsDefined). This name is the only
		/// key used by Equals, GetHashCode and CompareTo. ReadXml also hands it to each NodeGroup
		/// it creates.
		/// </summary>
		protected string className = "";
		protected bool bAutoRescanGroup;
		protected AlfaDiagramObjectImage source;
		protected bool bGroupItemOnly;
		protected bool bCanChangeSource;
		protected bool useSubclasses = true;
		protected List<AlfaDiagramObjectImage> images = new List<AlfaDiagramObjectImage>();
		protected List<AlfaNodeGroup> groups = new List<AlfaNodeGroup>();
		protected List<AlfaNodePresentation> presentations = new List<AlfaNodePresentation>();
		protected AlfaMethodArray methods = new AlfaMethodArray();
		protected AlfaDiagramRefViewArray views = new AlfaDiagramRefViewArray();
		protected string showProps = "";
		protected string sortProps = "";
		protected string createSelector = "";
		protected string addSelector = "";
		protected DiagramItemOperations itemOperations = DiagramItemOperations.Default;
		/// <summary>
		/// The field is protected, so Newtonsoft.Json would skip it by default. This attribute puts
		/// it into the JSON, while the wrapper property over it is ignored.
		/// </summary>
		[JsonProperty]
		protected ButtonOperations buttonOperations = new ButtonOperations();
		protected string groupOwner = "";
		protected bool bEnableSubstitute = true;
		/// <summary>
		/// -1 means unset. WriteXml leaves out the ChildNodeThreshold attribute while it holds this
		/// value.
		/// </summary>
		protected int childNodeThreshold = -1;

		/// <summary>
		/// Stored in XML as one comma-separated attribute, which is written only when the list is
		/// non-empty.
		/// </summary>
		public AlfaStrArray SubstitutableShapes { get; set; } = new AlfaStrArray();
		
		public DecorationDescriptionArray Decorations { get; set; } = new DecorationDescriptionArray();
		public AlfaNodeDescription()
		{
			
		}

		[JsonIgnore]
		public string XmlElementTag { get { return "NodeDescription"; } }
		public int ChildNodeThreshold { get { return childNodeThreshold; } set { childNodeThreshold = value; } }
		public bool CanChangeSource { get { return bCanChangeSource; } set { bCanChangeSource = value; } }
		public bool EnableSubstitute { get { return bEnableSubstitute; } set { bEnableSubstitute = value; } }
		public string GroupOwner { get { return groupOwner; } set { groupOwner = value; } }
		public bool GroupItemOnly { get { return bGroupItemOnly; } set { bGroupItemOnly = value; } }
		public DiagramItemOperations ItemOperations { get { return itemOperations; } set { itemOperations = value; } }
		[JsonIgnore]
		public ItemOperationsWrapper ItemOperationsWrapper
		{ 
			// Each get builds a new wrapper from the current flags. To change the operations,
			// assign a wrapper back through the setter.
			get{ return new ItemOperationsWrapper(itemOperations);} 
			set { itemOperations = value.ItemOperations;}
		}
		[JsonIgnore]
		public CreateOperationsWrapper CreateOperationsWrapper
		{
			// The setter copies flags into the existing buttonOperations object through
			// SetFromFlags and does not replace that object.
			get { return new CreateOperationsWrapper(buttonOperations.Flags); }
			set { buttonOperations.SetFromFlags(value.Flags); }
		}
		[JsonIgnore]
		public string ShapeTemplate 
		{ 
			// Returns an empty string when there is no source. The setter treats an empty string
			// as clearing, so "" round-trips to null and back to "".
			get { 
				if (source != null) 
					return source.ItemSource;
				else return ""; 
			}
			// Unlike ReadXml, this setter neither passes the parsed image through ToStandardImage
			// nor checks IsDefined before storing it.
			set {
				if (string.IsNullOrEmpty(value))
					source = null;
				else
					source = AlfaDiagramObjectImage.FromItemSource(value);
			}
		}
		[JsonIgnore]
		public AlfaDiagramObjectImage Source
		{
			get { if (source != null) return source; else return null; }
			set { source = value; }
		}
		public string ShowProperties { get { return showProps; } set { showProps = value; } }
		public string SortProperties { get { return sortProps; } set { sortProps = value; } }
		public string CreateSelector { get { return createSelector; } set { createSelector = value; } }
		public string AddSelector { get { return addSelector; } set { addSelector = value; } }
		public string ClassName { get { return className; } set { className = value; } }
		public bool UseSubclasses { get { return useSubclasses; } set { useSubclasses = value; } }
		public List<AlfaDiagramObjectImage> Images { get { return images; } }
		public List<AlfaNodeGroup> Groups { get { return groups; } }
		public List<AlfaNodePresentation> Presentations { get { return presentations; } }
		public AlfaMethodArray Methods { get { return methods; } }
		[JsonIgnore]
		public string ShowName { get { return className; } }
		public bool AutoRescanGroup { get { return bAutoRescanGroup; } set { bAutoRescanGroup = value; } }

		public AlfaDiagramRefViewArray Views { get { return views; } }

		[JsonIgnore]
		public bool IsDefined
		{
			get { return className != ""; }
		}

		public AlfaMethodArray GetExecutableMethods()
		{
			return methods;
		}
		/// <summary>
		/// For className "Pump" this gives "NodeDescription,Pump", which is the exact form Equals
		/// accepts when given a string.
		/// </summary>
		public string ToCommaString()
		{
			string str;
			str = "NodeDescription,";
			str = str + className;
			return str;
		}
		public override bool Equals(Object obj)
		{
			// Check for null values and compare run-time types.
			if (obj == null)
				return false;
			if ((object)obj == this)
				return true;
			if (obj is AlfaNodeDescription)
			{
				AlfaNodeDescription ur = (AlfaNodeDescription)obj;
				return className == ur.className;
			}
			else if (obj is string)
			{
				// The string is split on commas and must give exactly two parts.
				// "NodeDescription,Pump" equals a description named "Pump", but
				// "NodeDescription,A,B" has three parts and returns false.
				AlfaStrArray names = new AlfaStrArray((string)obj, ',');
				if (names.Count != 2)
					return false;
				if (names[0] != "NodeDescription")
					return false;
				return className == names[1];
			}
			return false;
		}
		public override int GetHashCode()
		{
			// Hashes only className, matching Equals for two descriptions with the same name.
			return className.GetHashCode();
		}
		/// <summary>
		/// Orders by class name. Null sorts first, and any object that is not a
		/// TorlafenNodeDescription compares as equal.
		/// </summary>
		public int CompareTo(Object obj)
		{
			if (obj == null)
				return 1;
			if (obj is AlfaNodeDescription)
			{
				AlfaNodeDescription ur = obj as AlfaNodeDescription;
				// Uses string.CompareTo, which compares with the current culture rather than
				// ordinally.
				return className.CompareTo(ur.className);
			}
			return 0;
		}
		public override string ToString()
		{
			return ShowName;
		}
		/// <summary>
		/// Restores the same defaults as the field initializers. Decorations is cleared in place,
		/// while SubstitutableShapes is replaced with a new array.
		/// </summary>
		protected void Reset()
		{
			presentations.Clear();
			groups.Clear();
			images.Clear();
			methods.Clear();
			views.Clear();
			className = "";
			useSubclasses = true;
			showProps = "";
			sortProps = "";
			createSelector = "";
			addSelector = "";
			bAutoRescanGroup = false;
			source = null;
			itemOperations = DiagramItemOperations.Default;
			buttonOperations.Reset();
			bGroupItemOnly = false;
			groupOwner = "";
			bEnableSubstitute = true;
			bCanChangeSource = false;
			ChildNodeThreshold = -1;
			Decorations.Clear();
			SubstitutableShapes = new AlfaStrArray();
		}
		public void ReadXml(XmlReader reader)
		{
			// Resetting first stops a reused instance from keeping collections or values from an
			// earlier read.
			Reset();
			// Each attribute is applied only when present, so a missing attribute keeps the
			// default set by Reset.
			string str = reader.GetAttribute("ClassName");
			if (str != null)
				className = str;
			str = reader.GetAttribute("UseSubclasses");
			if (str != null)
				useSubclasses = XmlConvert.ToBoolean(str);
			str = reader.GetAttribute("ItemOperations");
			if (str != null)
			{
				// An empty ItemOperations attribute means None, while a missing one leaves
				// Default. Other text is parsed by the enum's type converter.
				if (str == "")
					itemOperations = DiagramItemOperations.None;
				else
					itemOperations = (DiagramItemOperations)TypeDescriptor.GetConverter(itemOperations).ConvertFrom(str);
			}
			str = reader.GetAttribute("ButtonOperations");
			if (str != null)
			{
				// Same rule as ItemOperations: an empty attribute means no button operations, and
				// other text is parsed by the converter.
				InstOperations ops = InstOperations.None;
				if (str == "")
					ops = InstOperations.None;
				else
					ops = (InstOperations)TypeDescriptor.GetConverter(ops).ConvertFrom(str);
				buttonOperations.SetFromFlags(ops);
			}
			str = reader.GetAttribute("ShowProperties");
			if (str != null)
				showProps = str;
			str = reader.GetAttribute("SortProperties");
			if (str != null)
				sortProps = str;
			str = reader.GetAttribute("CreateSelector");
			if (str != null)
				createSelector = str;
			str = reader.GetAttribute("AddSelector");
			if (str != null)
				addSelector = str;
			// legacy name:
			str = reader.GetAttribute("ObjectSelector");
			// The legacy ObjectSelector attribute is read after AddSelector, so it wins when both
			// attributes are present.
			if (str != null)
				addSelector = str;
			str = reader.GetAttribute("AutoRescanGroup");
			if (str != null)
				bAutoRescanGroup = XmlConvert.ToBoolean(str);
			str = reader.GetAttribute("Source");
			if (str != null)
			{
				// The parsed image is converted with ToStandardImage. If the result is not
				// defined, source stays null.
				AlfaDiagramObjectImage str1 = AlfaDiagramObjectImage.FromItemSource(str);
				str1 = AlfaDiagramUserItem.ToStandardImage(str1);
				if (str1.IsDefined)
					source = str1;
			}
			str = reader.GetAttribute("GroupItemOnly");
			if (str != null)
				bGroupItemOnly = XmlConvert.ToBoolean(str);
			str = reader.GetAttribute("GroupOwner");
			if (str != null)
				groupOwner = str;
			str = reader.GetAttribute("EnableSubstitute");
			if (str != null)
				bEnableSubstitute = XmlConvert.ToBoolean(str);
			str = reader.GetAttribute("CanChangeSource");
			if (str != null)
				bCanChangeSource = XmlConvert.ToBoolean(str);
			str = reader.GetAttribute("ChildNodeThreshold");
			// XmlConvert.ToInt32 throws if the text is not a valid integer in range.
			if (str != null)
				childNodeThreshold = XmlConvert.ToInt32(str);

			str = reader.GetAttribute("SubstitutableShapes");
			if (str != null)
				SubstitutableShapes = AlfaStrArray.FromCommaString(str);


			// Moves the reader from the attributes back to the element so IsEmptyElement refers to
			// it. A self-closing element has no children and no end tag, so returning here avoids
			// reading into whatever follows it.
			reader.MoveToElement();
			if (reader.IsEmptyElement)
				return;
			// Each known child's own ReadXml is called with the reader on its start tag. The loop
			// ends at the first end tag named NodeDescription.
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						if (reader.Name == "NodePresentation")
						{
							AlfaNodePresentation np = new AlfaNodePresentation();
							np.ReadXml(reader);
							presentations.Add(np);
						}
						else if (reader.Name == "NodeGroup")
						{
							// Attributes are read before child elements, so className is already
							// set when it is given to the group.
							AlfaNodeGroup ng = new AlfaNodeGroup(className);
							ng.ReadXml(reader);
							groups.Add(ng);
						}
						else if (reader.Name == "Image")
						{
							AlfaDiagramObjectImage image = new AlfaDiagramObjectImage();
							image.ReadXml(reader);
							// Extra images are converted with ToStandardImage the same way the
							// source is, and undefined images are dropped.
							image = AlfaDiagramUserItem.ToStandardImage(image);
							if (image.IsDefined)
								images.Add(image);
						}
						else if (reader.Name == "AlfaMethod")
						{
							AlfaMethod method = new AlfaMethod();
							method.ReadXml(reader);
							methods.Add(method);
						}
						else if (reader.Name == "AlfaDiagramRefView")
						{
							AlfaDiagramRefView dv = new AlfaDiagramRefView();
							dv.ReadXml(reader);
							views.Add(dv);
						}
						else if (reader.Name == "Decoration")
						{
							DecorationDescription dv = new DecorationDescription();
							dv.ReadXml(reader);
							Decorations.Add(dv);
						}
						break;
					case XmlNodeType.EndElement:
						if (reader.Name == "NodeDescription")
							return;
						break;
				}
			}
		}
		public void WriteXml(AlfaXmlWriter writer)
		{
			writer.WriteStartElement(XmlElementTag);
			writer.WriteAttributeString("ClassName", className);
			writer.WriteAttributeString("UseSubclasses", XmlConvert.ToString(useSubclasses));
			writer.WriteAttributeString("ShowProperties", showProps);
			writer.WriteAttributeString("SortProperties", sortProps);
			writer.WriteAttributeString("CreateSelector", createSelector);
			writer.WriteAttributeString("AddSelector", addSelector);
			// Optional attributes are written only when they differ from the Reset defaults.
			// Reading the element back then still yields the same values.
			if (bAutoRescanGroup)
				writer.WriteAttributeString("AutoRescanGroup", XmlConvert.ToString(bAutoRescanGroup));
			if (source != null)
				writer.WriteAttributeString("Source", source.ItemSource);
			// Flags are converted to text with the same TypeDescriptor converter ReadXml uses to
			// parse them. These two attributes are always written, even at their default.
			writer.WriteAttributeString("ItemOperations", (string)TypeDescriptor.GetConverter(itemOperations).ConvertTo(itemOperations, typeof(string)));
			writer.WriteAttributeString("ButtonOperations", (string)TypeDescriptor.GetConverter(buttonOperations.Flags).ConvertTo(buttonOperations.Flags, typeof(string)));
			if (groupOwner != "")
				writer.WriteAttributeString("GroupOwner", groupOwner);
			if (bGroupItemOnly)
				writer.WriteAttributeString("GroupItemOnly", XmlConvert.ToString(bGroupItemOnly));
			if (!bEnableSubstitute)
				writer.WriteAttributeString("EnableSubstitute", XmlConvert.ToString(bEnableSubstitute));
			if (bCanChangeSource)
				writer.WriteAttributeString("CanChangeSource", XmlConvert.ToString(bCanChangeSource));
			if (childNodeThreshold != -1)
				writer.WriteAttributeString("ChildNodeThreshold", XmlConvert.ToString(childNodeThreshold));

			if (SubstitutableShapes.Count > 0)
				writer.WriteAttributeString("SubstitutableShapes", SubstitutableShapes.ToCommaString());

			// Child elements are written in this order: presentations, groups, images, methods,
			// views, decorations. ReadXml accepts them in any order.
			for (int n = 0; n < presentations.Count; n++)
				presentations[n].WriteXml(writer);
			for (int n = 0; n < groups.Count; n++)
				groups[n].WriteXml(writer);
			for (int n = 0; n < images.Count; n++)
				images[n].WriteXml(writer);
			for (int n = 0; n < methods.Count; n++)
				methods[n].WriteXml(writer);
			for (int n = 0; n < views.Count; n++)
				views[n].WriteXml(writer);
			for (int n = 0; n < Decorations.Count; n++)
				Decorations[n].WriteXml(writer);
			writer.WriteEndElement();

		}
		/// <summary>
		/// Matches the main source or any extra image by exact ItemSource string.
		/// </summary>
		public bool HasImage(string aSource)
		{
			if ((source != null) && (source.ItemSource == aSource))
				return true;
			for (int n = 0; n < images.Count; n++)
				if (images[n].ItemSource == aSource)
					return true;
			return false;
		}
		/// <summary>
		/// Both Name and Caption come from className, since ShowName returns it. Only query-based
		/// groups with a non-empty query become children, each named after the group's class name.
		/// </summary>
		public QueryInfoObject ScanForQueries()
		{
			QueryInfoObject ret = new QueryInfoObject();
			ret.Name = className;
			ret.Caption = ShowName;
			ret.Owner = this;
			for (int n = 0; n < groups.Count; n++)
			{
				AlfaNodeGroup grp = groups[n];
				if ((grp.GroupType == NodeGroupType.QueryBased) && (grp.Query != ""))
				{
					QueryInfo info = new QueryInfo();
					info.Name = grp.ClassName;
					info.Query = grp.Query;
					ret.AddChildInfo(info);
				}
			}
			return ret;
		}
	}
}
