/*
 * Holds a presentation definition: grid and item layout sizes, colours, toolbar and button
 * switches, click actions, and the collections of items, buttons, methods and diagrams together
 * with a technical-info block. ReadXml fills the object from one XML element: it clears the
 * collections, applies each known attribute to its field, then walks the child elements into the
 * collections until it reaches the closing tag. WriteXml emits the same element: attributes first,
 * some only when they differ from a default, then the technical info, methods, items, buttons and
 * diagrams in that order. Set copies another instance through the same XML form. SetTag and
 * CompareTag track whether name and group changed.
 */
using System;
using System.Linq;

using System.Xml;
using System.Drawing;
using System.Text.Json.Serialization;


namespace QuanoLix
{
	public partial class AlfaPresentationDef : AlfaObjectDef, IComparable, IIxviDexInfo, IAlfaQueryScan, IButtonContainer, IAlfaDesignLightInfo
	{
        [JsonIgnore]
        public override string XmlElementTag { get { return XMLTAG; } }

		/// <summary>
		/// Element name written by WriteXml and used by Set as the element tag for the copy.
		/// </summary>
		public const string XMLTAG = "AlfaPresentationObject";

		/// <summary>
		/// Default for both the double-click and the click-navigation action; WriteXml leaves
		/// ClickNavigationAction out while it still equals this value.
		/// </summary>
		public const string NAVIGATE_ACTION_NAME = "Navigate";

		protected POOrientation	orientation = POOrientation.Horizonatl;
		protected string		guid = "";
		protected string		group = "";
		protected string		comment = "";
		protected string		assemblyName = "";
		protected string		assemblyClass = "";
		protected AlfaMethodArray 		methods = new AlfaMethodArray();
		protected IxviDexInfo	techInfo = new IxviDexInfo(true, true);
		protected string		parameters = "";
		/// <summary>
		/// Share of the area given to details; ReadXml keeps a parsed value inside (0, 1] and
		/// otherwise uses 0.5.
		/// </summary>
		float					detailsRatio = 0.7f;
		int						itemHeight = 32;
		int						itemWidth = 180;
		int						topMargin =  8;
		int						leftMargin = 8;
		int						distanceBetweenItems = 8;
        int                     minZoom = 40;
        int                     maxZoom = 300;
        int                     zoomStep = 20;
		Color					bkgColor = Color.FromArgb( 230, 242, 215 );
		Color					gridColor = Color.LightGray;
		Color					foreColor = Color.LightGray;
		Color					alternatingBackColor = Color.FromArgb( 230, 242, 215 );
		Color					itemSelColor = Color.Gold;
		Color					cellSelColor = Color.LightGray;
		int						selPenWidth = 2;
		Color					itemBkgColor = Color.White;
		Color                   itemBorderColor = Color.Gray;
        /// <summary>
        /// Read from the current GUI scheme when each instance is constructed, so a later scheme
        /// change does not affect instances that already exist.
        /// </summary>
        Color					itemTextColor = AlfaGuiScheme.CurrentScheme.AppFontColor;
		bool					bToolBar = true;
		bool					bCaptionBar = true;
		bool					bExportButton = true;
		bool					bDeleteButton = false;
		bool					bDetachButton = false;
		bool					bEditButton = false;
		bool					bNavigateButton = false;
		bool					bShowButton = false;
		bool					bZoomButton = false;
        bool                    bActionButton = false;
        bool					bAddBookmarkButton = true;
		bool					bDetailsArea = false;
        ActionBarStyle          actionBarStyle = ActionBarStyle.Matrix;
		int						detailsAreaHeight = 150;
		bool					bConfigurable = false;
		AlfaPresentationItemDefArray 	items = new AlfaPresentationItemDefArray();
        AlfaButtonArray					buttons = new AlfaButtonArray();
		string					contentObject = "";
		string					dblClickAction = NAVIGATE_ACTION_NAME;
		string					clickNavigationAction = NAVIGATE_ACTION_NAME;
		int						fixedRowCount = 1;
		int						fixedColCount = 1;
		/// <summary>
		/// Stored as a field of the struct type Size, so ReadXml can assign Width and Height on it
		/// in place; through a property those assignments would change a copy.
		/// </summary>
		Size					attrBoxSize = new Size( 55, 33 );
		Color					attrBColor = Color.WhiteSmoke;
		protected string		subType = "";
		protected bool			bButtonsAutoRescan = true;
		protected AlfaDiagramArray	diagrams = new AlfaDiagramArray();
		protected bool			bAllowWizardOverload = true;
        [JsonIgnore]
		protected object		ownerTag; 
        [JsonIgnore]
		public virtual object	OwnerTag
		{
			get { return ownerTag; }
			set { ownerTag = value; }
		}
		
		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public AlfaPresentationDef()
		{
			// Each new instance gets its own GUID; ReadXml overwrites it when the element carries
			// a Guid attribute.
			guid = AlfaGuid.New();
		}

		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public void Set( AlfaPresentationDef anObj)
		{
			// Copies by passing the source through its XML form under XMLTAG, so only what
			// WriteXml and ReadXml carry reaches this instance.
			XmlSerializableUtils.Copy( anObj, XMLTAG, this );
		}

