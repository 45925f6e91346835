/*
 * Defines two XML-persisted definition objects derived from AlfaObjectDef: AlfaAppDef for an
 * application and AlfaExplorerDef for an explorer view. Each keeps its settings in private fields
 * behind plain properties and moves them to and from an XML element named by its XMLTAG. WriteXml
 * emits the scalar settings as attributes, then child elements for methods (plus nodes for
 * explorers) and finally the tech info. ReadXml reverses this by scanning the attributes, then the
 * child elements, until the first end tag it meets. Each class has its own static counter behind
 * CreateName, and the explorer also exposes ScanForQueries, which wraps itself in a
 * QueryInfoObject.
 */
using Newtonsoft.Json;
using System;
using System.Drawing;
using System.Xml;
using System.Xml.Serialization;

namespace QuanoLix
{
    /// <summary>
    /// Definition of one application, holding its window limits, appearance, listed explorers,
    /// methods and tech info, and stored as a TorlafenApplication XML element.
    /// </summary>
    public class AlfaAppDef : AlfaObjectDef, IComparable, IIxviDexInfo
	{
        /// <summary>
        /// Element name used by WriteXml and returned by XmlElementTag; ReadXml does not check the
        /// name of the element it is handed.
        /// </summary>
        public const string XMLTAG = "AlfaApplication";
		/// <summary>
		/// JsonIgnore keeps this fixed tag out of Json.NET output.
		/// </summary>
		[JsonIgnore]
		public override string XmlElementTag
		{
			get { return XMLTAG; }
		}

		/// <summary>
		/// Shared by every instance of this class and advanced only by CreateName; AlfaExplorerDef
		/// keeps a separate counter of its own.
		/// </summary>
		private static int id = 1;
		private string comment = "";

		private string guid = "";
		private string caption = "";
		private string assemblyName = "";
		private string assemblyClass = "";
		/// <summary>
		/// The 600 by 400 minimum stays in effect unless ReadXml finds a MinWidth or MinHeight
		/// attribute.
		/// </summary>
		private int minWidth = 600;
		private int minHeight = 400;
		private bool bVisible = true;
        private bool bHideExplorers;
        private string smallIcon = "";
		private string largeIcon = "";
		/// <summary>
		/// Stored in XML as an HTML colour string; a fresh object starts with WhiteSmoke.
		/// </summary>
		private Color bkgColor = Color.WhiteSmoke;
		/// <summary>
		/// Filled from AlfaMethod child elements and emptied at the start of each ReadXml.
		/// </summary>
		private AlfaMethodArray methods = new AlfaMethodArray();
		private AlfaStrArray explorers = new AlfaStrArray();
		/// <summary>
		/// Read in place from an IxviDexInfo child and written as the last child; ReadXml never
		/// replaces this instance.
		/// </summary>
		private IxviDexInfo techInfo = new IxviDexInfo(false, true);
		private AlfaAppType appType;
		private int seqNum;
		private AlfaStrArray baseClasses = new AlfaStrArray();
		private string helpFile = "";
		private string helpIndex = "";


		public AlfaAppDef()
		{
		}

		/// <summary>
		/// Sets only the name; caption stays empty until it is assigned or read.
		/// </summary>
		public AlfaAppDef(string aName)
		{
			this.name = aName;
		}

		static public string CreateName()
		{
			// Post-increment uses the counter before advancing it, so the first call yields
			// "Application_1" and the second "Application_2"; the counter starts again at 1 for
			// each process.
			string strRetVal = "Application_" + id++.ToString();
			return strRetVal;
		}

		public AlfaAppType  AppType { 
			get { return appType;  }
			set { appType = value; }
		}




		public AlfaStrArray BaseClasses
		{
			get { return baseClasses; }
			set { baseClasses = value; }
		}

		public int SeqNum
		{
			get { return seqNum; }
			set { seqNum = value; }
		}

