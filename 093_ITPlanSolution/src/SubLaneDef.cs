/*
 * Holds the settings of one lane part: caption, width, colours, item picture and text style,
 * format, shape template and queries. Set makes a deep copy of another definition. ReadAttribute
 * and WriteAttributes map the fields to XML attributes and are virtual so subclasses can add their
 * own. When no item text style is set, a shared default style is used.
 */
using System.Drawing;
using System.Xml;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	public class SubLaneDef
	{
		/// <summary>
		/// Created on the first DefTextAttr access and shared by every instance.
		/// </summary>
		static private TextAttributes defTextAttr;

		protected string name = "";
		protected string caption = "";
		protected int width = 50;
		/// <summary>
		/// The background defaults to white, so it is written to XML unless set to Color.Empty.
		/// </summary>
		protected Color backColor = Color.White;

		/// <summary>
		/// Color.Empty means the colour is not set, and such colours are left out of the XML.
		/// </summary>
		protected Color itemBackColor = Color.Empty;
		protected Color itemForeColor = Color.Empty;
		protected Color itemBorderColor = Color.Empty;
		protected string itemPicture = "";
		protected TextAttributes itemTextAttr;

		protected string format = "";
		protected string shapeTemplate = "";

		protected ReportQueryDefArray queries = new ReportQueryDefArray();

		public string ShapeTemplate {
			get { return shapeTemplate; }
			set { shapeTemplate = value; }
		}

		public ReportQueryDefArray Queries 
		{ 
			get { return queries; } 
		}

		public TextAttributes ItemTextAttr
		{
			get { return itemTextAttr; }
			set { itemTextAttr = value; }
		}

		public Color ItemBackColor
		{
			get { return itemBackColor; }
			set { itemBackColor = value; }
		}

		public Color ItemForeColor
		{
			get { return itemForeColor; }
			set { itemForeColor = value; }
		}

		public Color ItemBorderColor
		{
			get { return itemBorderColor; }
			set { itemBorderColor = value; }
		}

		public string ItemPicture
		{
			get { return itemPicture; }
			set { itemPicture = value; }
		}

		public string Format
		{
			get { return format; }
			set { format = value; }
		}

		public string Caption
		{
			get { return caption; }
			set { caption = value; }
		}

		public int Width
		{
			get { return width; }
			set { width = value; }
		}

		public Color BackColor
		{
			get { return backColor; }
			set { backColor = value; }
		}

		/// <summary>
		/// Copies every field. The text attributes and each query are copied into new objects, so
		/// the two definitions share neither; existing queries are cleared before copying.
		/// </summary>
		public virtual void Set( SubLaneDef aDef ) {
	
			name = aDef.name; caption = aDef.caption;  width = aDef.width; backColor = aDef.backColor;
			itemBackColor = aDef.itemBackColor; itemForeColor = aDef.itemForeColor; itemBorderColor = aDef.itemBorderColor; 
			itemPicture = aDef.itemPicture; 
			format = aDef.format;

			itemTextAttr = null;
			if ( aDef.itemTextAttr != null )
				itemTextAttr = new TextAttributes( aDef.itemTextAttr );

			shapeTemplate = aDef.ShapeTemplate;

			this.queries.Clear();
			for ( int i=0; i<aDef.queries.Count; i++ ) {
				ReportQueryDef qdIn = aDef.queries[i];
				this.queries.Add(new ReportQueryDef(qdIn));
			}
		}

		/// <summary>
		/// Called once for each attribute, and unknown names are ignored. A value that fails to
		/// parse keeps the previous value; for example, Width="abc" leaves the width at 50. Text
		/// attributes and queries are not read here.
		/// </summary>
		protected virtual void ReadAttribute(XmlReader reader)
		{
			switch(reader.Name)
			{
				case "Name":		name = reader.Value; break;
				case "Caption":		caption = reader.Value; break;
				case "Width":		try{ width = XmlConvert.ToInt32( reader.Value ); } catch {} break;
				case "BackColor":		try{ backColor = AlfaColorTranslator.FromHtml( reader.Value ); } catch {} break;
				case "ItemBackColor":		try{ itemBackColor = AlfaColorTranslator.FromHtml( reader.Value ); } catch {} break;
				case "ItemForeColor":		try{ itemForeColor = AlfaColorTranslator.FromHtml( reader.Value ); } catch {} break;
				case "ItemBorderColor":		try{ itemBorderColor = AlfaColorTranslator.FromHtml( reader.Value ); } catch {} break;
				case "ItemPicture":		itemPicture = reader.Value; break;
				case "Format":		format = reader.Value; break;
				case "ShapeTemplate": {
					shapeTemplate = reader.Value;
				} break;
			}
		}

		/// <summary>
		/// Width is always written; the other values only when non-empty.
		/// </summary>
		protected virtual void WriteAttributes(AlfaXmlWriter writer)
		{
			if ( !string.IsNullOrEmpty(name) )
				writer.WriteAttributeString("Name", name);
			if ( !string.IsNullOrEmpty(caption) )
				writer.WriteAttributeString("Caption", caption);
			writer.WriteAttributeString("Width", XmlConvert.ToString(width));
			if ( backColor != Color.Empty )
				writer.WriteAttributeString("BackColor", AlfaColorTranslator.ToHtml(backColor));
			if ( itemBackColor != Color.Empty )
				writer.WriteAttributeString("ItemBackColor", AlfaColorTranslator.ToHtml(itemBackColor));
			if ( itemForeColor != Color.Empty )
				writer.WriteAttributeString("ItemForeColor", AlfaColorTranslator.ToHtml(itemForeColor));
			if ( itemBorderColor != Color.Empty )
				writer.WriteAttributeString("ItemBorderColor", AlfaColorTranslator.ToHtml(itemBorderColor));
			if ( !string.IsNullOrEmpty(itemPicture) )
				writer.WriteAttributeString("ItemPicture", itemPicture );
			if ( !string.IsNullOrEmpty(format) )
				writer.WriteAttributeString("Format", format );
			if ( !string.IsNullOrEmpty(shapeTemplate) )
				writer.WriteAttributeString("ShapeTemplate", shapeTemplate );
		}

		/// <summary>
		/// This is one object shared by every definition, so changing it changes the fallback style
		/// for all of them.
		/// </summary>
		public static TextAttributes DefTextAttr {
			get {
				if ( defTextAttr == null ) {
					defTextAttr = new TextAttributes();

					defTextAttr.Name = "Arial";
					defTextAttr.Size = 8;
					defTextAttr.Style = System.Drawing.FontStyle.Regular;
					defTextAttr.Color = Color.Empty;
					defTextAttr.HorAlign = QuanoLix.HorAlignment.Left;
					defTextAttr.VerAlign = QuanoLix.VerAlignment.Center;
					defTextAttr.Orientation = QuanoLix.TextOrientation.LeftToRight;
					defTextAttr.WordWrap = true;
				}
				return defTextAttr;
			}
		}

		/// <summary>
		/// With no own style set, this returns the shared default instance itself.
		/// </summary>
		public TextAttributes GetItemTextAttr() {
			if ( itemTextAttr != null )
				return itemTextAttr;
			return DefTextAttr;
		}

		/// <summary>
		/// On first access this gives the definition its own copy of the default style, so later
		/// edits change only this definition. After that, GetItemTextAttr returns the same copy.
		/// </summary>
		public TextAttributes ItemTextAttrDesign {
			get {
				if ( itemTextAttr == null ) {
					itemTextAttr = new TextAttributes();
					itemTextAttr.Set( DefTextAttr );
				}
				return itemTextAttr;
			}
		}
	}
}
