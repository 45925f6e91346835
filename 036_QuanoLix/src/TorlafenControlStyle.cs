/*
 * Holds the visual style of a control (colors, text attributes, four borders, padding, margin,
 * corner radius, line height and box shadow) and reads and writes it as a ControlStyle XML
 * element. A nested PropertiesUsage holds flags, saved as its own child element, that decide which
 * optional attributes WriteXml emits. ReadXml calls Clear first, then fills fields from attributes
 * and from Font, BoxShadow and PropUsage child elements, so anything absent keeps its cleared
 * value. Static factories build preset styles named by StyleNames codes, and Set and the copy
 * constructor rebuild another style's sub-objects instead of sharing them.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Resources;
using System.Xml;
using QuanoLix.Utilities;
using HtmlAgilityPack;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;


namespace QuanoLix
{
	public class AlfaControlStyle
	{
		public const string XMLTAG = "ControlStyle";
		string name = "";
		string alt = "";
		/// <summary>
		/// Clear reassigns these fields but leaves alt and propUsage untouched, and it does not
		/// reapply the font size of 12 that the constructor sets.
		/// </summary>
		Color bgColor = Color.Empty;
		Color foreColor = Color.Black;
		TextAttributes font = new TextAttributes();
		AlfaBorderStyle borderLeft = new AlfaBorderStyle();
		AlfaBorderStyle borderRight = new AlfaBorderStyle();
		AlfaBorderStyle borderTop = new AlfaBorderStyle();
		AlfaBorderStyle borderBottom = new AlfaBorderStyle();
		AlfaPadding	padding = new AlfaPadding(0);
		AlfaPadding	margin = new AlfaPadding(0);
		int			borderRadius = 0;
		/// <summary>
		/// -1 is the starting line height; WriteXml writes LineHeight on every call, so this value
		/// is stored explicitly rather than left out.
		/// </summary>
		int			lineHeight = -1;
		BoxShadow	boxShadow = new BoxShadow();
		/// <summary>
		/// Decides which optional attributes WriteXml emits; Clear does not replace it, and Set
		/// copies it only when asked to.
		/// </summary>
		PropertiesUsage propUsage = new PropertiesUsage();

		

		

		/// <summary>
		/// Flags, saved as a PropUsage element, that the enclosing style's WriteXml checks before
		/// writing BgColor, ForeColor, Padding, Margin and BorderRadius; ForeColor starts false and
		/// every other flag starts true.
		/// </summary>
		public class PropertiesUsage : IAlfaXmlSerializable
		{
			public const string TagName = "PropUsage";
			bool bShowName = true;
			bool bFont = true;
			bool bForeColor = false;
			bool bBackColor = true;
			bool bBorderRadius = true;
			bool bLineHeight = true;

			bool bPadding = true;
			bool bMargin = true;

			[JsonIgnore]
			public string XmlElementTag
			{
				get { return TagName; }
			}

			public bool ShowName
			{
				get { return bShowName; }
				set { bShowName = value;}
			}

			public bool Font
			{
				get { return bFont; }
				set {  bFont = value; }
			}

			public bool ForeColor
			{
				get { return bForeColor; }
				set { bForeColor = value; }
			}

			public bool BackColor
			{
				get { return bBackColor; }
				set { bBackColor = value; }
			}

			public bool BorderRadius
			{
				get { return bBorderRadius; }
				set { bBorderRadius = value; }
			}

			public bool LineHeight
			{
				get { return bLineHeight; }
				set { bLineHeight=value; }
			}

			public bool Padding
			{
				get { return bPadding; }
				set  { bPadding = value; }
			}

			public bool Margin
			{
				get { return bMargin; }
				set { bMargin = value;}
			}

			/// <summary>
			/// Copies all eight flags by value from another instance; a null aUsage throws a
			/// NullReferenceException.
			/// </summary>
			public void Set(PropertiesUsage aUsage)
			{
				bShowName = aUsage.bShowName;
				bFont = aUsage.bFont;
				bForeColor = aUsage.bForeColor;
				bBackColor = aUsage.bBackColor;
				bBorderRadius = aUsage.bBorderRadius;
				bLineHeight = aUsage.bLineHeight;
				bPadding = aUsage.bPadding;
				bMargin = aUsage.bMargin;
			}

			/// <summary>
			/// Read attribute from given XmlReader
			/// </summary>
			public void ReadXml(XmlReader reader)
			{
				// Each flag is parsed on its own: a missing or empty attribute keeps the current
				// value, and text that XmlConvert.ToBoolean rejects (it takes true, false, 1 and
				// 0) is logged at debug level and also keeps the value, so one bad attribute does
				// not stop the rest.
				string value = reader.GetAttribute("ShowName");
				if(value.HasContent())
				{
					try{
						bShowName = XmlConvert.ToBoolean(value);
					}catch(Exception e){
						LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
					}
				}

				value = reader.GetAttribute("Font");
				if(value.HasContent())
				{
					try{
						bFont = XmlConvert.ToBoolean(value);
					}catch(Exception e){
						LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
					}
				}

				value = reader.GetAttribute("ForeColor");
				if(value.HasContent())
				{
					try{
						bForeColor = XmlConvert.ToBoolean(value);
					}catch(Exception e){
						LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
					}
				}

				value = reader.GetAttribute("BackColor");
				if(value.HasContent())
				{
					try{
						bBackColor = XmlConvert.ToBoolean(value);
					}catch(Exception e){
						LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
					}
				}

				value = reader.GetAttribute("BorderRadius");
				if(value.HasContent())
				{
					try{
						bBorderRadius = XmlConvert.ToBoolean(value);
					}catch(Exception e){
						LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
					}
				}

				value = reader.GetAttribute("LineHeight");
				if(value.HasContent())
				{
					try{
						bLineHeight = XmlConvert.ToBoolean(value);
					}catch(Exception e){
						LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
					}
				}

				value = reader.GetAttribute("Padding");
				if(value.HasContent())
				{
					try{
						bPadding = XmlConvert.ToBoolean(value);
					}catch(Exception e){
						LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
					}
				}

				value = reader.GetAttribute("Margin");
				if(value.HasContent())
				{
					try{
						bMargin = XmlConvert.ToBoolean(value);
					}catch(Exception e){
						LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
					}
				}

				// skip the rest
				if(!reader.IsEmptyElement)
				{
					// Reading attributes does not move the reader, so for a non-empty element this
					// reads forward and discards everything up to the end tag named PropUsage,
					// leaving the reader on it; the style's ReadXml needs this because it returns
					// at the first end element it meets.
					while(reader.Read())  // move until next PropUsage
					{
						bool bBreak = false;
						if(reader.NodeType == XmlNodeType.EndElement)
						{
							if(reader.Name == TagName)
								bBreak = true;
						}

						if(bBreak)
							break;
					}
				}
				
			}

			public void WriteXml(AlfaXmlWriter writer)
			{
				// Every flag is written, even when it holds its default, so reading the element
				// back restores the exact set whatever the reader's starting values were.
				writer.WriteStartElement(TagName);

				writer.WriteAttributeString("ShowName", XmlConvert.ToString(bShowName));
				writer.WriteAttributeString("Font", XmlConvert.ToString(bFont));
				writer.WriteAttributeString("ForeColor", XmlConvert.ToString(bForeColor));
				writer.WriteAttributeString("BackColor", XmlConvert.ToString(bBackColor));
				writer.WriteAttributeString("BorderRadius", XmlConvert.ToString(bBorderRadius));
				writer.WriteAttributeString("LineHeight", XmlConvert.ToString(bLineHeight));
				writer.WriteAttributeString("Padding", XmlConvert.ToString(bPadding));
				writer.WriteAttributeString("Margin", XmlConvert.ToString(bMargin));
				
				writer.WriteEndElement();
			}
		}
	

		// Provides style definitions common to all links
		public static AlfaControlStyle CreateLinkMouseHoverStyle()
		{
			// Starts from the defaults and turns off only the Font and BorderRadius flags, so
			// WriteXml still emits BgColor for this style but omits BorderRadius.
			AlfaControlStyle style = new AlfaControlStyle();
			style.name = AlfaControlStyle.StyleNames.LinksMouseHover;
			style.propUsage.Font = false;
			style.propUsage.BorderRadius = false;

			return style;
		}


		/// <summary>
		/// Makes the same two flag changes as CreateLinkMouseHoverStyle to an existing style,
		/// without touching its name or any other value.
		/// </summary>
		public static void SetLinkMouseHoverStyle(AlfaControlStyle aStyle)
		{
			aStyle.propUsage.Font = false;
			aStyle.propUsage.BorderRadius = false;
		}


		public static AlfaControlStyle CreateCommonContainerSkinStyle()
		{
			// Builds a style with width 1 and one shared color on all four sides and no name, so
			// WriteXml writes no Name attribute for it.
			AlfaControlStyle style = new AlfaControlStyle();

			
			
			style.BorderLeft.Color = System.Drawing.ColorTranslator.FromHtml("#93A5A9");
			style.BorderRight.Color = System.Drawing.ColorTranslator.FromHtml("#93A5A9");
			style.BorderTop.Color = System.Drawing.ColorTranslator.FromHtml("#93A5A9");
			style.BorderBottom.Color = System.Drawing.ColorTranslator.FromHtml("#93A5A9");
			style.BorderLeft.Border = 1;
			style.BorderRight.Border = 1;
			style.BorderTop.Border = 1;
			style.BorderBottom.Border = 1;
			style.propUsage.Font = false;
			style.propUsage.LineHeight = false;

			return style;
		}

		/// <summary>
		/// The primary and secondary button styles share border width and color and swap the two
		/// colors between background and text; both leave BorderRadius enabled, so it is written,
		/// while the padding and margin flags are off.
		/// </summary>
		public static AlfaControlStyle CreatePrimaryButtonStyle()
		{
			var style = new AlfaControlStyle();
			style.name = AlfaControlStyle.StyleNames.PrimaryButton;
			style.propUsage.Font = false;
			style.propUsage.ForeColor = true;
			style.propUsage.BackColor = true;
			
			style.propUsage.Padding = false;
			style.propUsage.Margin = false;
			style.propUsage.LineHeight = false;
			
			style.BgColor = System.Drawing.ColorTranslator.FromHtml("#1776bf");
			style.ForeColor = Color.White;
			// SetAllBorders gives all four sides width 1 and the same color as the background.
			style.SetAllBorders(1,System.Drawing.ColorTranslator.FromHtml("#1776bf"));
			return style;
		}

		public static AlfaControlStyle CreateSecondaryButtonStyle()
		{
			var style = new AlfaControlStyle();
			style.name = AlfaControlStyle.StyleNames.SecondaryButton;
			style.propUsage.Font = false;
			style.propUsage.ForeColor = true;
			style.propUsage.BackColor = true;
			
			style.propUsage.Padding = false;
			style.propUsage.Margin = false;
			style.propUsage.LineHeight = false;

			style.BgColor = Color.White;
			style.ForeColor = System.Drawing.ColorTranslator.FromHtml("#1776bf");
			style.SetAllBorders(1,System.Drawing.ColorTranslator.FromHtml("#1776bf"));

			return style;
		}
		
		/// <summary>
		/// Among the flags WriteXml checks, only BorderRadius stays enabled, so a saved copy
		/// carries borders and radius but no colors, padding or margin.
		/// </summary>
		public static AlfaControlStyle CreateViewControlsStyle()
		{
			var style = new AlfaControlStyle();
			style.name = AlfaControlStyle.StyleNames.ViewControls;
			style.propUsage.Font = false;
			style.propUsage.ForeColor = false;
			style.propUsage.BackColor = false;
			style.propUsage.Padding = false;
			style.propUsage.Margin = false;
			style.propUsage.LineHeight = false;
			
			style.SetAllBorders(1,System.Drawing.ColorTranslator.FromHtml("#C8C8C8"));
			return style;
		}

		/// <summary>
		/// Short codes stored as the Name of the preset styles built above;
		/// CreateCommonContainerSkinStyle has no entry here and leaves its name empty.
		/// </summary>
		public static class StyleNames
		{
			public const string LinksMouseHover = "lmh";
			public const string PrimaryButton = "pbs";
			public const string SecondaryButton = "sbs";
			public const string ViewControls = "vcs";
		}

		/// <summary>
		/// Copy Constructor
		/// </summary>
		/// <param name="aStyle"></param>
		public AlfaControlStyle(AlfaControlStyle aStyle) : this()
		{
			// Set is called with bCopyPropUsage left false, so the copy takes aStyle's values but
			// keeps default usage flags, and its alt stays empty.
			Set(aStyle);
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public AlfaControlStyle()
		{
			// Only construction applies this size; Clear, and therefore ReadXml, replace the font
			// with a new TextAttributes without setting it again.
			font.Size = 12.0f;
		}

		/// <summary>
		/// Builds new font, border, padding and box-shadow objects from aStyle's instead of sharing
		/// its references; alt is never copied, and the usage flags are copied only when
		/// bCopyPropUsage is true.
		/// </summary>
		public void Set(AlfaControlStyle aStyle, bool bCopyPropUsage = false)
		{
			if(bCopyPropUsage)
			{
				propUsage.Set(aStyle.propUsage);
			}
			name = aStyle.name;
			bgColor = aStyle.bgColor;
			foreColor = aStyle.foreColor;
			font = new TextAttributes(aStyle.font);

			borderLeft = new AlfaBorderStyle(aStyle.borderLeft);
			borderRight = new AlfaBorderStyle(aStyle.borderRight);
			borderTop = new AlfaBorderStyle(aStyle.borderTop);
			borderBottom = new AlfaBorderStyle(aStyle.borderBottom);

			// Padding and margin are rebuilt from their four side values rather than assigned as
			// objects.
			padding = new AlfaPadding(aStyle.padding.Left, aStyle.padding.Top, aStyle.padding.Right, aStyle.padding.Bottom);
			margin = new AlfaPadding(aStyle.margin.Left, aStyle.margin.Top, aStyle.margin.Right, aStyle.margin.Bottom);
			borderRadius = aStyle.borderRadius;
			lineHeight = aStyle.lineHeight;
			boxShadow = new BoxShadow(aStyle.boxShadow);
		}

		/// <summary>
		/// Background color
		/// </summary>
		public Color BgColor
		{
			get{ return bgColor; }
			set{ bgColor = value; }
		}

		/// <summary>
		/// Text color
		/// </summary>
		public Color ForeColor
		{
			get{ return foreColor; }
			set{ foreColor = value; }
		}

		[JsonIgnore]
		public string Alt
		{
			get{ return alt; }
			set{ alt = value; }
		}

		/// <summary>
		/// Text attributes
		/// </summary>
		public TextAttributes Font
		{
			get{ return font; }
			set{ font = value; }
		}

		public AlfaBorderStyle BorderLeft
		{
			get{ return borderLeft; }
			set{ borderLeft = value; }
		}

		public AlfaBorderStyle BorderRight
		{
			get{ return borderRight; }
			set{ borderRight = value; }
		}

		public AlfaBorderStyle BorderTop
		{
			get{ return borderTop; }
			set{ borderTop = value; }
		}

		public AlfaBorderStyle BorderBottom
		{
			get{ return borderBottom; }
			set{ borderBottom = value; }
		}

		public AlfaPadding Padding
		{
			get{ return padding; }
			set{ padding = value; }
		}

		public AlfaPadding Margin
		{
			get{ return margin; }
			set{ margin = value; }
		}

		public string Name
		{
			get{ return name; }
			set{ name = value; }
		}

		public int BorderRadius
		{
			get{ return borderRadius; }
			set{ borderRadius = value; }
		}

		public int LineHeight
		{
			get{ return lineHeight; }
			set{ lineHeight = value; }
		}

		public BoxShadow BoxShadow
		{
			get{ return boxShadow; }
			set{ boxShadow = value; }
		}

		/// <summary>
		/// Resets the style values before ReadXml fills them; alt and propUsage are left alone, so
		/// flags from an earlier read survive unless the new element has a PropUsage child.
		/// </summary>
		public void Clear()
		{
			name = "";
			bgColor = Color.Empty;
			foreColor = Color.Black;
			font = new TextAttributes();
			borderLeft = new AlfaBorderStyle();
			borderRight = new AlfaBorderStyle();
			borderTop = new AlfaBorderStyle();
			borderBottom = new AlfaBorderStyle();
			padding = new AlfaPadding(0);
			margin = new AlfaPadding(0);
			borderRadius = 0;
			borderRadius = -1;
			lineHeight = -1;
			boxShadow = new BoxShadow();

		}

		[JsonIgnore]
		public bool HasEmptyBorders
		{
			// True only when all four border widths are 0; border colors play no part.
			get { return (borderLeft.Border == 0 && borderTop.Border == 0 && borderRight.Border == 0 && borderBottom.Border == 0) ; }
		}

		public PropertiesUsage PropUsage
		{
			// Read-only property: callers change flags through the returned object, and Set with
			// bCopyPropUsage is the shown way to take another style's flags.
			get { return propUsage; }
		}

		// returns unique name of style
		public static string GetInitialSkinName()
		{
			// Builds the name by putting Skin_ in front of the value from AlfaGuid.New.
			return "Skin_" + AlfaGuid.New();
		}

		/// <summary>
		/// Read attribute from given XmlReader
		/// Own end element is read from reader
		/// </summary>
		/// <param name="reader">XmlReader</param>
		public void ReadXml(XmlReader reader)
		{
			// Clears first so that attributes missing from the element fall back to defaults
			// instead of keeping this object's earlier values.
			Clear();

			// Attributes are visited by index and matched by exact name, and unknown ones are
			// ignored; any parse failure is logged at debug level and reading goes on with the
			// next attribute.
			for(int i=0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);

				switch(reader.Name)
				{
					case "Name":
						// The name is taken as it stands, so an empty Name attribute gives the
						// same result as a missing one.
						name = reader.Value;
						break;

					case "BorderLeft":
					{
						string value = reader.Value;
						if(value.HasContent())
						{
							try{
								borderLeft.Parse(value);
							}catch(Exception e){
								LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
							}
						}
					}
						break;

					case "BorderRight":
					{
						string value = reader.Value;
						if(value.HasContent())
						{
							try{
								borderRight.Parse(value);
							}catch(Exception e){
								LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
							}
						}
					}
						break;

					case "BorderTop":
					{
						string value = reader.Value;
						if(value.HasContent())
						{
							try{
								borderTop.Parse(value);
							}catch(Exception e){
								LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
							}
						}
					}
						break;

					case "BorderBottom":
					{
						string value = reader.Value;
						if(value.HasContent())
						{
							try{
								borderBottom.Parse(value);
							}catch(Exception e){
								LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
							}
						}
					}
						break;

					case "Padding":
					{
						string value = reader.Value;
						if(value.HasContent())
						{
							try{
								padding.Parse(value);
							}catch(Exception e){
								LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
							}
						}
					}
						break;

					case "Margin":
					{
						string value = reader.Value;
						if(value.HasContent())
						{
							try{
								margin.Parse(value);
							}catch(Exception e){
								LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
							}
						}
					}
						break;

					case "BgColor":
					{
						string value = reader.Value;
						if(value.HasContent())
						{
							try{
								// ColorTranslator.FromHtml accepts forms such as #RRGGBB and known
								// color names; any other text throws and is logged.
								bgColor = ColorTranslator.FromHtml(value);
							}catch(Exception e){
								LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
							}
						}
					}
						break;

					case "ForeColor":
					{
						string value = reader.Value;
						if(value.HasContent())
						{
							try{
								foreColor = ColorTranslator.FromHtml(value);
							}catch(Exception e){
								LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
							}
						}
					}
						break;

					case "BorderRadius":
					{
						string value = reader.Value;
						if(value.HasContent())
						{
							try{
								// XmlConvert.ToInt32 rejects text that is not an integer, such as
								// 2.5, which leaves the value set by Clear.
								borderRadius = XmlConvert.ToInt32(value);
							}catch(Exception e){
								LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
							}
						}
					}
						break;

					case "LineHeight":
					{
						string value = reader.Value;
						if(value.HasContent())
						{
							try{
								lineHeight = XmlConvert.ToInt32(value);
							}catch(Exception e){
								LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
							}
						}
					}
						break;



					default: // ignore unknown attributes
						break;
				}
			}

			// MoveToAttribute left the reader on an attribute, so it has to return to the element
			// node before IsEmptyElement is checked and before the children are read.
			reader.MoveToElement();

			// A self-closing ControlStyle has no end tag, so returning here keeps the loop below
			// from reading on into the content that follows.
			if (reader.IsEmptyElement)
				return;

			// <ControlStyle> tag(s)
			while (reader.Read())
			{
				switch(reader.NodeType)
				{
					case XmlNodeType.Element:
						switch(reader.Name)
						{
							case "Font":
								// The loop stops at the first end element, so each child reader
								// must move past its own end tag for later children to be read.
								font.ReadXml(reader);
								break;

							case "BoxShadow":
								boxShadow.ReadXml(reader);
								break;

							case "PropUsage":
								propUsage.ReadXml(reader);
								break;

							default:
								break;
						}
						break;

					// Once the child readers have handled their own end tags, the first end
					// element reached here is this ControlStyle's end tag, and the reader is left
					// on it.
					case XmlNodeType.EndElement: // stop at any end element
							return;
				}
			} // while
		}

		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			// Attributes are written before any child element, as XML writers require.
			xmlWriter.WriteStartElement(XMLTAG);


			// An empty name is left out; on reading, Clear supplies the empty name again.
			if(name != "")
				xmlWriter.WriteAttributeString("Name",name);

			// Each optional attribute depends on its usage flag, and ReadXml leaves an omitted
			// field at its Clear value; for example, a style with BackColor false reads back with
			// Color.Empty as its background.
			if(PropUsage.BackColor)
				xmlWriter.WriteAttributeString("BgColor", ColorTranslator.ToHtml(bgColor));

			if(PropUsage.ForeColor)
				xmlWriter.WriteAttributeString("ForeColor", ColorTranslator.ToHtml(foreColor));

			// Padding and margin are also left out when their All value is 0.
			if(PropUsage.Padding && padding.All != 0)
				xmlWriter.WriteAttributeString("Padding", padding.ToString());

			if(PropUsage.Margin && margin.All != 0)
				xmlWriter.WriteAttributeString("Margin", margin.ToString());

			// Borders are written on every call, whatever the flags say.
			xmlWriter.WriteAttributeString("BorderLeft", borderLeft.ToString());
			xmlWriter.WriteAttributeString("BorderRight", borderRight.ToString());
			xmlWriter.WriteAttributeString("BorderTop", borderTop.ToString());
			xmlWriter.WriteAttributeString("BorderBottom", borderBottom.ToString());

			if(PropUsage.BorderRadius)
				xmlWriter.WriteAttributeString("BorderRadius", XmlConvert.ToString(borderRadius));

			// allways write this attribute, will not be written for old skin files
			xmlWriter.WriteAttributeString("LineHeight", XmlConvert.ToString(lineHeight));

			// The font is written whenever it is set, regardless of the Font usage flag.
			if(font != null)
				font.WriteXml(xmlWriter, "Font");

			// The box shadow is left out when IsEmpty reports true, so a reader keeps the
			// BoxShadow created by Clear.
			if(boxShadow != null && !boxShadow.IsEmpty)
				boxShadow.WriteXml(xmlWriter);

			// PropUsage is always written, as the last child, so ReadXml restores the flags that
			// decided which attributes appear.
			propUsage.WriteXml(xmlWriter);

			xmlWriter.WriteEndElement();


		}

		/// <summary>
		/// Gives all four borders the same width and color in one call; only Border and Color are
		/// assigned on each side.
		/// </summary>
		public void SetAllBorders(int aBorderPen, Color aColor)
		{
			borderLeft.Border = aBorderPen;
			borderLeft.Color = aColor;
			borderTop.Border = aBorderPen;
			borderTop.Color = aColor;
			borderRight.Border = aBorderPen;
			borderRight.Color = aColor;
			borderBottom.Border = aBorderPen;
			borderBottom.Color = aColor;
		}


	} // TorlafenControlStyle
} // QuanoLix
