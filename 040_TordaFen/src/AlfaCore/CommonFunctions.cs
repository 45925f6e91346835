/*
 * GPStyle holds one named visual style (size, background, padding, hand cursor, font and four
 * borders), turns it into CSS text and saves and loads it as XML. Property names recorded through
 * AddUsedRule act as a filter: CSS output, XML attributes and XML child elements carry only those
 * names, and ReadXmlAttributes parses back only those names, so the used-rule list must be filled
 * before attributes are read. GetCssString writes one block for the style and then one block per
 * substyle, where each substyle supplies its own rule list but the values come from this style's
 * fields. Building a style with a container registers it there, and Remove takes it out again.
 * GPStyleArray gives typed indexing over a designer node list.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;

using QuanoLix;

namespace AlfaCore
{
	public class GPStyle : GPStyleBase
	{
        #region Properties

		protected string name = "";
		protected string displayName = "";
        protected string comment = "";

        /// <summary>
        /// Width starts at 0 with Auto units; SizeUnitToString maps Auto to an empty string, so an
        /// untouched width that is marked used comes out as "width: 0" with no unit.
        /// </summary>
        private int   width      = 0;
        private GPElementSizeUnit widthUnits = GPElementSizeUnit.Auto;
        private int   height     = 0;
        private Color backgroundColor = Color.Transparent;

        private int padding = 0;
        private int paddingLeft = 0;
        private int paddingRight = 0;
        private int paddingTop = 0;
        private int paddingBottom = 0;

		/// <summary>
		/// Unlike the other values, the hand cursor is not checked against any rule list:
		/// GetCssContent emits it whenever it is true, and the XML methods here never write or read
		/// it.
		/// </summary>
		protected bool bHandCursor = false;

        protected GPFont          font = new GPFont();
        
        /// <summary>
        /// These names are the same strings ReadXmlContents compares against child element names
        /// when it dispatches to each border.
        /// </summary>
        protected GPBorderSytle   borderLeft =   new GPBorderSytle("borderLeft");
        protected GPBorderSytle   borderTop =    new GPBorderSytle("borderTop");
        protected GPBorderSytle   borderRight =  new GPBorderSytle("borderRight");
        protected GPBorderSytle   borderBottom = new GPBorderSytle("borderBottom");

		protected bool bVisibleInDesigner = true; // only CSS properties that are supported in GPGrid designer

		/// <summary>
		/// When non-empty, this replaces the style's own name in CSS selectors, so the block
		/// applies on hover of the named style instead.
		/// </summary>
		protected string hoverOf = "";

		// Dynamic application of style elements: only the rules listed here are written to CSS and XML.
		private AlfaStrArray usedRules = new AlfaStrArray();

		// Rules that should always be generated in the CSS class, even if they are also set by an inline style.
		private AlfaStrArray rulesToForceInheritance = new AlfaStrArray();

		// to store substyles
		private List<GPSubstyle> substyles = new List<GPSubstyle>();

		// the container that holds this style
		protected GPstylesContainer container = null;

		#endregion

        #region Methods

        public GPStyle( GPProject aProject ) : base( aProject )
		{		   
		}

		/// <summary>
		/// The style calls AddStyle before name and displayName are assigned, so at that moment
		/// both are still empty strings.
		/// </summary>
		public GPStyle( GPstylesContainer aContainer, string aName, string aDisplayName) : this( aContainer.Project )
		{
			container = aContainer;
			container.AddStyle( this );

			name = aName;
			displayName = aDisplayName;
		}

		#endregion

        #region Accessors

		public string Name
		{
			get{ return name; }
		}

		public override string DisplayName
		{
			get{ return displayName; }
		}

		public override GPDesignerNodeType Type
		{
			get{ return GPDesignerNodeType.Style; }
		}

		public string Comment
		{
			get{ return comment; }

			set{ comment = value; }
		}

		public bool HandCursor
		{
			get{ return bHandCursor; }

			set{ bHandCursor = value; }
		}

        public int Width
        {
            get { return width; }

            set { width = value; }
        }

        public GPElementSizeUnit WidthUnits
        {
            get { return widthUnits; }

            set { widthUnits = value; }
        }

		public int Height
		{
			get{ return height; }

			set{ height = value;}
		}

		public Color BackgroundColor
		{
			get{ return backgroundColor; }

			set{ backgroundColor = value; }
		}

		public int Padding
		{
			get { return padding; }

			set { padding = value; }
		}

		public int PaddingLeft
		{
			get { return paddingLeft; }

			set { paddingLeft = value; }
		}

		public int PaddingRight
		{
			get { return paddingRight; }

			set { paddingRight = value; }
		}

		public int PaddingTop
		{
			get { return paddingTop; }

			set { paddingTop = value; }
		}

		public int PaddingBottom
		{
			get { return paddingBottom; }

			set { paddingBottom = value; }
		}

		public GPFont Font
		{
			get{ return font; }
		}

		public GPBorderSytle BorderLeft
		{
			get{ return borderLeft; }
		}

		public GPBorderSytle BorderTop
		{
			get{ return borderTop; }
		}

		public GPBorderSytle BorderRight
		{
			get{ return borderRight; }
		}

		public GPBorderSytle BorderBottom
		{
			get{ return borderBottom; }
		}

		public bool VisibleInDesigner
		{
			get{ return bVisibleInDesigner; }
			set{ bVisibleInDesigner = value; }
		}

		public string HoverOf
		{
			get{ return hoverOf; }
			set{ hoverOf = value; }
		}

		#endregion

        #region Public methods

		/// <summary>
		/// The base removal runs first; the container is only told when one was given at
		/// construction, so styles built with the project-only constructor skip this step.
		/// </summary>
		public override void Remove()
		{
			base.Remove();

			if ( container != null )
			{
				container.RemoveStyle( this );
			}
		}

        #region Rules

		/// <summary>
		/// A property counts as used when IndexOf finds its name in the given list; callers pass
		/// either usedRules, the inheritance list or a substyle's rule list.
		/// </summary>
		public bool IsPropertyUsed( string aPropName, AlfaStrArray props )
		{
			bool bRet = ( props.IndexOf( aPropName ) >= 0 );

			return bRet;
		}

		public bool IsPropertyUsed( string aPropName )
		{
			bool bRet = IsPropertyUsed( aPropName, usedRules );

			return bRet;
		}

		public void AddUsedRule( string aRuleName )
		{
			usedRules.Adjoin( aRuleName );
		}
        #endregion

        #region Substyles

		/// <summary>
		/// Nothing checks for an existing substyle of the same name, so adding a name twice stores
		/// two entries; GetSubstyle returns the first, while GetCssString emits a block for each.
		/// </summary>
		public GPSubstyle AddSubstyle( string aSubstyleName )
		{
            var substyleToAdd = new GPSubstyle( aSubstyleName );
			substyles.Add( substyleToAdd );

			return substyleToAdd;
		}


        /// <summary>
        /// Joins the two names with an underscore, for example "header" and "title" give
        /// "header_title".
        /// </summary>
        public string GetSubstyleCSSName(string aStyleName, string aSubstyleName)
        {
            return aStyleName + "_" + aSubstyleName;
        }

		/// <summary>
		/// Linear search by exact name; it returns null when no substyle matches.
		/// </summary>
		public GPSubstyle GetSubstyle(string aSubstyleName)
		{
			GPSubstyle foundStyle = null;
            for ( int i = 0; i < substyles.Count; i++ )
			{
                GPSubstyle substyleIter = substyles[i];
				if ( substyleIter.Name == aSubstyleName )
				{
					foundStyle = substyleIter;
                    break;
				}
			}

            return foundStyle;
        }

		/// <summary>
		/// Uses the same membership test as IsPropertyUsed, but against the list of rules that must
		/// stay in the CSS class even when an inline style also sets them.
		/// </summary>
		public bool IsPropertyInherited( string aPropName )
		{
			bool bRet = IsPropertyUsed( aPropName, rulesToForceInheritance );

			return bRet;
		}

		public void AddInheritedRule( string aRuleName )
		{
			rulesToForceInheritance.Adjoin( aRuleName );
		}

        #endregion
        #region Css

        public string GetCssString(bool bRtl)
        {
            string sReturn = "";

            if (comment != "")
            {
                sReturn += "/* " + comment + " */" + Environment.NewLine;
            }

            string selector = name;
            if ( hoverOf != "" )
			{
                selector = hoverOf + ":hover";
			}
            sReturn += "." + selector + Environment.NewLine + "{" + Environment.NewLine;

			// The main block is filtered by this style's usedRules.
			sReturn += GetCssContent(bRtl);

            sReturn += "}" + Environment.NewLine + Environment.NewLine;

			for ( int i = 0; i < substyles.Count; i++ )
			{
				GPSubstyle substyleIter = substyles[i];

				// The selector is reset for every substyle because the previous pass overwrote it
				// with a full substyle selector.
				selector = Name;

				// a hover style puts ':hover' after the substyle selector of the style it belongs to
				string sHoverRule = "";
				if ( hoverOf != "" )
				{
					selector = hoverOf;
					sHoverRule = ":hover";
				}

                selector = GetSubstyleCSSName(selector, substyleIter.Name) + sHoverRule;
                sReturn += "." + selector + Environment.NewLine + "{" + Environment.NewLine;

				// Only the substyle's rule list decides which properties appear; the values
				// themselves are this style's fields.
				sReturn += GetCssContent( substyleIter.UsedRules, bRtl );

				sReturn += "}" + Environment.NewLine + Environment.NewLine;
			}

            return sReturn;
        }

		/// <summary>
		/// Builds the declarations in a fixed order: height, width, background, padding and its
		/// four sides, cursor, font, then the four borders. Each one is added only when its name is
		/// in usedProps, except the cursor.
		/// </summary>
		public virtual string GetCssContent( AlfaStrArray usedProps, bool bRtl)
		{
			string sReturn = "";

			if ( IsPropertyUsed( "Height", usedProps ) )
			{
				// Height always uses px, while width takes its unit from widthUnits.
				sReturn += GPStyleRulesInlineNames.GetRuleString( "height", height.ToString( CultureInfo.InvariantCulture ) + "px" );
			}

			if ( IsPropertyUsed( "Width", usedProps ) )
			{
				sReturn += GPStyleRulesInlineNames.GetRuleString( "width", this.width.ToString(CultureInfo.InvariantCulture) + SizeUnitToString(this.widthUnits) );
			}

			if ( IsPropertyUsed( "BackgroundColor", usedProps ) )
			{
				// Background goes out through ColorTranslator.ToHtml, so known colors come out by
				// name and others as a hex string.
				sReturn += GPStyleRulesInlineNames.GetRuleString( "background-color", ColorTranslator.ToHtml( backgroundColor ) );
			}

			if ( IsPropertyUsed( "Padding", usedProps ) )
			{
				sReturn += GPStyleRulesInlineNames.GetRuleString( "padding", padding.ToString( CultureInfo.InvariantCulture ) + "px" );
			}

			// In right-to-left output the left and right sides swap: with bRtl true and
			// PaddingLeft 5, this line produces "padding-right" with 5px. PaddingRight mirrors it
			// below, and top and bottom stay as they are.
			if ( IsPropertyUsed( "PaddingLeft", usedProps ) )
			{
				sReturn += GPStyleRulesInlineNames.GetRuleString( !bRtl ? "padding-left" : "padding-right", paddingLeft.ToString( CultureInfo.InvariantCulture ) + "px" );
			}
			if ( IsPropertyUsed( "PaddingTop", usedProps ) )
			{
				sReturn += GPStyleRulesInlineNames.GetRuleString( "padding-top", paddingTop.ToString( CultureInfo.InvariantCulture ) + "px" );
			}
			if ( IsPropertyUsed( "PaddingRight", usedProps ) )
			{
				sReturn += GPStyleRulesInlineNames.GetRuleString( !bRtl ? "padding-right" : "padding-left", paddingRight.ToString( CultureInfo.InvariantCulture ) + "px" );
			}
			if ( IsPropertyUsed( "PaddingBottom", usedProps ) )
			{
				sReturn += GPStyleRulesInlineNames.GetRuleString( "padding-bottom", paddingBottom.ToString( CultureInfo.InvariantCulture ) + "px" );
			}

			if ( bHandCursor )
			{
				sReturn += GPStyleRulesInlineNames.GetRuleString( "cursor", "pointer" );
			}

			if ( IsPropertyUsed( "Font", usedProps ) )
			{
				sReturn += font.GetCssContents();
			}

			// Borders get the bRtl flag as well; any side swapping for them happens inside
			// GPBorderSytle.
			if ( IsPropertyUsed( "BorderLeft", usedProps ) )
			{
				sReturn += borderLeft.GetCssContents( bRtl );
			}
			if ( IsPropertyUsed( "BorderTop", usedProps ) )
			{
				sReturn += borderTop.GetCssContents( bRtl );
			}
			if ( IsPropertyUsed( "BorderRight", usedProps ) )
			{
				sReturn += borderRight.GetCssContents( bRtl );
			}
			if ( IsPropertyUsed( "BorderBottom", usedProps ) )
			{
				sReturn += borderBottom.GetCssContents( bRtl );
			}

			return sReturn;
		}

		/// <summary>
		/// Default overload used for the style's own block, filtered by this style's usedRules.
		/// </summary>
		public virtual string GetCssContent( bool bRtl)
		{
			return GetCssContent( usedRules, bRtl );
		}

        #endregion

		#endregion
        #region Public static functions

		/// <summary>
		/// Parses with ColorTranslator.FromHtml, which accepts forms such as "#FF0000" or a known
		/// color name; ColorToXml is its counterpart and produces strings this method can read
		/// back.
		/// </summary>
		public static Color ColorFromXml( string colorString )
		{
			Color returnCol = ColorTranslator.FromHtml( colorString );

			return returnCol;
		}

		public static string ColorToXml(Color aColor)
		{
            string retText = ColorTranslator.ToHtml( aColor );

			return retText;
		}

		#endregion
        #region Xml

		/// <summary>
		/// The XML element is named after the style's name, so the name must be a valid XML element
		/// name.
		/// </summary>
		protected override void WriteOpeningXmlTag( AlfaXmlWriter xmlWriter )
		{
			xmlWriter.WriteStartElement( name );
		}

		/// <summary>
		/// Adds size, background and padding attributes after the base class has written its own,
		/// each one only when its rule is used. WidthUnits is written only together with Width, as
		/// the enum member's name.
		/// </summary>
		protected override void WriteStartElement( AlfaXmlWriter xmlWriter )
		{
			base.WriteStartElement( xmlWriter );

			// save the size
			if ( IsPropertyUsed( "Height" ) )
			{
				xmlWriter.WriteAttributeString( "Height", height.ToString( CultureInfo.InvariantCulture ) );
			}

			if ( IsPropertyUsed( "Width" ) )
			{
                xmlWriter.WriteAttributeString("Width", width.ToString(CultureInfo.InvariantCulture));
                xmlWriter.WriteAttributeString("WidthUnits", widthUnits.ToString());
			}

			// other parameters
			if ( IsPropertyUsed( "BackgroundColor" ) )
			{
				xmlWriter.WriteAttributeString( "BackgroundColor", ColorToXml( backgroundColor ) );
			}

			if ( IsPropertyUsed( "Padding" ) )
			{
				xmlWriter.WriteAttributeString( "Padding", padding.ToString( CultureInfo.InvariantCulture ) );
			}

			if ( IsPropertyUsed( "PaddingLeft" ) )
			{
				xmlWriter.WriteAttributeString( "PaddingLeft", paddingLeft.ToString( CultureInfo.InvariantCulture ) );
			}
			if ( IsPropertyUsed( "PaddingTop" ) )
			{
				xmlWriter.WriteAttributeString( "PaddingTop", paddingTop.ToString( CultureInfo.InvariantCulture ) );
			}
			if ( IsPropertyUsed( "PaddingRight" ) )
			{
				xmlWriter.WriteAttributeString( "PaddingRight", paddingRight.ToString( CultureInfo.InvariantCulture ) );
			}
			if ( IsPropertyUsed( "PaddingBottom" ) )
			{
				xmlWriter.WriteAttributeString( "PaddingBottom", paddingBottom.ToString( CultureInfo.InvariantCulture ) );
			}
		}

        /// <summary>
        /// Font and borders are written as child elements, again only for used rules; each one
        /// writes its own element.
        /// </summary>
        protected override void WriteXmlContent(AlfaXmlWriter xmlWriter)
        {
			if ( IsPropertyUsed( "Font" ) )
			{
				font.WriteXml(xmlWriter);
			}

			if ( IsPropertyUsed( "BorderLeft" ) )
			{
				borderLeft.WriteXml(xmlWriter);
			}
			if ( IsPropertyUsed( "BorderTop" ) )
			{
				borderTop.WriteXml(xmlWriter);
			}
			if ( IsPropertyUsed( "BorderRight" ) )
			{
				borderRight.WriteXml(xmlWriter);
			}
			if ( IsPropertyUsed( "BorderBottom" ) )
			{
				borderBottom.WriteXml(xmlWriter);
			}
        }

		/// <summary>
		/// Reading is filtered by usedRules just like writing, so AddUsedRule must run before this
		/// method or the values are skipped. An attribute that is missing or empty leaves the
		/// current field value unchanged.
		/// </summary>
		protected override void ReadXmlAttributes( XmlTextReader xmlReader )
		{
			base.ReadXmlAttributes( xmlReader );

			string attrValue = "";

			// size
			if ( IsPropertyUsed( "Width" ) )
			{
			    attrValue = GetXmlAttributeString(xmlReader, "Width");
			    if (attrValue != "")
			    {
			        // If the text is not a valid integer, TryParse still assigns its out argument
			        // and sets width to 0; the padding and height reads behave the same way.
			        Int32.TryParse(attrValue, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture, out width);

                    // WidthUnits is read only when a Width attribute is present, which matches how
                    // WriteStartElement pairs the two. The enum name is matched without regard to
                    // case.
                    attrValue = GetXmlAttributeString(xmlReader, "WidthUnits");
                    if (attrValue != "")
                    {
                        // If the name matches no member, Enum.TryParse sets widthUnits to the
                        // enum's zero value.
                        Enum.TryParse(attrValue, true, out widthUnits);
                    }
                }
			}

            if ( IsPropertyUsed( "Height" ) )
			{
				attrValue = GetXmlAttributeString( xmlReader, "Height" );
				if ( attrValue != "" )
				{
					Int32.TryParse( attrValue, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture, out height );
				}
			}

			// other properties
			if ( IsPropertyUsed( "BackgroundColor" ) )
			{
				attrValue = GetXmlAttributeString( xmlReader, "BackgroundColor" );
				if ( attrValue != "" )
				{
					backgroundColor = GPStyle.ColorFromXml( attrValue );
				}
			}

			if ( IsPropertyUsed( "Padding" ) )
			{
				attrValue = GetXmlAttributeString( xmlReader, "Padding" );
				if ( attrValue != "" )
				{
					Int32.TryParse( attrValue, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture, out padding );
				}
			}
			if ( IsPropertyUsed( "PaddingLeft" ) )
			{
				attrValue = GetXmlAttributeString( xmlReader, "PaddingLeft" );
				if ( attrValue != "" )
				{
					Int32.TryParse( attrValue, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture, out paddingLeft );
				}
			}
			if ( IsPropertyUsed( "PaddingRight" ) )
			{
				attrValue = GetXmlAttributeString( xmlReader, "PaddingRight" );
				if ( attrValue != "" )
				{
					Int32.TryParse( attrValue, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture, out paddingRight );
				}
			}
			if ( IsPropertyUsed( "PaddingTop" ) )
			{
				attrValue = GetXmlAttributeString( xmlReader, "PaddingTop" );
				if ( attrValue != "" )
				{
					Int32.TryParse( attrValue, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture, out paddingTop );
				}
			}
			if ( IsPropertyUsed( "PaddingBottom" ) )
			{
				attrValue = GetXmlAttributeString( xmlReader, "PaddingBottom" );
				if ( attrValue != "" )
				{
					Int32.TryParse( attrValue, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture, out paddingBottom );
				}
			}
		}
		
		/// <summary>
		/// Child elements are dispatched by name to the font or to the matching border, whether or
		/// not that rule is in usedRules. An empty element such as &lt;name/&gt; has no children,
		/// so nothing is read.
		/// </summary>
		public override void ReadXmlContents(XmlTextReader xmlReader)
        {
            if (!xmlReader.IsEmptyElement)
            {
                // The loop stops at the first end tag it meets. For that tag to be the style
                // element's own, each child ReadXml must leave the reader past the child's closing
                // tag.
                while (xmlReader.Read())
                {
                    if (xmlReader.NodeType == XmlNodeType.Element)
                    {
                        // The font is looked up as "gpfont", so this name has to match what
                        // font.WriteXml writes.
                        if (xmlReader.Name == "gpfont")
                        {
                            font.ReadXml(xmlReader);
                        }
                        if (xmlReader.Name == "borderTop")
                        {
                            borderTop.ReadXml(xmlReader);
                        }
                        if (xmlReader.Name == "borderLeft")
                        {
                            borderLeft.ReadXml(xmlReader);
                        }
                        if (xmlReader.Name == "borderBottom")
                        {
                            borderBottom.ReadXml(xmlReader);
                        }
                        if (xmlReader.Name == "borderRight")
                        {
                            borderRight.ReadXml(xmlReader);
                        }
                    }
                    else if (xmlReader.NodeType == XmlNodeType.EndElement)
                    {
                        break;
                    }
                }
            }
        }


		#endregion
        #region Private methods

		/* translate the units of size (width) from their enum values to a string */
		private string SizeUnitToString(GPElementSizeUnit aUnit)
		{
            // Px maps to "px" and Percent to "%"; Auto and any other unit give an empty string, so
            // the width is emitted without a unit.
            string sRet = "";

			switch (aUnit)
			{
                case GPElementSizeUnit.Px:
                    sRet = "px";
                    break;

                case GPElementSizeUnit.Percent:
                    sRet = "%";
                    break;
			}

            return sRet;
		}

        #endregion
	}

	/// <summary>
	/// The typed indexer casts stored nodes to GPStyle; reading an index that holds any other node
	/// type throws InvalidCastException.
	/// </summary>
	public class GPStyleArray : GPDesignerNodeArray
	{
		public GPStyleArray() : base() {}

		new public GPStyle this[int index]
		{
			get{ return (GPStyle)base[index]; }
			set{ base[index] = value; }
		}
	}
}