		public Color BColor
		{
			get { return bkgColor; }
			set { bkgColor = value; }
		}
		public string Comment
		{
			get
			{
				return this.comment;
			}
			set
			{
				this.comment = value;
			}
		}
		public string Guid
		{
			get
			{
				return this.guid;
			}
			set
			{
				this.guid = value;
			}
		}


		public string Caption
		{
			get
			{
				return this.caption;
			}
			set
			{
				this.caption = value;
			}
		}

		public int MinWidth
		{
			get
			{
				return this.minWidth;
			}
			set
			{
				this.minWidth = value;
			}
		}
		public int MinHeight
		{
			get
			{
				return this.minHeight;
			}
			set
			{
				this.minHeight = value;
			}
		}
		public string AssemblyName
		{
			get
			{
				return this.assemblyName;
			}
			set
			{
				this.assemblyName = value;
			}
		}
		public string AssemblyClass
		{
			get
			{
				return this.assemblyClass;
			}
			set
			{
				this.assemblyClass = value;
			}
		}
		public bool Visible
		{
			get
			{
				return this.bVisible;
			}
			set
			{
				this.bVisible = value;
			}
		}
		public bool HideExplorers
        {
			get
			{
				return this.bHideExplorers;
			}
			set
			{
				this.bHideExplorers = value;
			}
		}



		public AlfaStrArray Explorers
		{
			get
			{
				return this.explorers;
			}
			set
			{
				this.explorers = value;
			}
		}

		/// <summary>
		/// There is no setter; callers change the contents of the returned array, not the
		/// reference.
		/// </summary>
		public AlfaMethodArray Methods
		{
			get
			{
				return this.methods;
			}
		}

		public IxviDexInfo TechInfo
		{
			get
			{
				return this.techInfo;
			}
			set
			{
				this.techInfo = value;
			}
		}

		public string SmallIcon
		{
			get
			{
				return this.smallIcon;
			}
			set
			{
				this.smallIcon = value;
			}
		}

		public string LargeIcon
		{
			get
			{
				return this.largeIcon;
			}
			set
			{
				this.largeIcon = value;
			}
		}


		public string HelpFile
		{
			get
			{
				return this.helpFile;
			}
			set
			{
				this.helpFile = value;
			}
		}

		public string HelpIndex
		{
			get
			{
				return this.helpIndex;
			}
			set
			{
				this.helpIndex = value;
			}
		}


		/// <summary>
		/// Orders by name using culture-sensitive string comparison; an argument of another type
		/// throws InvalidCastException, and a null argument fails when def.name is read.
		/// </summary>
		public int CompareTo(Object anObj)
		{
			AlfaAppDef def = (AlfaAppDef)anObj;

			return name.CompareTo(def.name);
		}

		public override string ToString()
		{
			return this.name;
		}