		//////////////////////////////////////////////////////////////////////////////////////////////////				
        public bool IsConfigurable
        {
			get { return bConfigurable;	}
			set { bConfigurable = value; }
        }

		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public bool AllowWizardOverload
		{
			get { return bAllowWizardOverload; }
			set { bAllowWizardOverload = value; }
		}
		
		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public bool ButtonsAutoRescan
		{
			get { return bButtonsAutoRescan; }
			set { bButtonsAutoRescan = value; }
		}

        //////////////////////////////////////////////////////////////////////////////////////////////////				
		public string Guid
		{
			get { return guid; }
			set { guid = value; }
		}

		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public string Group
		{
			get { return group; }
			set { group = value; }
		}
		
		//////////////////////////////////////////////////////////////////////////////////////////////////				
		[JsonIgnore]
		public string Comment
		{
			get { return comment; }
			set { comment = value; }
		}

		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public POOrientation Orientation
		{
			get { return orientation; }
			set { orientation = value; }
		}

		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public string ContentObject
		{
			get { return contentObject; }
			set { contentObject = value; }
		}

		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public ActionBarStyle ActionBarStyle
		{
			get { return actionBarStyle; }
			set { actionBarStyle = value; }
		}

		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public string DoubleClickAction
		{
			get { return dblClickAction; }
			set { dblClickAction = value; }
		}

	    //////////////////////////////////////////////////////////////////////////////////////////////////				
		public string ClickNavigationAction
		{
			get { return clickNavigationAction; }
			set { clickNavigationAction = value; }
		}
		
		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public Size AttrBoxSize
		{
			get { return attrBoxSize; }
			set { attrBoxSize = value; }
		}

		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public Color AttrBColor
		{
			get { return attrBColor; }
			set { attrBColor = value; }
		}

		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public string AssemblyName
		{
			get { return assemblyName; }
			set { assemblyName = value; }
		}
		
		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public string AssemblyClass
		{
			get { return assemblyClass; }
			set { assemblyClass = value; }
		}
		
		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public string Parameters
		{
			get { return parameters; }
			set { parameters = value; }
		}
		
		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public Color BColor
		{
			get { return bkgColor; }
			set { bkgColor = value; }
		}

		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public Color AlternatingBackColor
		{
			get { return alternatingBackColor; }
			set { alternatingBackColor = value; }
		}
		
		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public Color FColor
		{
			get { return foreColor; }
			set { foreColor = value; }
		}
		
		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public Color GridColor
		{
			get { return gridColor; }
			set { gridColor = value; }
		}
		
		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public Color ItemSelectColor
		{
			get { return itemSelColor; }
			set { itemSelColor = value; }
		}

		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public Color CellSelectColor
		{
			get { return cellSelColor; }
			set { cellSelColor = value; }
		}
		
		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public int FixedColCount
		{
			get { return fixedColCount; }
			set { fixedColCount = value; }
		}
		
		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public int FixedRowCount
		{
			get { return fixedRowCount; }
			set { fixedRowCount = value; }
		}
		
		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public int SelectPenWidth
		{
			get { return selPenWidth; }
			set { selPenWidth = value; }
		}

		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public Color ItemBColor
		{
			get { return itemBkgColor; }
			set { itemBkgColor = value; }
		}
		
		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public Color ItemTextColor
		{
			get { return itemTextColor; }
			set { itemTextColor = value; }
		}

		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public Color ItemBorderColor
		{
			get { return itemBorderColor; }
			set { itemBorderColor = value; }
		}

		//////////////////////////////////////////////////////////////////////////////////////////////////				
		[JsonIgnore]
		public int ColumnWidth
		{ get { return itemWidth; } set { itemWidth = value; } }


		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public float DetailsRatio
		{
			get { return detailsRatio; }
			set { detailsRatio = value; }
		}

		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public int ItemHeight
		{
			get { return itemHeight; }
			set { itemHeight = value; }
		}
		
