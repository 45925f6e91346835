/*
 * A node shape drawn as a box with a header band across table columns, per-column background
 * fills, header texts and grid lines. Header color, text attributes, header height, grid pen
 * settings and the column list are its state, and they are kept three ways: XML attributes and
 * elements, a binary buffer, and the copy constructor with Clone. Draw and RenderHtml5Svg both
 * shrink the box for a shadow and an optional double-border inner rectangle, pass both rectangles
 * to DrawColumns, then stroke the frame; DrawFrame only outlines. Read and write methods must
 * handle fields in matching order.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Xml;

namespace QuanoLix
{
	public class AlfaDiagramTableAggregateShape : AlfaDiagramNodeShape
	{
		// <summary>Table header color</summary>
		protected Color   headerColor = Color.White;
		// <summary>Table header attributes</summary>
		protected TextAttributes   headerAttr = new TextAttributes();
		// <summary>Table header height</summary>
		protected int     headerHeight = 10;
		// <summary>Table grid line width</summary>
		protected int	  gridPenWidth = 1;
		// <summary>Table grid line style</summary>
		protected DashStyle gridPenStyle = DashStyle.Dot;
		// <summary>Table columns</summary>
		protected ArrayList	columns = new ArrayList();
		
		
		#region Constructors
		public AlfaDiagramTableAggregateShape() : base()
		{
		}
		
		public AlfaDiagramTableAggregateShape(AlfaDiagramDrawState aState) : base(aState)
		{
		}

		/// <summary>
		/// Columns are copied one by one, but headerAttr is still the source's object until
		/// CloneObjects replaces it.
		/// </summary>
		public AlfaDiagramTableAggregateShape(AlfaDiagramTableAggregateShape aShape) : base((AlfaDiagramNodeShape)aShape)
		{
			headerColor = aShape.headerColor;
			headerAttr  = aShape.headerAttr;
			headerHeight = aShape.headerHeight;
			gridPenWidth = aShape.gridPenWidth;
			gridPenStyle = aShape.gridPenStyle;
			for(int i = 0;i < aShape.columns.Count;i++) 
			{
				AlfaDiagramTableColumn column = 
					new AlfaDiagramTableColumn((AlfaDiagramTableColumn)aShape.columns[i]);
				columns.Add(column);
			}
		}
		
		#endregion
		
		#region Properties
		
		public Color HeaderColor
		{
			get 
			{
				return headerColor;
			}
			set 
			{
				headerColor = value;
			}
		}

		public TextAttributes HeaderAttr
		{
			get
			{
				return headerAttr;
			}
		}
		
		public int HeaderHeight
		{
			get
			{
				return headerHeight;
			}
			set
			{
				headerHeight = value;
			}
		}
		
		public int GridPenWidth
		{
			get
			{
				return gridPenWidth;
			}
			set 
			{
				gridPenWidth = value;
			}
		}
		
		
		public DashStyle GridPenStyle
		{
			get
			{
				return gridPenStyle;
			}
			set 
			{
				gridPenStyle = value;
			}
		}
		
		public ArrayList Columns
		{
			get
			{
				return columns;
			}
		}
		
		#endregion
		
		#region Overrided ITorlafenDiagramObjectShape methods
		
		/// <summary>
		/// Copy constructor first, then CloneObjects, so the clone gets its own header text
		/// attributes.
		/// </summary>
		public override object Clone()
		{
			AlfaDiagramTableAggregateShape shape = new AlfaDiagramTableAggregateShape(this);
			shape.CloneObjects();
			return shape;
		}
		
		/// <summary>
		/// Restores the same defaults as the field initializers and empties the column list.
		/// </summary>
		protected override void Reset()
		{
			base.Reset();
			headerColor  = Color.White;
			headerAttr   = new TextAttributes();
			headerHeight = 10;
			gridPenWidth = 1;
			gridPenStyle = DashStyle.Dot;
			columns.Clear();
		}
		
		/// <summary>
		/// Missing attributes keep their current values. An unparsable color is logged and ignored,
		/// while a bad integer makes XmlConvert throw FormatException.
		/// </summary>
		protected override  void ReadXmlAttributes(XmlReader reader)
		{
			base.ReadXmlAttributes(reader);

			string val = reader.GetAttribute("HeaderHeight");
			if(val != null)
			{
				headerHeight = XmlConvert.ToInt32(val);
			}
			val = reader.GetAttribute("HeaderColor");
			if(val != null)
			{
				try 
				{
					headerColor = ColorTranslator.FromHtml(val);
				}
				catch(Exception ex)
				{
					LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
				}
			}
			val = reader.GetAttribute("GridPenWidth");
			if(val != null)
			{
				gridPenWidth = XmlConvert.ToInt32(val);
			}
			val = reader.GetAttribute("GridPenStyle");
			if(val != null)
			{
				// The enum converter parses style names such as "Dot", the same form
				// WriteXmlAttributes writes.
				TypeConverter converter = TypeDescriptor.GetConverter(gridPenStyle);
				gridPenStyle = (DashStyle)converter.ConvertFrom(val);
			}
		}
		
		protected override  void WriteXmlAttributes(AlfaXmlWriter writer)
		{
			base.WriteXmlAttributes(writer);
			writer.WriteAttributeString("HeaderHeight", XmlConvert.ToString(headerHeight));
			// ColorTranslator.ToHtml writes a name for named colors and #RRGGBB otherwise, so
			// alpha is not kept for unnamed colors.
			writer.WriteAttributeString("HeaderColor", ColorTranslator.ToHtml(headerColor));

			writer.WriteAttributeString("GridPenWidth", XmlConvert.ToString(gridPenWidth));
			TypeConverter converter = TypeDescriptor.GetConverter(gridPenStyle);
			string styleName = (string)converter.ConvertTo(gridPenStyle, typeof(string));
			writer.WriteAttributeString("GridPenStyle", styleName);
		}

		/// <summary>
		/// The base class reads its own elements first; each TableColumn element is appended, so
		/// columns accumulate in document order.
		/// </summary>
		protected override  void ReadXmlElement(XmlReader reader)
		{
			base.ReadXmlElement(reader);
			
			if(reader.Name == "HeaderAttr")
			{
				ReadHeaderAttr(reader);
				return;
			}
			if(reader.Name == "TableColumn")
			{
				AlfaDiagramTableColumn column = new AlfaDiagramTableColumn();
				column.ReadXml(reader);
				columns.Add(column);
				return;
			}
		}

		/// <summary>
		/// Reads until the closing HeaderAttr tag and uses only a TextAttributes child; other
		/// elements are passed over.
		/// </summary>
		protected void ReadHeaderAttr(XmlReader reader)
		{
			// Если тэг имеет завершение />, то читать контент не надо
			if(reader.IsEmptyElement)
				return;

			while(reader.Read())
			{
				switch(reader.NodeType)
				{
					case XmlNodeType.Element:
					{
						if(reader.Name == "TextAttributes")
						{
							headerAttr.ReadXml(reader);
							continue;
						}
						continue;
					}

					case XmlNodeType.EndElement:
					{
						if(reader.Name == "HeaderAttr")
							return;
						continue;
					}
				}
			}
		}

		protected override  void WriteXmlElements(AlfaXmlWriter writer)
		{
			base.WriteXmlElements(writer);

			// Written as a wrapper element with the attributes inside, the layout ReadHeaderAttr
			// expects; columns follow in list order.
			writer.WriteStartElement("HeaderAttr");
			headerAttr.WriteXml(writer);
			writer.WriteEndElement();

			// Столбцы таблицы
			for(int i = 0;i < columns.Count;i++) 
			{
				AlfaDiagramTableColumn col = (AlfaDiagramTableColumn)columns[i];
				col.WriteXml(writer);
			}
		}

		protected override  void CloneObjects()
		{
			base.CloneObjects();
			headerAttr = (TextAttributes)headerAttr.Clone();
		}

		/// <summary>
		/// Layout after the base data: marker 500, header height, HTML color string, grid width,
		/// style as int, column count, then each column. GetFromBuffer reads in exactly this order.
		/// </summary>
		public override void PutIntoBuffer(AlfaBuffer buffer)
		{
			base.PutIntoBuffer(buffer);
			
			int infoVersion = 500;
			buffer.Put(infoVersion);

			// Table header attributes
			
			buffer.Put(headerHeight);

			string htmlColor = ColorTranslator.ToHtml(headerColor);
			buffer.Put(htmlColor);
			
			buffer.Put(gridPenWidth);
			
			int style = (int)gridPenStyle;
			buffer.Put(style);
			
			int numCols = columns.Count;
			buffer.Put(numCols);
			for(int i = 0;i < columns.Count; i++)
			{
				AlfaDiagramTableColumn column = (AlfaDiagramTableColumn)columns[i];
				column.PutIntoBuffer(buffer);
			}
		}

		public override void GetFromBuffer(AlfaBuffer buffer)
		{
			// Cleared first so the columns read below replace the old ones instead of being added
			// to them.
			columns.Clear();
			
			base.GetFromBuffer(buffer);
			
			int infoVersion = buffer.GetInt();

			// Table header attributes
			
			headerHeight = buffer.GetInt();
			
			string htmlColor = buffer.GetString();
			try
			{
				// An unparsable color is logged and the previous header color is kept.
				headerColor = ColorTranslator.FromHtml(htmlColor);
			}
			catch(Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
			}
			
			gridPenWidth = buffer.GetInt();
			
			gridPenStyle = (DashStyle)buffer.GetInt();
			
			int numCols = buffer.GetInt();
			for(int i = 0;i < numCols; i++)
			{
				AlfaDiagramTableColumn column = new AlfaDiagramTableColumn();
				column.GetFromBuffer(buffer);
				columns.Add(column);
			}
		}
		
		#endregion
		
		#region Virtual methods
		
		/// <summary>
		/// Column widths are relative: each is scaled by kx so the columns together span the
		/// drawing rectangle. Example: widths 20, 30, 50 in a 200-wide rectangle give kx 2 and
		/// drawn widths 40, 60, 100.
		/// </summary>
		private	void DrawColumns(AlfaDRect currDrawRect, 
			AlfaDRect boundRect)
		{
			if(columns.Count <= 0)
				return;
			
			// Суммарная длина колонок
			int totalWidth = 0;
			for(int i = 0;i < columns.Count;i++)
			{
				AlfaDiagramTableColumn column = (AlfaDiagramTableColumn)columns[i];
				totalWidth += column.Width;
			}
			// A zero total is replaced by 1 to avoid dividing by zero.
			if(totalWidth == 0)
				totalWidth = 1;
			
			// Сжатия колонок
			double kx = (double)currDrawRect.Width / totalWidth;
			
			// Рисуем заголовки
			AlfaDRect r = currDrawRect;
			// The header is clipped to the rectangle; with height 6 and headerHeight 10 it fills
			// the whole rectangle and the column backgrounds are skipped.
			double headerBottom = Math.Min(currDrawRect.Bottom, 
				currDrawRect.Top + headerHeight);
			r.Bottom = headerBottom;
			
			SolidBrush brush = new SolidBrush(headerColor);
			Rectangle devR = state.ToDevRect(r);
			// Разность При округлении
			devR.Width++;
			devR.Height++;
			state.Graphics.FillRectangle(brush, devR.X, devR.Y, devR.Width, devR.Height);
			brush.Dispose();

			// Рисуем фон колонок
			if(headerBottom != currDrawRect.Bottom)
			{
				r.Top    = headerBottom;
				r.Bottom = currDrawRect.Bottom;
				for(int i = 0;i < columns.Count;i++)
				{
					AlfaDiagramTableColumn column = (AlfaDiagramTableColumn)columns[i];
					
					brush = new SolidBrush(column.Color);
					// Clamped so rounding cannot push the last column past the right edge.
					r.Right = Math.Min(currDrawRect.Right, r.Left + kx * column.Width);
					
					devR = state.ToDevRect(r);
					// Разность при округлении
					devR.Width++;
					devR.Height++;

					state.Graphics.FillRectangle(brush, devR.X, devR.Y, devR.Width, devR.Height);
					brush.Dispose();
					
					r.Left = r.Right;
				}
			}

			// Рисуем текст
			r  = currDrawRect;
			r.Bottom = headerBottom;
			r.Right  = r.Left;
			for(int i = 0;i < columns.Count;i++)
			{	
				AlfaDiagramTableColumn column = (AlfaDiagramTableColumn)columns[i];
				
				r.Right  = Math.Min(currDrawRect.Right, r.Left + kx*column.Width);
				// Text is skipped in columns less than 2 units wide.
				if(r.Width >= 2)
				{
					DrawText(headerAttr, r, column.Text);
				}
				r.Left   = r.Right;
			}
			
			// Рисуем сетки		
			Pen pen = CreatePen();
			pen.Width = gridPenWidth;
			pen.DashStyle = gridPenStyle;
			
			r.Left = currDrawRect.Left;
			r.Right = currDrawRect.Right;
			// r now spans the full width with its bottom at the header line, which is drawn unless
			// the header reaches the bottom of boundRect.
			AlfaDPoint cell_start = r.BottomLeft;
			AlfaDPoint cell_end   = r.BottomRight;

			if(headerBottom != boundRect.Bottom)
				DrawLine(pen, cell_start, cell_end);

			cell_start = currDrawRect.TopLeft;
			cell_end.Y = currDrawRect.Bottom;
			// Draws Count-1 separators at the cumulative scaled widths; none is drawn after the
			// last column, whose right side is the frame.
			for(int i = 0;i < columns.Count-1;i++)
			{
				AlfaDiagramTableColumn column = (AlfaDiagramTableColumn)columns[i];
				
				cell_start.X = Math.Min(currDrawRect.Right, cell_start.X + kx*column.Width);
				cell_end.X = cell_start.X;
				DrawLine(pen, cell_start, cell_end);
			}
			
			pen.Dispose();
		}
		
		public override void RenderHtml5Svg()
		{
			// Returns early without a state, without SVG graphics, or when the box maps to a
			// zero-size device rectangle.
			if(state ==null)
				return;
			
			Html5SvgGraphics graphics = state.GetHtml5SvgGraphics();
			if(graphics == null)
				return;
			
			AlfaDRect devRect = state.ToDevDoubleRect(box);
			if(devRect.Width <= 0 || devRect.Height <= 0)
				return;
			
			AlfaDRect r = new AlfaDRect(box);

			Rectangle devR = Rectangle.Empty;
			Size s = Size.Empty;
			int roundSize = (BoxRounded ? (int)Math.Round(this.roundSize, MidpointRounding.AwayFromZero) : 0);
			
			System.Drawing.Brush brush = null;
			Pen pen = null;
			
			// Тень
			if(shadow)
			{
				AlfaDRect shadowRect = graphics.GetShadowRectangle(r);
				GetDevRectangleInfo(shadowRect, roundSize, ref devR, ref s);
				graphics.DrawShadowRectangle(devR, s);
				
				// The body shrinks by the shadow size so the shadow drawn above stays inside the
				// box.
				r.Width -= state.ShadowSize;
				r.Height -= state.ShadowSize;
			}
						
			// Фон
			pen = CreatePen();
			brush = CreateBrush(r);
			GetDevRectangleInfo(r, roundSize, ref devR, ref s);
			graphics.FillRectangle(brush, devR, s);

			
			AlfaDRect innerRect = AlfaDRect.Empty;
			double innerRoundSize = 0;
			if(BoxDoubleBorder && doubleBorderSize > 0)  
			{
				GetDoubleBorderRectangleAndRoundSize(ref r, ref innerRect, ref innerRoundSize);
			}
			else
			{
				innerRect = r;
			}
			DrawColumns(innerRect, r);

			// Фрейм
			graphics.DrawRectangle(pen, devR, s);
			if(BoxDoubleBorder && doubleBorderSize > 0)
			{
				GetDevRectangleInfo(innerRect, innerRoundSize, ref devR, ref s);
				graphics.DrawRectangle(pen, devR, s);
			}

			pen.Dispose();
			brush.Dispose();
		}
		
		public override void Draw()
		{
			if(state == null)
				return;
			
			AlfaDRect r = new AlfaDRect(box);

			int ss = state.ShadowSize;

			GraphicsPath path = new GraphicsPath();
			Brush brush = null;
			Pen pen = null;

			// Тень
			if(shadow)
			{
				// The shadow is the body rectangle offset by the shadow size; Left and Top are
				// then restored and Width and Height reduced, leaving that strip for the shadow.
				r.Left   += ss;
				r.Top    += ss;
				
				AddPathRectangle(path, r);
				brush = CreateShadowBrush(path);
				pen = CreateShadowPen();
				state.Graphics.DrawPath(pen, brush, path);
				// The path is emptied so it can be reused for the body outline.
				path.Reset();

				pen.Dispose();
				brush.Dispose();
				
				r.Left   -= ss;
				r.Top    -= ss;
				r.Width  -= ss;
				r.Height -= ss;
			}
			
			// Фон
			pen   = CreatePen();
			brush = CreateBrush();
			AddPathRectangle(path, r);
			state.Graphics.FillPath(brush, path);

			AlfaDRect innerRect = AlfaDRect.Empty;
			double innerRoundSize = 0;
			if(BoxDoubleBorder && doubleBorderSize > 0)  
			{
				GetDoubleBorderRectangleAndRoundSize(ref r, ref innerRect, ref innerRoundSize);
			}
			else
			{
				innerRect = r;
			}
			DrawColumns(innerRect, r);

			// The path now holds both outer and inner rectangles, so one DrawPath strokes both
			// borders over the columns.
			if(BoxDoubleBorder && doubleBorderSize > 0)
				AddPathRectangle(path, innerRect);

			// Фрейм
			state.Graphics.DrawPath(pen, path);
			
			pen.Dispose();
			brush.Dispose();
			path.Dispose();
		}
		
		public override void DrawFrame()
		{
			GraphicsPath path = new GraphicsPath();
			Pen pen = null;
			int ss = state.ShadowSize;

			AlfaDRect r = new AlfaDRect(box);
			// Shrinks the same way as Draw so the outline matches the drawn body.
			if(shadow)
			{
				r.Width  -= ss;
				r.Height -= ss;
			}
			
			pen = CreatePen();
			Brush brush   = CreateBrush();
			
			AddPathRectangle(path, r);
			path.CloseFigure();

			if(BoxDoubleBorder && doubleBorderSize > 0)
			{
				AlfaDRect innerRect = AlfaDRect.Empty;
				double innerRoundSize = 0;
				GetDoubleBorderRectangleAndRoundSize(ref r, ref innerRect, ref innerRoundSize);
                AddPathRectangle(path, innerRect);
			}

			state.Graphics.DrawPath(pen, path);

			pen.Dispose();
			brush.Dispose();
			path.Dispose();
		}
		
		#endregion		
	}
}