		public override void ReadXml(XmlReader reader)
		{
			// Clearing first stops a second ReadXml on the same instance from appending duplicate
			// explorers and methods; baseClasses is instead replaced only when its attribute is
			// present.
			this.explorers.Clear();
			this.methods.Clear();

			// Attributes are handled in document order and unknown names are skipped. A value
			// rejected by Enum.Parse or XmlConvert throws out of ReadXml and leaves the object
			// partly filled.
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				// Name, ShortName and Caption all assign caption, so the last of them in attribute
				// order wins. WriteXml emits Caption after Name and ShortName, so a round trip
				// restores the stored caption even when it is empty.
				if (reader.Name == "Name")
				{
					this.name = reader.Value;
					this.caption = reader.Value;
				}
				else if (reader.Name == "ShortName")
				{
					this.shortName = reader.Value;
					this.caption = reader.Value;
				}
				else if (reader.Name == "BaseClasses")
				{
					// Replaces the list with a fresh one split on commas, the separator
					// ToCommaString uses when writing.
					this.baseClasses = new AlfaStrArray(reader.Value, ',');
				}
				else if (reader.Name == "Type")
				{
					// The parse ignores case and accepts the member name that Enum.GetName writes
					// in WriteXml.
					this.appType = (AlfaAppType)Enum.Parse(typeof(AlfaAppType), reader.Value, true);
				}
				else if (reader.Name == "Guid")
				{
					this.guid = reader.Value;
				}
				else if (reader.Name == "Caption")
				{
					this.caption = reader.Value;
				}
				else if (reader.Name == "Comments")
				{
					this.comment = reader.Value;
				}
				else if (reader.Name == "SeqNum")
				{
					this.seqNum = XmlConvert.ToInt32(reader.Value);
				}
				else if (reader.Name == "BackColor")
				{
					// A colour that FromHtml rejects is only logged, so bkgColor keeps its earlier
					// value, which is WhiteSmoke on a new object.
					try
					{
						this.bkgColor = ColorTranslator.FromHtml(reader.Value);
					}
					catch (Exception e)
					{
						LogHelper.WriteDebug(LogSubjects.System, e.Message, e, false, "ReadXml", "C:\\a\\1\\s\\Core\\QuanoLix\\Defs.cs", 2306);
					}
				}
				else if (reader.Name == "MinWidth")
				{
					this.minWidth = XmlConvert.ToInt32(reader.Value);
				}
				else if (reader.Name == "MinHeight")
				{
					this.minHeight = XmlConvert.ToInt32(reader.Value);
				}
				else if (reader.Name == "AssemblyName")
				{
					this.assemblyName = reader.Value;
				}
				else if (reader.Name == "AssemblyClass")
				{
					this.assemblyClass = reader.Value;
				}
				else if (reader.Name == "Explorers")
				{
					// Explorer names are split on commas, the form ToCommaString produces in
					// WriteXml.
					this.explorers.Set(reader.Value, ',');
				}
				else if (reader.Name == "Visible")
				{
					this.bVisible = XmlConvert.ToBoolean(reader.Value);
				}
				else if (reader.Name == "HideExplorers")
				{
					this.bHideExplorers = XmlConvert.ToBoolean(reader.Value);
				}
				else if (reader.Name == "SmallIcon")
				{
					this.smallIcon = reader.Value;
				}
				else if (reader.Name == "LargeIcon")
				{
					this.LargeIcon = reader.Value;
				}
				else if (reader.Name == "XmlDef")
				{
					this.XmlDef = reader.Value;
				}
				else if (reader.Name == "HelpFile")
				{
					this.helpFile = reader.Value;
				}
				else if (reader.Name == "HelpIndex")
				{
					this.helpIndex = reader.Value;
				}
			}