		/////////////////////////////////////////////////////////////////////////////////////////////////				
		public int ItemWidth
		{
			get { return itemWidth; }
			set { itemWidth = value; }
		}
		
		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public int TopMargin
		{
			get { return topMargin; }
			set { topMargin = value; }
		}
		
		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public int LeftMargin
		{
			get { return leftMargin; }
			set { leftMargin = value; }
		}
		
		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public int DistanceBetweenItems
		{
			get { return distanceBetweenItems; }
			set { distanceBetweenItems = value; }
		}

		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public int MinZoom
		{
			get { return minZoom; }
			// Clamped to the range 40..100: a value of 20 is stored as 40, and 150 is stored as
			// 100.
			set { minZoom = Math.Max( 40, Math.Min( 100, value ) ); }
		}

		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public int MaxZoom
		{
			get { return maxZoom; }
			// Clamped to the range 100..300: a value of 50 is stored as 100, and 500 is stored as
			// 300.
			set { maxZoom = Math.Min( 300, Math.Max( 100, value ) ); }
		}

		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public int ZoomStep
		{
			get { return zoomStep; }
			set { zoomStep = value; }
		}

		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public int DetailsAreaHeight
		{
			get { return detailsAreaHeight; }
			set { detailsAreaHeight = value; }
		}
		
		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public bool HasDetailsArea
		{
			get { return bDetailsArea; }
			set { bDetailsArea = value; }
		}
        
		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public bool HasToolBar
		{
			get { return bToolBar; }
			set { bToolBar = value; }
		}

		//////////////////////////////////////////////////////////////////////////////////////////////////				
		[JsonIgnore]
		public bool HasCaptionBar
		{
			get { return bCaptionBar; }
			set { bCaptionBar = value; }
		}
		
		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public bool HasExportButton
		{
			get { return bExportButton; }
			set { bExportButton = value; }
		}
		
		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public bool HasDeleteButton
		{
			get { return bDeleteButton; }
			set { bDeleteButton = value; }
		}
		
		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public bool HasDetachButton
		{
			get { return bDetachButton; }
			set { bDetachButton = value; }
		}

		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public bool HasEditButton
		{
			get { return bEditButton; }
			set { bEditButton = value; }
		}

		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public bool HasNavigateButton
		{
			get { return bNavigateButton; }
			set { bNavigateButton = value; }
		}
		
		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public bool HasShowButton
		{
			get { return bShowButton; }
			set { bShowButton = value; }
		}
		
		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public bool HasZoomButton
		{
			get { return bZoomButton; }
			set { bZoomButton = value; }
		}

        //////////////////////////////////////////////////////////////////////////////////////////////////				
        [JsonIgnore]
        public bool HasStandardButtons
		{
			// The non-short-circuit | on bools still gives a logical OR. The result is false
			// whenever the toolbar is off. With the defaults it is true, because the export and
			// bookmark switches start true. The action button is not part of this check.
			get { return bToolBar && (bExportButton|bDetachButton|bDeleteButton|bEditButton|
			                  bNavigateButton|bShowButton|bZoomButton|bAddBookmarkButton); }
		}
		
		//////////////////////////////////////////////////////////////////////////////////////////////////				
		[JsonIgnore]
		public bool HasAddBookmarkButton
		{
			get { return bAddBookmarkButton; }
			set { bAddBookmarkButton = value; }
		}
		
		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public bool HasActionButton
		{
			get { return bActionButton; }
			set { bActionButton = value; }
		}
		
		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public string SubType
		{
			get	{ return subType; }
			set	{ subType = value; }
		}

		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public AlfaPresentationItemDefArray Items
		{
			get { return items; }
		}
		
		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public AlfaButtonArray Buttons
		{
			get { return buttons; }
		}

		//////////////////////////////////////////////////////////////////////////////////////////////////				
		[JsonIgnore]
		public AlfaStrArray ButtonNames
		{
			// Builds a new list of the current button names each time, in button order, so
			// changing the returned list does not touch the buttons.
			get
			{
				AlfaStrArray names = new AlfaStrArray();
				for( int i = 0; i < buttons.Count; i++ )
					names.Add( buttons[i].Name );
				return names;
			}
			// Rebuilds the button list in the order of the given names, looking each one up among
			// the existing buttons. A name with no match is skipped, and any existing button not
			// named is dropped. For example, buttons A, B, C with names [C, X, A] become [C, A]. A
			// null value throws at value.Count.
			set
			{
				AlfaButtonArray a = new AlfaButtonArray();
				for( int i = 0; i < value.Count; i++ )
				{
					AlfaButton b = buttons.FindByName( value[i] );
					if ( b != null )
						a.Add( b );
				}
				buttons = a;
			}
		}

		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public AlfaButtonArray GetAllButtons()
		{
			// Starts from an empty array and lets each top-level button append into it through
			// GetAllChildren, so the result depends on what that method adds for each button.
			AlfaButtonArray arr = new AlfaButtonArray();
			for( int i = 0; i < buttons.Count; i++ )
			{	buttons[i].GetAllChildren( arr );
			}
			return arr;
		}
		
		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public AlfaMethodArray Methods
		{
			get { return methods; }
		}
		
		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public AlfaDiagramArray Diagrams
		{
			get { return diagrams; }
		}