			// Move the reader back to the element node.
			reader.MoveToElement();
			// A self-closing element has no children and no end tag of its own, so reading further
			// would consume the nodes that follow it in the parent.
			if (reader.IsEmptyElement)
			{
				return;
			}
			//Get all contained objects (methods and tech info)
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						if (reader.Name == "AlfaMethod")
						{
							AlfaMethod method = new AlfaMethod();
							method.ReadXml(reader);
							this.methods.Add(method);
						}
						else if (reader.Name == "IxviDexInfo")
						{
							this.techInfo.ReadXml(reader);
						}
						break;
					// Returns with the reader on this element's end tag, and the caller moves past
					// it.
					case XmlNodeType.EndElement: //<TorlafenApplication>
						return;
				}
			}
		}

		public override void WriteXml(
		AlfaXmlWriter xmlWriter)
		{
			// All attributes must be written before the first child element, so the scalar
			// settings come first, then the methods, then the tech info.
			xmlWriter.WriteStartElement(XMLTAG);

			xmlWriter.WriteAttributeString("Name", name);
			xmlWriter.WriteAttributeString("ShortName", this.shortName);
			// Writes the enum member name, which the case-insensitive Enum.Parse in ReadXml turns
			// back into the value.
			xmlWriter.WriteAttributeString("Type", Enum.GetName(typeof(AlfaAppType), this.appType));
			xmlWriter.WriteAttributeString("Guid", this.guid);
			xmlWriter.WriteAttributeString("SeqNum", XmlConvert.ToString(seqNum));
			xmlWriter.WriteAttributeString("Caption", this.caption);
			xmlWriter.WriteAttributeString("Comments", this.comment);
			xmlWriter.WriteAttributeString("AssemblyName", this.assemblyName);
			xmlWriter.WriteAttributeString("AssemblyClass", this.assemblyClass);
			xmlWriter.WriteAttributeString("MinWidth", XmlConvert.ToString(this.minWidth));
			xmlWriter.WriteAttributeString("MinHeight", XmlConvert.ToString(this.minHeight));
			xmlWriter.WriteAttributeString("SmallIcon", this.smallIcon);
			xmlWriter.WriteAttributeString("LargeIcon", this.largeIcon);
			xmlWriter.WriteAttributeString("Visible", XmlConvert.ToString(this.bVisible));
			xmlWriter.WriteAttributeString("HideExplorers", XmlConvert.ToString(this.bHideExplorers));
			xmlWriter.WriteAttributeString("Explorers", this.explorers.ToCommaString());
			// ToHtml gives a colour name or a hex string, and both forms are accepted by FromHtml
			// on read.
			xmlWriter.WriteAttributeString("BackColor", ColorTranslator.ToHtml(this.bkgColor));
			// Empty optional values are left out; on read, a missing XmlDef, HelpFile or HelpIndex
			// leaves that field at its current value.
			if (this.XmlDef != "")
			{
				xmlWriter.WriteAttributeString("XmlDef", this.XmlDef);
			}
			if (this.helpFile != "")
			{
				xmlWriter.WriteAttributeString("HelpFile", this.helpFile);
			}
			if (this.helpIndex != "")
			{
				xmlWriter.WriteAttributeString("HelpIndex", this.helpIndex);
			}

			// An empty list is omitted, and on read a missing attribute leaves baseClasses
			// unchanged.
			if (this.baseClasses.Count > 0)
			{
				xmlWriter.WriteAttributeString("BaseClasses", this.baseClasses.ToCommaString());
			}


			for (int i = 0; i < this.methods.Count; i++)
			{
				this.methods[i].WriteXml(xmlWriter);
			}

			this.techInfo.WriteXml(xmlWriter);
			xmlWriter.WriteEndElement();
		}


		/// <summary>
		/// These overrides return true whatever the state, so Name, ShortName and XmlDef always
		/// count as serialized and deserialized wherever these flags are consulted.
		/// </summary>
		public override bool ShouldSerializeName()
		{
			return true;
		}

		public override bool ShouldSerializeShortName()
		{
			return true;
		}

		public override bool ShouldSerializeXmlDef()
		{
			return true;
		}

		public override bool ShouldDeserializeName()
		{
			return true;
		}

		public override bool ShouldDeserializeShortName()
		{
			return true;
		}

		public override bool ShouldDeserializeXmlDef()
		{
			return true;
		}



	}


	/// <summary>
	/// Definition of one explorer view, holding its node tree, methods, display options and tech
	/// info, and stored as a TorlafenExplorer XML element.
	/// </summary>
	public class AlfaExplorerDef : AlfaObjectDef, IComparable, IIxviDexInfo, IAlfaQueryScan
	{
        /// <summary>
        /// Element name for explorers, used by WriteXml and XmlElementTag.
        /// </summary>
        public const string XMLTAG = "AlfaExplorer";
		public override string XmlElementTag
		{
			get { return XMLTAG; }
		}
		

		/// <summary>
		/// Counter for this class only, independent of AlfaAppDef's, so "Explorer_1" and
		/// "Application_1" can both be produced.
		/// </summary>
		private static int id = 1;

		private string guid = "";
		private string caption = "";
		private string comment = "";
		private string parameters = "";
		private string assemblyName = "";
		private string assemblyClass = "";
		private string contextClass = "";
		private string searchView = "";
        /// <summary>
        /// Auto-properties default to true; both are always written and are read back as booleans.
        /// </summary>
        public bool CanCreateBookmark { get; set; } = true;
        public bool CanCreateExpressView { get; set; } = true;
		private bool bVisible = true;
		/// <summary>
		/// Defaults to true; WriteXml stores it only when false, so a missing attribute means true
		/// on a fresh object.
		/// </summary>
		private bool bHasRescanButton = true;
		private bool bHasObjectView = true;
		private bool bRootExpandable;
		private string objectSelector = "";
		private QuanoLix.ExplorerType explType = QuanoLix.ExplorerType.Explorer;
		private ExplorerAppearance appearance = ExplorerAppearance.Tree;
		private AlfaMethodArray methods = new AlfaMethodArray();
		private AlfaExplNodeDefArray nodes = new AlfaExplNodeDefArray();

		/// <summary>
		/// Read and written in place like the application's tech info, but created with different
		/// constructor flags.
		/// </summary>
		private IxviDexInfo techInfo = new IxviDexInfo(true, true);
		private int seqNum;
		/// <summary>
		/// Row height of 22 is used when no ItemHeight attribute is present.
		/// </summary>
		private int itemHeight = 22;
		private DetailsNavigationType detailsNavType = DetailsNavigationType.LinkNavigator;
		private AlfaStrArray baseClasses = new AlfaStrArray();
		private string helpFile = "";
		private string helpIndex = "";

		public AlfaExplorerDef()
		{
		}

		public AlfaExplorerDef(string aName)
		{
			this.name = aName;
		}

		public DetailsNavigationType DetailsNavigationType
		{
			get { return detailsNavType; }
			set { detailsNavType = value; }
		}


		public AlfaStrArray BaseClasses
		{
			get { return baseClasses; }
			set { baseClasses = value; }
		}

		static public string CreateName()
		{
			// Post-increment gives "Explorer_1" on the first call and "Explorer_2" on the next.
			string strRetVal = "Explorer_"+ id++.ToString();
			return strRetVal;
		}

		public string ContextClass
		{
			get { return contextClass; }
			set { contextClass = value; }
		}
		public int SeqNum
		{
			get { return seqNum; }
			set { seqNum = value; }
		}

		public int ItemHeight
		{
			get { return itemHeight; }
			set { itemHeight = value; }
		}


		public string ObjectSelector
		{
			get { return objectSelector; }
			set { objectSelector = value; }
		}

		public string SearchView
		{
			get
			{
				return this.searchView;
			}
			set
			{
				this.searchView = value;
			}
		}

		public string Caption
		{
			get
			{
				return this.caption;
			}
			set
			{
				this.caption = value;
			}
		}
		public string Parameters
		{
			get
			{
				return this.parameters;
			}
			set
			{
				this.parameters = value;
			}
		}

		public string Comment
		{
			get
			{
				return this.comment;
			}
			set
			{
				this.comment = value;
			}
		}
		public bool Visible
		{
			get
			{
				return this.bVisible;
			}
			set
			{
				this.bVisible = value;
			}
		}
		public bool HasRescanButton
		{
			get
			{
				return this.bHasRescanButton;
			}
			set
			{
				this.bHasRescanButton = value;
			}
		}

		public bool HasObjectView
		{
			get
			{
				return this.bHasObjectView;
			}
			set
			{
				this.bHasObjectView = value;
			}
		}


		public string Guid
		{
			get
			{
				return this.guid;
			}
			set
			{
				this.guid = value;
			}
		}
		public string AssemblyName
		{
			get
			{
				return this.assemblyName;
			}
			set
			{
				this.assemblyName = value;
			}
		}
		public string AssemblyClass
		{
			get
			{
				return this.assemblyClass;
			}
			set
			{
				this.assemblyClass = value;
			}
		}

		public AlfaExplNodeDefArray Nodes
		{
			get
			{
				return this.nodes;
			}
		}

		public AlfaMethodArray Methods
		{
			get
			{
				return this.methods;
			}
		}

		public IxviDexInfo TechInfo
		{
			get
			{
				return this.techInfo;
			}
			set
			{
				this.techInfo = value;
			}
		}

		public ExplorerAppearance Appearance
		{
			get
			{
				return this.appearance;
			}
			set
			{
				this.appearance = value;
			}
		}

		public ExplorerType ExplorerType
		{
			get
			{
				return this.explType
					; }
			set
			{
				this.explType = value;
			}
		}
		public bool IsRootExpandable
		{
			get
			{
				return this.bRootExpandable;
			}
			set
			{
				this.bRootExpandable = value;
			}
		}


		public string HelpFile
		{
			get
			{
				return this.helpFile;
			}
			set
			{
				this.helpFile = value;
			}
		}

		public string HelpIndex
		{
			get
			{
				return this.helpIndex;
			}
			set
			{
				this.helpIndex = value;
			}
		}


		/// <summary>
		/// Sorts by name with culture-sensitive comparison; an argument that is not an
		/// AlfaExplorerDef throws InvalidCastException.
		/// </summary>
		public int CompareTo(Object anObj)
		{
			AlfaExplorerDef def = (AlfaExplorerDef)anObj;

			return name.CompareTo(def.name);
		}

		public override string ToString()
		{
			return this.name;
		}

		public override void ReadXml(XmlReader reader)
		{
			// Unlike AlfaAppDef.ReadXml, this does not clear nodes or methods first, so reading
			// into an instance that already holds them adds to the lists. Name and ShortName also
			// leave caption alone here.
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				if (reader.Name == "Name")
				{
					this.name = reader.Value;
				}
				else if (reader.Name == "ShortName")
				{
					this.shortName = reader.Value;
				}
				else if (reader.Name == "BaseClasses")
				{
					this.baseClasses = new AlfaStrArray(reader.Value, ',');
				}
				else if (reader.Name == "SeqNum")
				{
					this.seqNum = XmlConvert.ToInt32(reader.Value);
				}
				else if (reader.Name == "ItemHeight")
				{
					this.itemHeight = XmlConvert.ToInt32(reader.Value);
				}
				else if (reader.Name == "Caption")
				{
					this.caption = reader.Value;
				}
				else if (reader.Name == "SearchView")
				{
					this.searchView = reader.Value;
				}
				else if (reader.Name == "Guid")
				{
					this.guid = reader.Value;
				}
				else if (reader.Name == "Comments")
				{
					this.comment = reader.Value;
				}
				else if (reader.Name == "Parameters")
				{
					this.parameters = reader.Value;
				}
				else if (reader.Name == "AssemblyName")
				{
					this.assemblyName = reader.Value;
				}
				else if (reader.Name == "AssemblyClass")
				{
					this.assemblyClass = reader.Value;
				}
				else if (reader.Name == "Visible")
				{
					this.bVisible = XmlConvert.ToBoolean(reader.Value);
				}
				else if (reader.Name == "HasRescanButton")
				{
					this.bHasRescanButton = XmlConvert.ToBoolean(reader.Value);
				}
				else if (reader.Name == "HasObjectView")
				{
					this.bHasObjectView = XmlConvert.ToBoolean(reader.Value);
				}
				else if (reader.Name == "IsRootExpandable")
				{
					this.bRootExpandable = XmlConvert.ToBoolean(reader.Value);
				}
				else if (reader.Name == "Navigator" ||
					reader.Name == "ObjectSelector")
				{
					this.objectSelector = reader.Value;
				}
				else if (reader.Name == "ContextClass")
				{
					this.contextClass = reader.Value;
				}
				else if (reader.Name == "ExplorerType")
				{
					this.explType = (QuanoLix.ExplorerType)Enum.Parse(typeof(QuanoLix.ExplorerType), reader.Value, true);					
				}
				else if (reader.Name == "Appearance")
				{
					this.appearance = (QuanoLix.ExplorerAppearance)Enum.Parse(typeof(QuanoLix.ExplorerAppearance), reader.Value, true);
				}
				else if (reader.Name == "DetailsNavigationType")
				{
					this.detailsNavType = (DetailsNavigationType)Enum.Parse(typeof(DetailsNavigationType), reader.Value, true);
				}
				else if (reader.Name == "XmlDef")
				{
					this.XmlDef = reader.Value;
				}
				else if (reader.Name == "Category")
				{
					// category is inherited; WriteXml writes it only when it is nonzero, so zero
					// is restored through the attribute being absent.
					this.category = XmlConvert.ToInt32(reader.Value);
				}
				else if (reader.Name == "HelpFile")
				{
					this.helpFile = reader.Value;
				}
				else if (reader.Name == "HelpIndex")
				{
					this.helpIndex = reader.Value;
				}
				else if (reader.Name == "CanCreateBookmark")
				{
					this.CanCreateBookmark = XmlConvert.ToBoolean(reader.Value);
				}
				else if (reader.Name == "CanCreateExpressView")
				{
					this.CanCreateExpressView = XmlConvert.ToBoolean(reader.Value);
				}

			}

			// Move the reader back to the element node.
			reader.MoveToElement();
			// Same reason as in AlfaAppDef: a self-closing element has no children, and reading
			// further would consume its siblings.
			if (reader.IsEmptyElement)
			{
				return;
			}
			//Get all contained objects (explorer nodes, methods and tech info)
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						// Children may come in any order; WriteXml puts methods first, then nodes,
						// then the tech info.
						if (reader.Name == "AlfaExplorerNode")
						{
							AlfaExplNodeDef def = new AlfaExplNodeDef();
							def.ReadXml(reader);
							// The back-reference to this explorer is set only after the node's own
							// ReadXml returns, so that read cannot use Explorer.
							def.Explorer = this;
							this.nodes.Add(def);
						}
						else if (reader.Name == "AlfaMethod")
						{
							AlfaMethod method = new AlfaMethod();
							method.ReadXml(reader);
							this.methods.Add(method);
						}
						else if (reader.Name == "IxviDexInfo")
						{
							this.techInfo.ReadXml(reader);
						}
						break;
					// Same requirement as in AlfaAppDef: every child reader must stop on its own
					// end tag, or this loop ends early.
					case XmlNodeType.EndElement: //<TorlafenExplorer>
						return;
				}
			}
		}

		public override void WriteXml(
		AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XMLTAG);

			xmlWriter.WriteAttributeString("Name", name);
			xmlWriter.WriteAttributeString("ShortName", this.shortName);
			xmlWriter.WriteAttributeString("Caption", this.caption);
			xmlWriter.WriteAttributeString("Guid", this.guid);
			xmlWriter.WriteAttributeString("Comments", this.comment);
			xmlWriter.WriteAttributeString("SeqNum", XmlConvert.ToString(seqNum));
			xmlWriter.WriteAttributeString("ItemHeight", XmlConvert.ToString(itemHeight));
			xmlWriter.WriteAttributeString("AssemblyName", this.assemblyName);
			xmlWriter.WriteAttributeString("AssemblyClass", this.assemblyClass);
			xmlWriter.WriteAttributeString("Visible", XmlConvert.ToString(this.bVisible));
			// Only the non-default false value is stored; true is implied when the attribute is
			// missing.
			if (bHasRescanButton == false)
			{
				xmlWriter.WriteAttributeString("HasRescanButton", XmlConvert.ToString(this.bHasRescanButton));
			}
			// Reads through the HasObjectView property, which returns the bHasObjectView field
			// unchanged.
			xmlWriter.WriteAttributeString("HasObjectView", XmlConvert.ToString(this.HasObjectView));
			xmlWriter.WriteAttributeString("IsRootExpandable", XmlConvert.ToString(this.bRootExpandable));
			if (this.searchView != "")
			{
				xmlWriter.WriteAttributeString("SearchView", this.searchView);
			}
			if (this.parameters != "")
			{
				xmlWriter.WriteAttributeString("Parameters", this.parameters);
			}
			if (this.objectSelector != "")
			{
				xmlWriter.WriteAttributeString("ObjectSelector", this.objectSelector);
			}
			xmlWriter.WriteAttributeString("ContextClass", this.contextClass);
			xmlWriter.WriteAttributeString("ExplorerType", Enum.GetName(typeof(QuanoLix.ExplorerType), this.explType));
			xmlWriter.WriteAttributeString("Appearance", Enum.GetName(typeof(QuanoLix.ExplorerAppearance), this.appearance));
			xmlWriter.WriteAttributeString("DetailsNavigationType", Enum.GetName(typeof(DetailsNavigationType), this.detailsNavType));
			if (this.XmlDef != "")
			{
				xmlWriter.WriteAttributeString("XmlDef", this.XmlDef);
			}
			if (this.baseClasses.Count > 0)
			{
				xmlWriter.WriteAttributeString("BaseClasses", this.baseClasses.ToCommaString());
			}
			// Zero is left out, and on read that leaves the inherited category untouched.
			if (this.category != 0)
			{
				xmlWriter.WriteAttributeString("Category", XmlConvert.ToString(this.category));
			}
			if (this.helpFile != "")
			{
				xmlWriter.WriteAttributeString("HelpFile", this.helpFile);
			}
			if (this.helpIndex != "")
			{
				xmlWriter.WriteAttributeString("HelpIndex", this.helpIndex);
			}
			// Both flags are written even at their default of true.
			xmlWriter.WriteAttributeString("CanCreateBookmark", XmlConvert.ToString(this.CanCreateBookmark));
			xmlWriter.WriteAttributeString("CanCreateExpressView", XmlConvert.ToString(this.CanCreateExpressView));


			for (int i = 0; i < this.methods.Count; i++)
			{
				this.methods[i].WriteXml(xmlWriter);
			}

			// Nodes are written after methods, and each node writes its own child element.
			for (int i = 0; i < this.nodes.Count; i++)
			{
				this.nodes[i].WriteXml(xmlWriter);
			}
			this.techInfo.WriteXml(xmlWriter);
			xmlWriter.WriteEndElement();
		}


		public override bool ShouldSerializeName()
		{
			return true;
		}

		public override bool ShouldSerializeShortName()
		{
			return true;
		}

		/// <summary>
		/// Adds Category to the members whose serialize and deserialize flags always return true,
		/// alongside Name, ShortName and XmlDef.
		/// </summary>
		public override bool ShouldSerializeCategory()
		{
			return true;
		}

		public override bool ShouldSerializeXmlDef()
		{
			return true;
		}

		public override bool ShouldDeserializeName()
		{
			return true;
		}

		public override bool ShouldDeserializeShortName()
		{
			return true;
		}

		public override bool ShouldDeserializeCategory()
		{
			return true;
		}

		public override bool ShouldDeserializeXmlDef()
		{
			return true;
		}

		#region ITorlafenQueryScan Members

		/// <summary>
		/// Builds a new QueryInfoObject on each call, named after this explorer with the explorer
		/// itself as Owner, then lets GetQueryInfoForXmlDef add to it before it is returned.
		/// </summary>
		public QueryInfoObject ScanForQueries()
		{
			QueryInfoObject qio = new QueryInfoObject();
			qio.Name = this.name;
			qio.Owner = this;
			this.GetQueryInfoForXmlDef(qio);

			return qio;
		}

		#endregion
	}

}