        //////////////////////////////////////////////////////////////////////////////////////////////////				
        public int CompareTo( object anObj )
		{
			// The cast throws for any object that is not a TorlafenPresentationDef, and a null
			// argument also fails. Ordering uses the name's culture-sensitive string comparison.
			AlfaPresentationDef obj = (AlfaPresentationDef)anObj;
			return name.CompareTo( obj.name );
		}

		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public override string ToString()
		{
			// Returns the bare name, which is also the key CompareTo orders by.
			return name;
		}
		
		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public IxviDexInfo TechInfo
		{
			get { return techInfo; }
			set { techInfo = value; }
		}
		
		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public void AddMethod( AlfaMethod aMethod )
		{
			methods.Add( aMethod );
		}
		
		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public AlfaMethod FindMethodByType( string aMethodType )
		{
			// Returns null both when the method list is missing and when FindByType finds nothing.
			if ( methods == null )
				return null;
			return methods.FindByType( aMethodType );
		}
		
		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public void FindMethodsByType( string aMethodType, AlfaMethodArray array )
		{
			// Appends matches to the caller's array without clearing it first, so repeated calls
			// accumulate. A missing method list leaves the array unchanged.
			if ( methods == null )
				return;
				
			for( int i = 0; i < methods.Count; i++ )
			{	
				AlfaMethod method = methods[i];
				// String == compares ordinally and case-sensitively, so "Load" does not match
				// "load".
				if ( method.Type == aMethodType )
					array.Add( method );
			}
		}

		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public override void ReadXml( XmlReader reader )
		{
			// The collections are emptied first so that reading into an existing instance replaces
			// its children rather than appending to them. Scalar fields are not reset, so any
			// attribute absent from the element keeps its current value.
			buttons.Clear(); 
			items.Clear();
			diagrams.Clear();
			methods.Clear();

			int i;
			string attrName;

			// Walks the attributes by index; a name not listed in the switch is ignored.
			for( i = 0; i < reader.AttributeCount; i++ )
			{	reader.MoveToAttribute(i);
				attrName = reader.Name;

				switch( attrName )
				{

					case "Name": 						name = reader.Value; break;
    				case "Guid":						guid = reader.Value; break;
    				case "Group":						group = reader.Value; break;
    				case "SubType":						subType = reader.Value; break;
    				case "ContentObject":				contentObject = reader.Value; break;
    				case "AssemblyName":				assemblyName = reader.Value; break;
    				case "AssemblyClass":				assemblyClass = reader.Value; break;
    				case "Parameters":					parameters = reader.Value; break;
    				// XmlDef and the other members assigned here without a declaration in this
    				// class come from the base definition type.
    				case "XmlDef":						XmlDef = reader.Value; break;

					case "DoubleClickAction":
						dblClickAction = reader.Value;
	                    break;

					case "ClickNavigationAction":
						clickNavigationAction = reader.Value;
	                    break;

					// Each colour attribute is parsed with ColorTranslator.FromHtml, which accepts
					// forms such as "#FF0000" or a known name like "Gold". On a parse failure the
					// exception is logged and the previous colour stays in place.
					case "ForeColor":
						try
						{
							foreColor = ColorTranslator.FromHtml(reader.Value);
						}
						catch( Exception anEx )
						{	LogHelper.WriteDebug( LogSubjects.System, anEx.Message, anEx );
						}
	                    break;

					case "BackColor":
						try
						{
							bkgColor = ColorTranslator.FromHtml(reader.Value);
						}
						catch( Exception anEx )
						{	LogHelper.WriteDebug( LogSubjects.System, anEx.Message, anEx );
						}
	                    break;

					case "AlternatingBackColor":
						try
						{
							alternatingBackColor = ColorTranslator.FromHtml(reader.Value);
						}
						catch( Exception anEx )
						{	LogHelper.WriteDebug( LogSubjects.System, anEx.Message, anEx );
						}
	                    break;

					case "GridColor":
						try
						{
							gridColor = ColorTranslator.FromHtml(reader.Value);
						}
						catch( Exception anEx )
						{	LogHelper.WriteDebug( LogSubjects.System, anEx.Message, anEx );
						}
	                    break;

					case "CellSelectColor":
						try
						{
							cellSelColor = ColorTranslator.FromHtml(reader.Value);
						}
						catch( Exception anEx )
						{	LogHelper.WriteDebug( LogSubjects.System, anEx.Message, anEx );
						}
	                    break;

					case "ItemSelectColor":
					// Two attribute names feed the same field; if both are present, the one read
					// later in attribute order wins.
					case "SelectColor":
						try
						{
							itemSelColor = ColorTranslator.FromHtml(reader.Value);
						}
						catch( Exception anEx )
						{	LogHelper.WriteDebug( LogSubjects.System, anEx.Message, anEx );
						}
	                    break;

					case "ItemBackColor":
						try
						{
							itemBkgColor = ColorTranslator.FromHtml(reader.Value);
						}
						catch( Exception anEx )
						{	LogHelper.WriteDebug( LogSubjects.System, anEx.Message, anEx );
						}
	                    break;

					case "ItemTextColor":
						try
						{
							itemTextColor = ColorTranslator.FromHtml(reader.Value);
							// A transparent text colour is replaced by black after parsing.
							if ( itemTextColor == Color.Transparent )
								itemTextColor = Color.Black;
						}
						catch( Exception anEx )
						{	LogHelper.WriteDebug( LogSubjects.System, anEx.Message, anEx );
						}
	                    break;

					case "ItemBorderColor":
						try
						{
							itemBorderColor = ColorTranslator.FromHtml(reader.Value);
						}
						catch( Exception anEx )
						{	LogHelper.WriteDebug( LogSubjects.System, anEx.Message, anEx );
						}
	                    break;

					// XmlConvert.ToInt32 throws on text that is not a valid integer or is out of
					// range. These integer cases have no try block, so such an error leaves
					// ReadXml with the collections already cleared.
					case "FixedRowCount":		fixedRowCount = XmlConvert.ToInt32( reader.Value ); break;
					case "FixedColCount":		fixedColCount = XmlConvert.ToInt32( reader.Value ); break;
					case "SelectPenWidth":		selPenWidth = XmlConvert.ToInt32( reader.Value ); break;
					case "ItemWidth":			itemWidth = XmlConvert.ToInt32( reader.Value ); break;

					// Alternate attribute name for the item width; WriteXml only ever emits
					// ItemWidth.
					case "ColWidth":			itemWidth = XmlConvert.ToInt32( reader.Value ); break;
					
					case "AttrBoxSize":
						// Expects "width;height", the same form WriteXml produces. For example,
						// "60;40" gives 60 by 40.
						AlfaStrArray sizeArr = new AlfaStrArray( reader.Value, ';' );
						if (sizeArr.Count != 2)
							continue;
						try
						{	attrBoxSize.Width = int.Parse( sizeArr[0] );
							attrBoxSize.Height = int.Parse( sizeArr[1] );
							// Each side is checked on its own against 10..100 and replaced when
							// outside. For example, "60;120" keeps width 60 and sets height to 33.
							// A non-numeric part throws from int.Parse and is logged; if the
							// second part is the bad one, the width has already been applied.
							if ( attrBoxSize.Width < 10 || attrBoxSize.Width > 100 )
								attrBoxSize.Width = 53;
							if ( attrBoxSize.Height < 10 || attrBoxSize.Height > 100 )
								attrBoxSize.Height = 33;
						}
						catch( Exception anEx )
						{	LogHelper.WriteDebug( LogSubjects.System, anEx.Message, anEx );
						}
	                    break;
					
					case "AttrBColor":
						try
						{
							attrBColor = ColorTranslator.FromHtml(reader.Value);
						}
						catch( Exception anEx )
						{	LogHelper.WriteDebug( LogSubjects.System, anEx.Message, anEx );
						}
	                    break;

					case "DetailsRatio":
					case "ColSplitRatio":
						try
						{	detailsRatio = (float)XmlConvert.ToDouble(reader.Value);
							if ( detailsRatio <= 0 || detailsRatio > 1 )
								detailsRatio = .5f;
						}
						catch( Exception anEx )
						{	LogHelper.WriteDebug( LogSubjects.System, anEx.Message, anEx );
						}
						break;
						
					case "ItemHeight":			itemHeight = XmlConvert.ToInt32( reader.Value ); break;
					case "TopMargin":			topMargin = XmlConvert.ToInt32( reader.Value ); break;
					case "LeftMargin":			leftMargin = XmlConvert.ToInt32( reader.Value ); break;

					case "DistanceBetweenItems":
						distanceBetweenItems = XmlConvert.ToInt32( reader.Value );
	                    break;

					case "MinZoom":			    minZoom = XmlConvert.ToInt32( reader.Value ); break;
					case "MaxZoom":			    maxZoom = XmlConvert.ToInt32( reader.Value ); break;
					case "ZoomStep":			zoomStep = XmlConvert.ToInt32( reader.Value ); break;

					case "ToolBar":				bToolBar = XmlConvert.ToBoolean( reader.Value ); break;
					// Enum.Parse ignores case here but throws for an unknown name, and nothing
					// here catches that exception.
					case "Orientation":			orientation = (POOrientation)Enum.Parse( typeof( POOrientation ), reader.Value, true ); break;
					case "CaptionBar":			bCaptionBar = true; break;
					case "EditButton":			bEditButton = XmlConvert.ToBoolean( reader.Value ); break;
					case "NavigateButton":		bNavigateButton = XmlConvert.ToBoolean( reader.Value ); break;
					case "ShowButton":			bShowButton = XmlConvert.ToBoolean( reader.Value ); break;
					case "DeleteButton":		bDeleteButton = XmlConvert.ToBoolean( reader.Value ); break;
					case "ExportButton":		bExportButton = XmlConvert.ToBoolean( reader.Value ); break;
					case "DetachButton":		bDetachButton = XmlConvert.ToBoolean( reader.Value ); break;
					case "ZoomButton":			bZoomButton = XmlConvert.ToBoolean( reader.Value ); break;
                    case "ActionButton":        bActionButton = XmlConvert.ToBoolean( reader.Value ); break;
					case "DetailsArea":			bDetailsArea = XmlConvert.ToBoolean( reader.Value ); break;
                    case "ActionBarStyle":      actionBarStyle = (ActionBarStyle)Enum.Parse( typeof( ActionBarStyle ), reader.Value, true ); break;
					case "DetailsAreaHeight":	detailsAreaHeight = XmlConvert.ToInt32( reader.Value ); break;

					case "IsConfigurable":		bConfigurable = XmlConvert.ToBoolean( reader.Value ); break;

					// The category is written back by WriteXml only when it is non-zero.
					case "Category":			category = XmlConvert.ToInt32( reader.Value );break;
					
					case "ButtonsAutoRescan":	bButtonsAutoRescan = XmlConvert.ToBoolean( reader.Value ); break;
                    
                    case "AllowWizardOverload": bAllowWizardOverload = XmlConvert.ToBoolean(reader.Value); break;

					case "Accessibility":		accessibility = AccessibilityUtils.Parse( reader.Value ); break;
					case "Visibility":			visibility = VisibilityUtils.Parse( reader.Value ); break;
					case "Customizabe":			bCustomizable = XmlConvert.ToBoolean( reader.Value ); break;
				}
			}
			
			diagrams.Clear();
			
			// After the attribute walk the reader sits on an attribute. Moving back to the element
			// makes IsEmptyElement describe the element itself; a self-closing element has no
			// children to read.
			reader.MoveToElement();
			if ( reader.IsEmptyElement )
				return;
			
			// воспроизведение поведения, которое в третьем фрейме было через аттрибут
			if ( name == "APP_LIGHT_DocumentApplication" )
			{
				reader.MoveToElement();
			}
			
			//Читаем следующие узлы
			while( reader.Read() )
			{
				switch( reader.NodeType )
				{
					case XmlNodeType.Element:
						attrName = reader.Name;
					
						switch( attrName )
						{
   							case "AlfaMethod":
								// Recreates the method list if it has been cleared to null, so a
								// definition whose list was removed can still load methods.
								if ( methods == null )
									methods = new AlfaMethodArray();
								AlfaMethod method = new AlfaMethod();
								method.ReadXml( reader );
								methods.Add( method );
								break;

							case "Item":
								AlfaPresentationItemDef item = new AlfaPresentationItemDef();
								item.ReadXml( reader );
								items.Add( item );
								break;

							// Matrix item elements are read into the same item list as plain Item
							// elements, so both tag names end up in one collection, in document
							// order.
							case "AlfaMatrixItem":
								AlfaPresentationItemDef mtxItem = new AlfaPresentationItemDef();
								mtxItem.ReadXml( reader );
								items.Add( mtxItem );
								break;

							// Both button tag names produce an AlfaButton in the same list, kept
							// in document order; WriteXml writes each back through the button's
							// own WriteXml.
							case "AlfaMatrixButton":
								AlfaButton btn = new AlfaButton();
								btn.ReadXml( reader );
								buttons.Add( btn );
								break;

							case "Button":
								AlfaButton button = new AlfaButton();
								button.ReadXml( reader );
								buttons.Add( button );
								break;

							case "AlfaDiagram":
								AlfaDiagram diagram = new AlfaDiagram();
								diagram.ReadXml( reader );
								diagrams.Add( diagram );
								break;

                            case "IxviDexInfo":
                                // Reads into the existing info object instead of replacing it, so
                                // anything that element does not set stays as it was.
                                techInfo.ReadXml( reader );
                                break;
						}
						break;
					case XmlNodeType.EndElement:
						return;
				}
			}
		}

		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public override void WriteXml( AlfaXmlWriter xmlWriter )
		{
			xmlWriter.WriteStartElement( XMLTAG );
			xmlWriter.WriteAttributeString( "Name", name );
			xmlWriter.WriteAttributeString( "Guid", guid );
			xmlWriter.WriteAttributeString( "Group", group );
			xmlWriter.WriteAttributeString( "AssemblyName", assemblyName );
			xmlWriter.WriteAttributeString( "AssemblyClass", assemblyClass );
			xmlWriter.WriteAttributeString( "Parameters", parameters );
			xmlWriter.WriteAttributeString( "SubType", subType );
			// Optional attributes such as XmlDef and ContentObject are written only when
			// non-empty; on read their absence leaves the field unchanged.
			if ( XmlDef != "" )
				xmlWriter.WriteAttributeString( "XmlDef", XmlDef );
			if ( contentObject != "" )
				xmlWriter.WriteAttributeString( "ContentObject", contentObject );

			// Enum.GetName writes the member name, which ReadXml parses back with Enum.Parse.
			xmlWriter.WriteAttributeString( "Orientation", Enum.GetName( typeof(POOrientation), orientation ) );
			// ColorTranslator.ToHtml writes a known colour by name and others as "#RRGGBB", both
			// forms FromHtml reads back.
			xmlWriter.WriteAttributeString( "BackColor", ColorTranslator.ToHtml( bkgColor ) );
			xmlWriter.WriteAttributeString( "AlternatingBackColor", ColorTranslator.ToHtml( alternatingBackColor ) );
			xmlWriter.WriteAttributeString( "ForeColor", ColorTranslator.ToHtml( foreColor ) );
			xmlWriter.WriteAttributeString( "GridColor", ColorTranslator.ToHtml( gridColor ) );
			xmlWriter.WriteAttributeString( "CellSelectColor", ColorTranslator.ToHtml( cellSelColor ) );
			xmlWriter.WriteAttributeString( "ItemSelectColor", ColorTranslator.ToHtml( itemSelColor ) );
			xmlWriter.WriteAttributeString( "SelectPenWidth", XmlConvert.ToString( selPenWidth ) );
			xmlWriter.WriteAttributeString( "ItemBackColor", ColorTranslator.ToHtml( itemBkgColor ) );
			xmlWriter.WriteAttributeString( "ItemTextColor", ColorTranslator.ToHtml( itemTextColor ) );
			xmlWriter.WriteAttributeString( "ItemBorderColor", ColorTranslator.ToHtml( itemBorderColor ) );
			xmlWriter.WriteAttributeString( "FixedColCount", XmlConvert.ToString( fixedColCount ) );
			xmlWriter.WriteAttributeString( "FixedRowCount", XmlConvert.ToString( fixedRowCount ) );
			xmlWriter.WriteAttributeString( "DetailsRatio", XmlConvert.ToString( detailsRatio ) );
			xmlWriter.WriteAttributeString( "ItemHeight", XmlConvert.ToString( itemHeight ) );
			xmlWriter.WriteAttributeString( "ItemWidth", XmlConvert.ToString( itemWidth ) );
			xmlWriter.WriteAttributeString( "TopMargin", XmlConvert.ToString( topMargin ) );
			xmlWriter.WriteAttributeString( "LeftMargin", XmlConvert.ToString( leftMargin ) );
			xmlWriter.WriteAttributeString( "ToolBar", XmlConvert.ToString( bToolBar ) );
			xmlWriter.WriteAttributeString( "EditButton", XmlConvert.ToString( bEditButton ) );
			xmlWriter.WriteAttributeString( "NavigateButton", XmlConvert.ToString( bNavigateButton ) );
			xmlWriter.WriteAttributeString( "ExportButton", XmlConvert.ToString( bExportButton ) );
			xmlWriter.WriteAttributeString( "ShowButton", XmlConvert.ToString( bShowButton ) );
			xmlWriter.WriteAttributeString( "DeleteButton", XmlConvert.ToString( bDeleteButton ) );
			xmlWriter.WriteAttributeString( "DetachButton", XmlConvert.ToString( bDetachButton ) );
			xmlWriter.WriteAttributeString( "ZoomButton", XmlConvert.ToString( bZoomButton ) );

            // Written only when true; a fresh instance starts false, so omitting it reads back as
            // the default.
            if (bActionButton)
            	xmlWriter.WriteAttributeString( "ActionButton", XmlConvert.ToString( bActionButton ) );
            
            xmlWriter.WriteAttributeString( "DetailsArea", XmlConvert.ToString( bDetailsArea ) );
			xmlWriter.WriteAttributeString( "DistanceBetweenItems", XmlConvert.ToString( distanceBetweenItems ) );
			xmlWriter.WriteAttributeString( "MinZoom", XmlConvert.ToString( minZoom ) );
			xmlWriter.WriteAttributeString( "MaxZoom", XmlConvert.ToString( maxZoom ) );
			xmlWriter.WriteAttributeString( "ZoomStep", XmlConvert.ToString( zoomStep ) );
			xmlWriter.WriteAttributeString( "ActionBarStyle", Enum.GetName(typeof(ActionBarStyle), actionBarStyle) );

            // The height is written only while the details area is on; when off, a read keeps
            // whatever height the instance already had.
            if ( bDetailsArea )
				xmlWriter.WriteAttributeString( "DetailsAreaHeight", XmlConvert.ToString( detailsAreaHeight ) );

            if ( IsConfigurable )
            	xmlWriter.WriteAttributeString( "IsConfigurable", XmlConvert.ToString( bConfigurable ) );

			if ( dblClickAction != "" )
				xmlWriter.WriteAttributeString( "DoubleClickAction", dblClickAction );

            // Written only when it differs from the Navigate default; a null action is written as
            // an empty string.
            if ( !NAVIGATE_ACTION_NAME.Equals( clickNavigationAction ) )
            {
                xmlWriter.WriteAttributeString("ClickNavigationAction", clickNavigationAction ?? String.Empty);
            }

            if ( category != 0 )
				xmlWriter.WriteAttributeString( "Category", XmlConvert.ToString( category ) );

			// Joined with ';' to match the two-part split in ReadXml; the default size gives
			// "55;33".
			xmlWriter.WriteAttributeString( "AttrBoxSize",
				XmlConvert.ToString( attrBoxSize.Width ) + ";" +
				XmlConvert.ToString( attrBoxSize.Height ) );
			xmlWriter.WriteAttributeString( "AttrBColor", ColorTranslator.ToHtml( attrBColor ) );

			// The attribute name here matches the case label in ReadXml character for character,
			// which is what lets the value load back.
			xmlWriter.WriteAttributeString( "Customizabe", XmlConvert.ToString( bCustomizable ) );
			xmlWriter.WriteAttributeString( "ButtonsAutoRescan", XmlConvert.ToString( bButtonsAutoRescan ) );

            // Written only when false, since the field starts true on a new instance.
            if( !bAllowWizardOverload )
            	xmlWriter.WriteAttributeString( "AllowWizardOverload", XmlConvert.ToString( bAllowWizardOverload ) );

			// Written with ToString and read back through AccessibilityUtils.Parse and
			// VisibilityUtils.Parse.
			xmlWriter.WriteAttributeString( "Accessibility", accessibility.ToString() );
			xmlWriter.WriteAttributeString( "Visibility", visibility.ToString() );

            // Children are written as technical info, methods, items, buttons, then diagrams.
            // ReadXml switches on each tag name, so it does not depend on this order.
            techInfo.WriteXml( xmlWriter );

			for( int i = 0; i < methods.Count; i++ )
				methods[i].WriteXml( xmlWriter );

			for( int i = 0; i < items.Count; i++ )
				items[i].WriteXml( xmlWriter );

			for( int i = 0; i < buttons.Count; i++ )
				buttons[i].WriteXml( xmlWriter );

			for( int i = 0; i < diagrams.Count; i++ )
				diagrams[i].WriteXml( xmlWriter );

			xmlWriter.WriteEndElement();
		}
        //////////////////////////////////////////////////////////////////////////////////////////////////				
		public override bool ShouldSerializeName() { return true; }
		public override bool ShouldSerializeCategory() { return true; }
		public override bool ShouldSerializeAccessibility() { return true; }
		public override bool ShouldSerializeVisibility() { return true; }
		public override bool ShouldSerializeXmlDef() { return true; }
		public override bool ShouldSerializeIsCustomizable() { return true; }

		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public override bool ShouldDeserializeName() { return true; }
		public override bool ShouldDeserializeCategory() { return true; }
		public override bool ShouldDeserializeAccessibility() { return true; }
		public override bool ShouldDeserializeVisibility() { return true; }
		public override bool ShouldDeserializeXmlDef() { return true; }
		public override bool ShouldDeserializeIsCustomizable() { return true; }
		
		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public override void SetTag()
		{
			// The tag is the plain concatenation of name and group; for example, name "Orders" and
			// group "Sales" give "OrdersSales".
			tag = name + group;
		}

		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public override bool CompareTag()
		{
			// True while the concatenation of name and group still equals the tag stored by the
			// last SetTag call.
			return tag == name + group;
		}

		//////////////////////////////////////////////////////////////////////////////////////////////////				
		public virtual QueryInfoObject ScanForQueries()
		{
			// Creates a query record carrying this definition's name and a reference back to this
			// object, then lets the inherited GetQueryInfoForXmlDef fill in the rest from the
			// XmlDef content.
			QueryInfoObject qio = new QueryInfoObject();
			qio.Name = name;
			qio.Owner = this;
			GetQueryInfoForXmlDef(qio);
			return qio;
		}
	}
}
