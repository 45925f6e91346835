/*
 * Models a pool shape on a diagram: a rectangle with a title band along one chosen side, an
 * optional lane header band next to it, and a run of lanes from the columns list, each with its
 * own background colour. Draw fills the body and picks one of four layout methods by
 * titlePosition. Each layout method paints the bands and lanes, then rebuilds infoArray with the
 * draggable divider lines, and finally calls DrawGridLines to stroke those lines. All settings and
 * columns round-trip through XML attributes and elements, and through an AlfaBuffer in a fixed
 * field order. infoArray is never saved and only exists after a draw.
 */
using System;
using System.Text;
using System.Collections;
using System.Xml;
using QuanoLix;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
namespace QuanoLix
{
    /// <summary>
    /// Класс для графического представления бассейна (стандартный объект).
    /// </summary>
    public class AlfaDiagramPoolShape: AlfaDiagramNodeShape
    {
        //--------------------------------------
        // Константы
        //--------------------------------------
        public const string Positions = "Left,Top,Right,Bottom";

        /// <summary>
        /// String constants that titlePosition is compared against in the switch in Draw; the
        /// Positions constant above lists the same four values, comma-separated, in the order Left,
        /// Top, Right, Bottom.
        /// </summary>
        public class Position
        {
            // Позиция надписи на бассейне
            public const string Left = "Left";
            public const string Top = "Top";
            public const string Right = "Right";
            public const string Bottom = "Bottom";
        }

        //-------------------------------------
        // Переменные
        //-------------------------------------
        // Стиль линии отметки границ дорожек
        protected DashStyle gridPenStyle;        

        // Позиция надписи на бассейне.
        protected string titlePosition = Position.Left;

        // Цвет фона надписей
        protected Color titleColor = Color.Transparent;

        // Высота для надписи на бассейне
        protected int poolTextHeight = 10;

        // Атрибуты текста преоборазований на дорожках
        protected TextAttributes laneTextAttr = new TextAttributes();

        // Высота для надписи на дорожках
        protected int laneTextHeight = 10;

        // Толщина линии разделения дорожек
        protected int gridPenWidth = 1;

        // Вертикальные дорожки
        protected ArrayList columns = new ArrayList();

        // Данные для изменения положения дорожек
        protected ArrayList infoArray = new ArrayList();

        //-------------------------------------
        // Конструкторы
        //-------------------------------------
        public AlfaDiagramPoolShape()
        {
            // The base constructor runs first, then the defaults are applied; gridPenStyle has no
            // field initializer, so it only gets DashStyle.Solid from this call.
            SetDefaultAttributes();
        }

        /// <summary>
        /// Same as the default constructor, but the drawing state is handed to the base class,
        /// which Draw later needs for graphics, shadow size and device coordinates.
        /// </summary>
        public AlfaDiagramPoolShape(AlfaDiagramDrawState aState): base(aState)
        {
            SetDefaultAttributes();
        }

        public AlfaDiagramPoolShape(AlfaDiagramPoolShape aShape):
                       base(aShape)
        {
            // Scalar settings are copied directly; laneTextAttr is assigned as the same object
            // reference, so the two shapes share it until CloneObjects replaces it, which Clone
            // does right after this constructor.
            this.titleColor = aShape.titleColor;
            this.laneTextAttr = aShape.laneTextAttr;
            this.poolTextHeight = aShape.poolTextHeight;
            this.laneTextHeight = aShape.laneTextHeight;
            this.gridPenWidth = aShape.gridPenWidth;
            this.gridPenStyle = aShape.gridPenStyle;
            this.titlePosition = aShape.titlePosition;
            
            // Each lane is rebuilt through the AlfaDiagramTableColumn copy constructor, so the new
            // shape gets its own column objects; infoArray is not copied and stays empty until the
            // copy is drawn.
            for (int i = 0; i < aShape.columns.Count; i++)
            {
                AlfaDiagramTableColumn aColumn = new AlfaDiagramTableColumn((AlfaDiagramTableColumn)aShape.columns[i]);
                this.columns.Add(aColumn);
            }            
        }       
        //--------------------------------------
        // Свойства
        //--------------------------------------        
        // Позиция надписи на бассейне.
        public string TitlePosition
        {
            // Any string is accepted; only the four Position values match a case in Draw, and any
            // other value makes Draw skip the layout, the divider lines and the infoArray rebuild.
            get { return titlePosition; }
            set { titlePosition = value; }
        }

        // Цвет фона надписи
        public Color TitleColor
        {
            // The same colour fills both the pool title band and the lane header band in every
            // layout; the default is Color.Transparent.
            get { return titleColor; }
            set{  titleColor = value; }
        }        

        public TextAttributes LaneTextAttr
        {
            // Returns the live instance, with no setter; SetDefaultAttributes and CloneObjects
            // both replace the field, so a reference taken earlier stops affecting drawing after
            // either call.
            get { return laneTextAttr; }
        }        

        // Высота лайаута с дорожками
        public int LaneTextHeight
        {
            // Thickness of the lane header band across its short side: a height in the Top and
            // Bottom layouts, a width in the Left and Right layouts; zero or less means no header
            // band and no -3 divider.
            get { return laneTextHeight; }
            set { laneTextHeight = value; }
        }

        // Высота с именем бассейна
        public int PoolTextHeight
        {
            // Thickness of the band holding the pool's own text; zero turns the band and its -2
            // divider off, and the value is clipped to the drawing rectangle when larger than it.
            get { return poolTextHeight; }
            set { poolTextHeight = value; }
        }
        
        //Толщина разделительной линии дорожек
        public int GridPenWidth
        {
            // Logical width, converted by state.GetPenWidth in DrawGridLines; it applies only to
            // divider lines, not to the outer border.
            get { return gridPenWidth; }
            set { gridPenWidth = value; }
        }
        
        // Вид линии разделителя дорожек
        public DashStyle GridPenStyle
        {
            // Applied in DrawGridLines unless the drawing state sets IgnoreDashStyle.
            get{ return gridPenStyle; }
            set { gridPenStyle = value; }
        }

        // Дорожки
        public ArrayList Columns
        {
            // Live list of lanes, each cast to AlfaDiagramTableColumn wherever it is used; list
            // order is lane order, Width is each lane's extent along the run (across in
            // Top/Bottom, down in Left/Right), and the last lane always stretches to the far edge
            // whatever its Width.
            get{ return columns; }
        }

        // Данные для изменения положения дорожек в графике        
        public ArrayList InfoArray
        {
            // Live list of PoolGridActionInfo items, cleared and refilled by each layout method on
            // every draw and read by DrawGridLines; it is neither written to XML nor to the
            // buffer.
            get { return infoArray; }
        }        
        
        public override object Clone()
        {
            // The copy constructor gives the new shape its own columns but shares laneTextAttr, so
            // CloneObjects must run before the copy is returned.
            AlfaDiagramPoolShape copyShape = new AlfaDiagramPoolShape(this);       
            // CloneObjects is the virtual step in which this class replaces the shared
            // laneTextAttr with its own clone, after the base class clones its own objects.
            copyShape.CloneObjects();             
            return copyShape;
        }
        //--------------------------------------
        // Методы
        //--------------------------------------
        protected override void Reset()
        {
            // The base part is reset first, then this class restores its own settings; the result
            // is the same state a fresh default-constructed shape has.
            base.Reset();
            this.SetDefaultAttributes();
        }

        protected void SetDefaultAttributes()
        {
            // Defaults: title on the left, transparent title colour, 10-unit title and header
            // bands, 1-unit solid divider lines.
            this.titlePosition = Position.Left;
            this.titleColor = Color.Transparent;
            this.poolTextHeight = 10;
            // A new TextAttributes object is created, not a reset of the old one, so anyone still
            // holding the previous LaneTextAttr no longer affects drawing.
            this.laneTextAttr = new TextAttributes();
            this.laneTextHeight = 10;
            this.gridPenWidth = 1;
            this.gridPenStyle = DashStyle.Solid;

            // All lanes are removed, so a reset pool draws only its title band.
            this.columns.Clear();

            // Both the pool title and the lane captions are centred in their bands by default;
            // TextAttr is the base class's text attributes used for the pool's own text.
            this.TextAttr.HorAlign = HorAlignment.Center;
            this.TextAttr.VerAlign = VerAlignment.Center;

            this.laneTextAttr .HorAlign = HorAlignment.Center;           
            this.laneTextAttr.VerAlign = VerAlignment.Center;
            // Divider data from an earlier draw is dropped; it comes back on the next draw.
            this.infoArray.Clear();
        }

        protected override void ReadXmlAttributes(System.Xml.XmlReader reader)
        {
            // Base attributes are read first; each attribute below is optional and, when missing,
            // leaves the current value in place.
            base.ReadXmlAttributes(reader);
            string strValue;
            strValue = reader.GetAttribute("TitlePosition");            
                        
            // The value is taken as is without checking it against the Position constants.
            if (strValue != null) this.titlePosition = strValue;
           
            strValue = reader.GetAttribute("TitleColor");
            // A colour text that ColorTranslator.FromHtml cannot parse is logged at debug level
            // and the previous titleColor is kept, so a bad colour does not stop the rest of the
            // read.
            if (strValue != null)
                try
                {
                    this.titleColor = System.Drawing.ColorTranslator.FromHtml(strValue);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
                }

            strValue = reader.GetAttribute("PoolTextHeight");
            // XmlConvert.ToInt32 throws a FormatException or OverflowException for text that is
            // not a valid 32-bit integer; unlike the colour, no catch surrounds these numeric
            // attributes, so such an exception leaves this method.
            if (strValue != null) this.poolTextHeight = XmlConvert.ToInt32(strValue);

            strValue = reader.GetAttribute("LaneTextHeight");
            if (strValue != null) this.laneTextHeight = XmlConvert.ToInt32(strValue);

            strValue = reader.GetAttribute("GridPenWidth");
            if (strValue != null) this.gridPenWidth = XmlConvert.ToInt32(strValue);

            strValue = reader.GetAttribute("GridPenStyle");
            // Enum.Parse here is case-sensitive and accepts either a DashStyle member name, as
            // written by WriteXmlAttributes, or a numeric string; an unknown name throws an
            // ArgumentException.
            if (strValue != null) this.gridPenStyle = (DashStyle)Enum.Parse(typeof(DashStyle), strValue);
        }

        protected override void WriteXmlAttributes(AlfaXmlWriter writer)
        {
            base.WriteXmlAttributes(writer);           

            // Every attribute is always written, using the same names ReadXmlAttributes looks for,
            // so a write followed by a read restores all six settings.
            writer.WriteAttributeString("TitlePosition", titlePosition);
            // ToHtml gives a colour name for named colours (Transparent by default) and a #RRGGBB
            // form otherwise, both of which FromHtml accepts on reading.
            writer.WriteAttributeString("TitleColor", System.Drawing.ColorTranslator.ToHtml(titleColor));
            writer.WriteAttributeString("PoolTextHeight", XmlConvert.ToString(poolTextHeight));
            writer.WriteAttributeString("LaneTextHeight", XmlConvert.ToString(laneTextHeight));
            writer.WriteAttributeString("GridPenWidth",XmlConvert.ToString(gridPenWidth));
            // DashStyle.ToString yields the member name, matching the Enum.Parse call on reading.
            writer.WriteAttributeString("GridPenStyle", gridPenStyle.ToString());
        }

        protected override void ReadXmlElement(System.Xml.XmlReader reader)
        {
            // The base class sees each child element first; this class then handles only the two
            // element names below and ignores the rest.
            base.ReadXmlElement(reader);

            if (reader.Name == "LaneTextAttr")
            {
                // ReadLaneTextAttr consumes the element up to its end tag, so nothing more is done
                // for this element here.
                ReadLaneTextAttr(reader);
                return;
            }
       
            if (reader.Name == "TableColumn")
            {
                // Each TableColumn element becomes a new lane appended after any lanes already in
                // the list, so lane order follows document order.
                AlfaDiagramTableColumn aColumn = new AlfaDiagramTableColumn();
                aColumn.ReadXml(reader);
                this.columns.Add(aColumn);
            }
        }

        protected void ReadLaneTextAttr(System.Xml.XmlReader reader)
        {   
            // An empty element has no end tag, so the loop below would read on past it looking for
            // one; returning here leaves the reader where it was.
            if (reader.IsEmptyElement) return;

            // Reads node by node through the element's content; a TextAttributes child is read
            // into the existing laneTextAttr object, and every other node is passed over.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            if (reader.Name == "TextAttributes")  this.laneTextAttr.ReadXml(reader);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        {
                            // Stops on the closing LaneTextAttr tag, leaving the reader positioned
                            // on that end element for the caller.
                            if (reader.Name == "LaneTextAttr") return;                             
                        }
                        break;
                }
            }

        }

        protected override void WriteXmlElements(AlfaXmlWriter writer)
        {
            base.WriteXmlElements(writer);

            // Element order: base elements, then a LaneTextAttr wrapper around the lane text
            // attributes, then one element per lane; ReadXmlElement dispatches by name, so it
            // accepts the same content.
            writer.WriteStartElement("LaneTextAttr");
            this.laneTextAttr.WriteXml(writer);
            writer.WriteEndElement();
           
            // Each lane writes its own element, in list order, which is the order reading rebuilds
            // them in.
            for (int i = 0; i < columns.Count; i++)
                ((AlfaDiagramTableColumn)columns[i]).WriteXml(writer);
        }

        protected override void CloneObjects()
        {
            base.CloneObjects();            
            // Replaces the reference shared with the source shape (set up in the copy constructor)
            // with an independent clone, so changing lane text settings on one shape leaves the
            // other alone.
            this.laneTextAttr = (TextAttributes)this.laneTextAttr.Clone();
           
        }

        /// <summary>
        /// Запись объекта в буфер.
        /// Вызывается механизмом копирования объекта.
        /// </summary>
        /// <param name="buffer"></param>
        public override void PutIntoBuffer(AlfaBuffer buffer)
        {            
            // Base data goes first; GetFromBuffer reads in exactly the same order, so any field
            // added here must be added at the same position there.
            base.PutIntoBuffer(buffer);
            
            // A version number written after the base data; GetFromBuffer reads it back to stay in
            // step but does not branch on it.
            int aVersion = 500;
            buffer.Put(aVersion);

            // Field order: title position, colour as HTML text, title band, header band, pen
            // width, dash style as int, lane text attributes, lane count, then each lane.
            buffer.Put(this.titlePosition);
            string aColorStr = System.Drawing.ColorTranslator.ToHtml(this.titleColor);
            buffer.Put(aColorStr);
            buffer.Put(poolTextHeight);
            buffer.Put(laneTextHeight);
            buffer.Put(gridPenWidth);
            buffer.Put((int)gridPenStyle);
            laneTextAttr.PutIntoBuffer(buffer);            
                        
            // The count is written before the lanes so GetFromBuffer knows how many to read back.
            int n = this.columns.Count;
            buffer.Put(n);
            for (int i = 0; i < columns.Count; i++)
            {
               ((AlfaDiagramTableColumn)columns[i]).PutIntoBuffer(buffer);                
            }  
        }

        /// <summary>
        /// Чтение объекта из буфера.
        /// Вызывается механизмом копирования объекта.
        /// </summary>
        /// <param name="buffer"></param>
        public override void GetFromBuffer(AlfaBuffer buffer)
        {
            // Existing lanes are removed first so the buffer's lanes replace them instead of being
            // added after them.
            this.columns.Clear();                 

            base.GetFromBuffer(buffer);

            // The version value must be consumed even though it is unused, otherwise every
            // following read would be shifted by one value.
            int aVersion = buffer.GetInt();                    

            this.titlePosition = buffer.GetString();
            string aColorStr = buffer.GetString();
            try
            {
                // As in ReadXmlAttributes, an unparseable colour text is logged and the current
                // titleColor stays, while reading continues with the next value.
                this.titleColor = System.Drawing.ColorTranslator.FromHtml(aColorStr);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
            }
            this.poolTextHeight = buffer.GetInt();
            this.laneTextHeight = buffer.GetInt();
            this.gridPenWidth = buffer.GetInt();
            // The stored integer is cast straight back to DashStyle, mirroring the (int) cast in
            // PutIntoBuffer.
            this.gridPenStyle = (DashStyle)buffer.GetInt();                                    
                       
            // Reads into the existing laneTextAttr object rather than creating a new one.
            laneTextAttr.GetFromBuffer (buffer);

            // Exactly n lanes are read; each is built empty and then filled from the buffer in the
            // order PutIntoBuffer wrote them.
            int n = buffer.GetInt();
            for (int i = 0; i < n; i++)
            {
                AlfaDiagramTableColumn aColumn = new AlfaDiagramTableColumn();
                aColumn.GetFromBuffer(buffer);
                this.columns.Add(aColumn); 
            }
        }

        /// <summary>
        /// Нарисовать объект в его состоянии.
        /// </summary>
        public override void Draw()
        {
            // Nothing can be drawn without a drawing state: it supplies the Graphics, the shadow
            // size and the device-coordinate conversion used throughout.
            if (this.state == null) return;          

            // A new rectangle built from the shape's box; it is shifted and shrunk below while box
            // is left as it is.
            AlfaDRect aRect = new AlfaDRect(this.box);
            
            int aShadowSize = this.state.ShadowSize;

            GraphicsPath aGraphicsPath = new GraphicsPath();
            Brush aShadowBrush = null;
            Pen aShadowPen = null;
            // The shadow is the body rectangle moved down and right by the shadow size, drawn with
            // its own pen and brush before the body so the body then covers most of it.
            if (this.shadow)
            {
                aRect.Left += aShadowSize;
                aRect.Top += aShadowSize;

                this.AddPathRectangle(
                    aGraphicsPath, aRect
                    );

                aShadowBrush = this.CreateShadowBrush(aGraphicsPath);
                aShadowPen = this.CreateShadowPen();

                this.state.Graphics.DrawPath(aShadowPen, aShadowBrush, aGraphicsPath);
                // The path is emptied and reused for the body outline; the shadow pen and brush
                // are disposed right away because they are not needed again.
                aGraphicsPath.Reset();
                aShadowPen.Dispose();
                aShadowBrush.Dispose();

                // Left and top are moved back, and width and height are reduced by the shadow
                // size, so the body leaves room for the shadow on its right and bottom within box;
                // DrawFrame applies the same reduction.
                aRect.Left -= aShadowSize;
                aRect.Top -= aShadowSize;
                aRect.Width -= aShadowSize;
                aRect.Height -= aShadowSize;
            }

            // The body is filled now, but the outline is stroked only at the end, after the
            // layout, so the border lines stay on top of the title band, the header band and lane
            // backgrounds.
            Pen aPen = this.CreatePen();
            Brush aBrush = this.CreateBrush();
            this.AddPathRectangle(
                aGraphicsPath, aRect
            );

            this.state.Graphics.FillPath(aBrush, aGraphicsPath);

            AlfaDRect aFillRect = AlfaDRect.Empty;
            double aRoundSize = 0;
            // With a double border, GetDoubleBorderRectangleAndRoundSize computes the inner
            // rectangle into aFillRect through ref parameters and may adjust aRect; the bands and
            // lanes are then laid out inside the inner rectangle only.
            if (this.BoxDoubleBorder &&
                this.doubleBorderSize > 0)
            {
                GetDoubleBorderRectangleAndRoundSize(
                    ref aRect, ref aFillRect, ref aRoundSize);
            }
            else
            {
                aFillRect = aRect;
            }


            // Exactly one layout runs per draw; each one also clears and refills infoArray and
            // draws the divider lines, so a titlePosition matching no case leaves infoArray as the
            // previous draw left it.
            switch (this.titlePosition)
            {
                case Position.Top: this.DrawPoolLayoutTop(aFillRect); break;
                case Position.Left: this.DrawPoolLayoutLeft(aFillRect); break;
                case Position.Right: this.DrawPoolLayoutRight(aFillRect); break;
                case Position.Bottom: this.DrawPoolLayoutBottom(aFillRect); break;
            }

            // The inner rectangle is added to the same path as the outer one so a single DrawPath
            // call strokes both borders.
            if (this.BoxDoubleBorder &&
               this.doubleBorderSize > 0)
            {
                this.AddPathRectangle(
                    aGraphicsPath, aFillRect);
            }

            // The pen from CreatePen strokes the outer border, plus the inner one when a double
            // border is on.
            this.state.Graphics.DrawPath(aPen, aGraphicsPath);

            aPen.Dispose();
            aBrush.Dispose();
            aGraphicsPath.Dispose();                        
        }

        /// <summary>
        /// Нарисовать фрейм
        /// </summary>
        public override void DrawFrame()
        {            
            // Outlines the shape without fills, bands or lanes, using the same shadow reduction
            // and double-border inner rectangle as Draw; unlike Draw it does not check for a
            // missing state.
            GraphicsPath aGraphicsPath = new GraphicsPath();
            Pen aPen = null;          
          

            int aShadowSize = this.state.ShadowSize;
            AlfaDRect aRect = new AlfaDRect(this.box);

            // Only width and height are reduced, giving the same body rectangle Draw arrives at
            // after drawing the shadow.
            if (this.shadow)
            {
                aRect.Width -= aShadowSize;
                aRect.Height -= aShadowSize;
            }

            aPen = this.CreatePen();
            Brush aBrush = this.CreateBrush();

            this.AddPathRectangle(aGraphicsPath, aRect);
            // The outer rectangle is closed as its own figure so the inner rectangle added below
            // starts a separate figure and is not joined to it.
            aGraphicsPath.CloseFigure();

            if (this.BoxDoubleBorder &&
             this.doubleBorderSize > 0)
            {
                AlfaDRect aFillRect = AlfaDRect.Empty;
                double aRoundSize = 0;
                GetDoubleBorderRectangleAndRoundSize(
                    ref aRect, ref aFillRect, ref aRoundSize);

                this.AddPathRectangle(aGraphicsPath, aFillRect);
            }

            this.state.Graphics.DrawPath(aPen, aGraphicsPath);

            aPen.Dispose();
            aBrush.Dispose();
            aGraphicsPath.Dispose();
        }  

        protected void DrawGridLines()
        {
            // ==================
            // Рисую линии разбития на дорожки
            //===================
            if (this.infoArray.Count > 0)
            {
                // The line colour comes from CreatePen; only the width and dash style are
                // overridden, and only when a state is present.
                Pen aPen = this.CreatePen();
                if (this.state != null)
                {
                    // gridPenWidth is a logical width; the state converts it to the pen width
                    // actually used for drawing.
                    aPen.Width = (float)this.state.GetPenWidth(this.gridPenWidth);
                    if (!this.state.IgnoreDashStyle)
                        aPen.DashStyle = this.gridPenStyle;
                }
                // Each entry gives one divider as a From/To segment; the segments were computed by
                // the layout method that ran just before, so this draws nothing on a shape that
                // has not been laid out.
                for (int i = 0; i < infoArray.Count; i++)
                {
                    PoolGridActionInfo aInfo = (PoolGridActionInfo)infoArray[i];
                    DrawLine(aPen, aInfo.From, aInfo.To);
                }

                aPen.Dispose();
            }
        }               
        
        /// <summary>
        /// Top layout: a horizontal title band of poolTextHeight at the top, below it a header band
        /// of laneTextHeight with one caption per lane, then the lanes side by side left to right,
        /// each column's Width being its lane width. Example: rect x 0-200, y 0-100, bands 20 and
        /// 15, widths 50, 80, 40: title y 0-20, header y 20-35, lanes x 0-50, 50-130, 130-200 (the
        /// last lane stretches to the right edge, ignoring its 40).
        /// </summary>
        protected void DrawPoolLayoutTop(AlfaDRect currDrawRect)
        {
            AlfaDRect aRect = currDrawRect;
            double aYLocation = 0;

            // One brush in the title colour fills both the title band and the header band; it is
            // disposed once both are painted.
            SolidBrush aBrush = new SolidBrush(this.titleColor);

            // Если задана высота надписи
            if (this.poolTextHeight != 0 && aRect.Top<aRect.Bottom)
            {
                // The band's lower edge is clipped to the rectangle: with Top 0, Bottom 100 and
                // poolTextHeight 150, it ends at 100 and nothing is left for the header or lanes.
                aYLocation = Math.Min(currDrawRect.Bottom, currDrawRect.Top + this.poolTextHeight);                
                aRect.Bottom = aYLocation;

                System.Drawing.Rectangle aDevRect = state.ToDevRect(aRect);
                // Growing the device rectangle by one pixel in each size makes the fill also cover
                // the right and bottom edge pixels.
                aDevRect.Width++;
                aDevRect.Height++;
                state.Graphics.FillRectangle(
                       aBrush,
                       aDevRect.X, aDevRect.Y,
                       aDevRect.Width, aDevRect.Height);

                // The pool's own text is drawn inside the title band with the base text
                // attributes; aRect then becomes the remaining area below the band.
                DrawText(this.textAttr, aRect, this.text);
                aRect.Top = aYLocation;
                aRect.Bottom = currDrawRect.Bottom;
            }

            // Если есть вертикальные лайауты, значит надо отобразить их
            if (columns.Count > 0 && aRect.Top < aRect.Bottom)
            {               
                if (this.laneTextHeight > 0)
                {
                    // The header band starts where the title band ended (aRect.Top) and is also
                    // clipped to the bottom edge.
                    aYLocation = Math.Min(currDrawRect.Bottom, aRect.Top + laneTextHeight);                    
                    aRect.Bottom = aYLocation;


                    System.Drawing.Rectangle aDevRect = state.ToDevRect(aRect);
                    aDevRect.Width++;
                    aDevRect.Height++;
                    state.Graphics.FillRectangle(
                           aBrush,
                           aDevRect.X, aDevRect.Y,
                           aDevRect.Width, aDevRect.Height);                  

                    for (int i = 0; i < columns.Count; i++)
                    {
                        AlfaDiagramTableColumn aColumn = (AlfaDiagramTableColumn)columns[i];
                        // Stops once lanes have used up the full width, so lanes past the right
                        // edge get no caption.
                        if (aRect.Left >= currDrawRect.Right)
                            break;
                        // Определяю прямоугольник по очередному лайауту                        
                        if (i == columns.Count - 1)
                            aRect.Right = currDrawRect.Right;
                        else
                            aRect.Right = Math.Min(currDrawRect.Right, aRect.Left + aColumn.Width);
                        
                        // A caption is drawn only for a slice at least 2 units wide, so lanes
                        // squeezed to almost nothing stay blank.
                        if (aRect.Width >= 2)
                        {
                            DrawText(this.laneTextAttr, aRect, aColumn.Text);
                        }

                        aRect.Left = aRect.Right;
                    }
                    // aRect is set to the full-width area below the header, where lane backgrounds
                    // are painted.
                    aRect.Top = aYLocation;
                    aRect.Bottom = currDrawRect.Bottom;
                    aRect.Left = currDrawRect.Left;
                    aRect.Right = currDrawRect.Right;
                }
                
                // Рисую фон дорожек, если позиция осталась в рамках лайаута
                if (aRect.Top < aRect.Bottom)
                {
                    // The same left-to-right slicing as the caption loop, so each background lines
                    // up with its caption; a slice here is filled even when very narrow.
                    for (int i = 0; i < columns.Count; i++)
                    {
                        AlfaDiagramTableColumn aColumn = (AlfaDiagramTableColumn)columns[i];

                        if (aRect.Left >= currDrawRect.Right)
                            break;

                        if (i == columns.Count - 1)
                            aRect.Right = currDrawRect.Right;
                        else
                            aRect.Right = Math.Min(currDrawRect.Right, aRect.Left + aColumn.Width);

                        // Each lane gets a brush in its own Color, disposed after the fill.
                        Brush aBrush2 =
                             new SolidBrush(((AlfaDiagramTableColumn)columns[i]).Color);

                        System.Drawing.Rectangle aDevRect = state.ToDevRect(aRect);
                        aDevRect.Width++;
                        aDevRect.Height++;
                        state.Graphics.FillRectangle(
                               aBrush2,
                               aDevRect.X, aDevRect.Y,
                               aDevRect.Width, aDevRect.Height);

                        aBrush2.Dispose();                        
                        aRect.Left = aRect.Right;
                    }
                }
            }                   

            aBrush.Dispose();

            //===========================
            // Формирую данные для модификации графика
            //============================
           
            aRect = currDrawRect;
            // The divider list is rebuilt from scratch from the full drawing rectangle,
            // independently of the painting above, and every entry below is derived from the same
            // clipping rules.
            infoArray.Clear();

            PoolGridActionInfo aInfo = null;
            // Horizontal dividers run across the full width; only their Y is filled in below.
            AlfaDPoint aItemPoint = aRect.BottomLeft;
            AlfaDPoint aEndPoint = aRect.BottomRight;

            // Если задана высота надписи для бассейна

            if (this.poolTextHeight != 0)
            {
                aYLocation = Math.Min(currDrawRect.Bottom, currDrawRect.Top + this.poolTextHeight);                                

                // No divider is made when the title band fills the whole height, since its edge
                // would lie on the bottom border.
                if (aYLocation != currDrawRect.Bottom)
                {
                    aItemPoint.Y = aYLocation;
                    aEndPoint.Y = aYLocation;

                    aInfo = new PoolGridActionInfo();
                    aInfo.Action = StandardDiagramObjectActions.MoveRow;
                    aInfo.From = aItemPoint;
                    aInfo.To = aEndPoint;
                    aInfo.ItemIndex = -2; // Признак того, что высота обведенного прямоугольника поменялась
                    // The title divider may be dragged anywhere strictly inside the rectangle:
                    // with Top 0 and Bottom 100, from 1 to 99; ItemIndex -2 marks it as the title
                    // band edge.
                    aInfo.MinPosition = currDrawRect.Top + 1;
                    aInfo.MaxPosition = currDrawRect.Bottom - 1;
                    infoArray.Add(aInfo);
                }

                // aRect.Top moves to the title band edge even when no divider was added, so the
                // header and lane checks below only see the space under the title.
                aRect.Top = aYLocation;
            }

            // Если высота в лайоута больше 0, значит надо определить точку для перемещения            
            if (this.columns.Count > 0 && this.laneTextHeight>0 &&
                aRect.Top < aRect.Bottom)
            {
                // The header divider sits laneTextHeight below the title edge: 20 + 15 = 35 in the
                // layout example, with ItemIndex -3 and a drag range from 21 to 99.
                aYLocation = Math.Min(currDrawRect.Bottom, aRect.Top + laneTextHeight);
               

                if (aYLocation != currDrawRect.Bottom) // Не даю переместить на конец
                {
                    aItemPoint.Y = aYLocation;
                    aEndPoint.Y = aYLocation;

                    aInfo = new PoolGridActionInfo();
                    aInfo.Action = StandardDiagramObjectActions.MoveRow;
                    aInfo.From = aItemPoint;
                    aInfo.To = aEndPoint;
                    aInfo.ItemIndex = -3; // Признак того, что высота обведенного прямоугольника поменялась
                    aInfo.MinPosition = aRect.Top + 1;
                    aInfo.MaxPosition = currDrawRect.Bottom - 1;
                    infoArray.Add(aInfo);
                }
            }
          
            if (columns.Count > 0 && aRect.Top < aRect.Bottom)
            {
                // Lane dividers are vertical and start at aRect.Top, the title band edge, so they
                // cross the header band down to the bottom border.
                aItemPoint = aRect.TopLeft;
                aEndPoint = aRect.BottomLeft;
                                
                for (int i = 0; i < columns.Count - 1; i++) // последнюю линию не добавляю (правая граница конца бассейна)
                {
                    AlfaDiagramTableColumn aColumn = (AlfaDiagramTableColumn)columns[i];

                    // Each divider sits the column's Width to the right of the previous one:
                    // widths 50 and 80 from x 0 give dividers at 50 and 130, with ItemIndex 0 and
                    // 1.
                    double aXLocation = Math.Min(currDrawRect.Right, aRect.Left + aColumn.Width);                    

                    // A divider that would land on the right border ends the loop, so no lines are
                    // made for lanes pushed past the edge.
                    if (aXLocation == currDrawRect.Right)
                        break;

                    aItemPoint.X = aXLocation;
                    aEndPoint.X = aXLocation;

                    aInfo = new PoolGridActionInfo();
                    aInfo.Action = StandardDiagramObjectActions.MoveColumn;
                    aInfo.From = aItemPoint;
                    aInfo.To = aEndPoint;
                    aInfo.ItemIndex = i;
                    // The lower drag limit is one unit past the previous divider (1, then 51 in
                    // the example); the upper limit is always one unit inside the pool's right
                    // edge, not the next divider.
                    aInfo.MinPosition = aRect.Left + 1;
                    aInfo.MaxPosition = currDrawRect.Right - 1;
                    infoArray.Add(aInfo);

                    aRect.Left = aXLocation;  // устанавливаю новое значение левой границы, считаю оставшуюся область
                }

            }

            // Рисую линии разбития на дорожки
            this.DrawGridLines();
        }

        /// <summary>
        /// Left layout: the title is a vertical strip of poolTextHeight at the left, the header a
        /// strip of laneTextHeight to its right, and lanes are stacked top to bottom with each
        /// column's Width used as its height. Example: rect x 0-300, y 0-120, strips 20 and 15,
        /// widths 40 and 50: title x 0-20, header x 20-35, lanes y 0-40 and 40-120, the last lane
        /// stretching.
        /// </summary>
        protected void DrawPoolLayoutLeft(AlfaDRect currDrawRect)
        {
            AlfaDRect aRect = currDrawRect;
            double aXLocation = 0;

            SolidBrush aBrush = new SolidBrush(this.titleColor);

            // Если задана высота надписи
            if (this.poolTextHeight != 0 && aRect.Left < aRect.Right)
            {
                // The strip's right edge is clipped to the rectangle, as the Top layout clips its
                // band's bottom edge.
                aXLocation = Math.Min(currDrawRect.Right, currDrawRect.Left + this.poolTextHeight);
                aRect.Right = aXLocation;

                System.Drawing.Rectangle aDevRect = state.ToDevRect(aRect);
                aDevRect.Width++;
                aDevRect.Height++;
                state.Graphics.FillRectangle(
                       aBrush,
                       aDevRect.X, aDevRect.Y,
                       aDevRect.Width, aDevRect.Height);

                // The pool text is drawn in the left strip; aRect then becomes the area to its
                // right.
                DrawText(this.textAttr, aRect, this.text);
                aRect.Left = aXLocation;
                aRect.Right = currDrawRect.Right;
            }

            // Если есть вертикальные лайауты, значит надо отобразить их
            if (columns.Count > 0 && aRect.Left < aRect.Right)
            {
                if (this.laneTextHeight > 0)
                {
                    // The header strip starts at the title strip's right edge and is
                    // laneTextHeight wide, clipped to the right border.
                    aXLocation = Math.Min(currDrawRect.Right, aRect.Left + laneTextHeight);
                    aRect.Right = aXLocation;


                    System.Drawing.Rectangle aDevRect = state.ToDevRect(aRect);
                    aDevRect.Width++;
                    aDevRect.Height++;
                    state.Graphics.FillRectangle(
                           aBrush,
                           aDevRect.X, aDevRect.Y,
                           aDevRect.Width, aDevRect.Height);

                    for (int i = 0; i < columns.Count; i++)
                    {
                        AlfaDiagramTableColumn aColumn = (AlfaDiagramTableColumn)columns[i];
                        
                        // Stops once lanes have reached the bottom edge.
                        if (aRect.Top >= currDrawRect.Bottom)
                            break;

                        // Определяю прямоугольник по очередному лайауту
                        if (i == columns.Count - 1)
                            aRect.Bottom = currDrawRect.Bottom;
                        else
                            aRect.Bottom = Math.Min(currDrawRect.Bottom, aRect.Top + aColumn.Width);

                        // Captions need a slice at least 2 units high here, since lanes run
                        // vertically.
                        if (aRect.Height >= 2)
                        {
                            this.DrawText(this.laneTextAttr, aRect, aColumn.Text);
                        }

                        aRect.Top = aRect.Bottom;
                    }
                    // aRect becomes the full-height area right of the header strip, where lane
                    // backgrounds are painted.
                    aRect.Left = aXLocation;
                    aRect.Right = currDrawRect.Right;
                    aRect.Top = currDrawRect.Top;
                    aRect.Bottom = currDrawRect.Bottom;
                }

                // Рисую фон дорожек, если позиция осталась в рамках лайаута
                if (aRect.Left < aRect.Right)
                {
                    for (int i = 0; i < columns.Count; i++)
                    {
                        AlfaDiagramTableColumn aColumn = (AlfaDiagramTableColumn)columns[i];

                        // Same top-to-bottom slicing as the caption loop, so each background lines
                        // up with its caption.
                        if (aRect.Top >= currDrawRect.Bottom)
                            break;

                        if (i == columns.Count - 1)
                            aRect.Bottom = currDrawRect.Bottom;
                        else
                            aRect.Bottom = Math.Min(currDrawRect.Bottom, aRect.Top + aColumn.Width);

                        Brush aBrush2 =
                             new SolidBrush( ((AlfaDiagramTableColumn)columns[i]).Color );

                        System.Drawing.Rectangle aDevRect = state.ToDevRect(aRect);
                        aDevRect.Width++;
                        aDevRect.Height++;
                        state.Graphics.FillRectangle(
                               aBrush2,
                               aDevRect.X, aDevRect.Y,
                               aDevRect.Width, aDevRect.Height);

                        aBrush2.Dispose();
                        aRect.Top = aRect.Bottom;
                    }
                }
            }

            aBrush.Dispose();

            //===========================
            // Формирую данные для модификации графика
            //============================

            aRect = currDrawRect;
            infoArray.Clear();

            PoolGridActionInfo aInfo = null;
            // Title and header dividers are vertical lines over the full height; only their X is
            // filled in below.
            AlfaDPoint aItemPoint = aRect.TopRight;
            AlfaDPoint aEndPoint = aRect.BottomRight;

            // Если задана высота надписи для бассейна

            if (this.poolTextHeight != 0)
            {
                aXLocation = Math.Min(currDrawRect.Right, currDrawRect.Left + this.poolTextHeight);

                if (aXLocation != currDrawRect.Right)
                {
                    aItemPoint.X = aXLocation;
                    aEndPoint.X = aXLocation;

                    aInfo = new PoolGridActionInfo();
                    // A vertical divider is moved along X, so it is tagged MoveColumn here even
                    // though it separates the title strip; ItemIndex -2 marks it as the title
                    // edge, draggable from 1 to 299 in the example.
                    aInfo.Action = StandardDiagramObjectActions.MoveColumn;
                    aInfo.From = aItemPoint;
                    aInfo.To = aEndPoint;
                    aInfo.ItemIndex = -2; // Признак того, что высота обведенного прямоугольника поменялась
                    aInfo.MinPosition = currDrawRect.Left + 1;
                    aInfo.MaxPosition = currDrawRect.Right - 1;
                    infoArray.Add(aInfo);
                }

                // aRect.Left moves to the title edge even without a divider, so the header and
                // lane steps only see the area to its right.
                aRect.Left = aXLocation;
            }

            // Если высота в лайоута больше 0, значит надо определить точку для перемещения            
            if (this.columns.Count > 0 && this.laneTextHeight > 0 &&
                aRect.Left < aRect.Right)
            {
                // The header divider sits laneTextHeight right of the title edge: 20 + 15 = 35 in
                // the example, with ItemIndex -3 and a range from 21 to 299.
                aXLocation = Math.Min(currDrawRect.Right, aRect.Left + laneTextHeight);


                if (aXLocation != currDrawRect.Right) // Не даю переместить на конец
                {
                    aItemPoint.X = aXLocation;
                    aEndPoint.X = aXLocation;

                    aInfo = new PoolGridActionInfo();
                    aInfo.Action = StandardDiagramObjectActions.MoveColumn;
                    aInfo.From = aItemPoint;
                    aInfo.To = aEndPoint;
                    aInfo.ItemIndex = -3; // Признак того, что высота обведенного прямоугольника поменялась
                    aInfo.MinPosition = aRect.Left + 1;
                    aInfo.MaxPosition = currDrawRect.Right - 1;
                    infoArray.Add(aInfo);
                }
            }

            if (columns.Count > 0 && aRect.Left < aRect.Right)
            {
                // Lane dividers are horizontal and start at aRect.Left, the title edge, so they
                // cross the header strip to the right border: in the example one line at y 40 from
                // x 20 to 300.
                aItemPoint = aRect.TopLeft;
                aEndPoint = aRect.TopRight;

                for (int i = 0; i < columns.Count - 1; i++) // последнюю линию не добавляю (нижняя граница конца бассейна)
                {
                    AlfaDiagramTableColumn aColumn = (AlfaDiagramTableColumn)columns[i];

                    // Each divider sits the column's Width below the previous one; reaching the
                    // bottom border ends the loop.
                    double aYLocation = Math.Min(currDrawRect.Bottom, aRect.Top + aColumn.Width);

                    if (aYLocation == currDrawRect.Bottom)
                        break;

                    aItemPoint.Y = aYLocation;
                    aEndPoint.Y = aYLocation;

                    aInfo = new PoolGridActionInfo();
                    // Horizontal dividers move along Y, so lanes here use MoveRow with the column
                    // index, and their drag range runs from one unit below the previous divider to
                    // one unit above the bottom edge.
                    aInfo.Action = StandardDiagramObjectActions.MoveRow;
                    aInfo.From = aItemPoint;
                    aInfo.To = aEndPoint;
                    aInfo.ItemIndex = i;
                    aInfo.MinPosition = aRect.Top + 1;
                    aInfo.MaxPosition = currDrawRect.Bottom - 1;
                    infoArray.Add(aInfo);

                    aRect.Top = aYLocation;  // устанавливаю новое значение верхней границы, считаю оставшуюся область
                }
            }

            // Рисую линии разбития на дорожки
            this.DrawGridLines();           
        }

        /// <summary>
        /// Right layout, the mirror of the Left one: the title strip sits against the right edge,
        /// the header strip to its left, and lanes are stacked top to bottom in the area left of
        /// both. Example: rect x 0-300, strips 20 and 15: title x 280-300, header x 265-280, lanes
        /// in x 0-265.
        /// </summary>
        protected void DrawPoolLayoutRight(AlfaDRect currDrawRect)
        {
            AlfaDRect aRect = currDrawRect;
            double aXLocation = 0;

            SolidBrush aBrush = new SolidBrush(this.titleColor);

            // Если задана высота надписи
            if (this.poolTextHeight != 0 && aRect.Left < aRect.Right)
            {
                // Math.Max keeps the strip's left edge from passing the rectangle's left edge when
                // poolTextHeight exceeds the width.
                aXLocation = Math.Max(currDrawRect.Left, currDrawRect.Right - this.poolTextHeight);
                aRect.Left = aXLocation;

                System.Drawing.Rectangle aDevRect = state.ToDevRect(aRect);
                aDevRect.Width++;
                aDevRect.Height++;
                state.Graphics.FillRectangle(
                       aBrush,
                       aDevRect.X, aDevRect.Y,
                       aDevRect.Width, aDevRect.Height);

                DrawText(this.textAttr, aRect, this.text);
                // aRect becomes the area left of the title strip.
                aRect.Right = aXLocation;
                aRect.Left = currDrawRect.Left;
            }

            // Если есть вертикальные лайауты, значит надо отобразить их
            if (columns.Count > 0 && aRect.Left < aRect.Right)
            {
                if (this.laneTextHeight > 0)
                {
                    // The header strip ends at the title strip's left edge and reaches
                    // laneTextHeight further left, clipped at the left border.
                    aXLocation = Math.Max(currDrawRect.Left, aRect.Right - laneTextHeight);
                    aRect.Left = aXLocation;


                    System.Drawing.Rectangle aDevRect = state.ToDevRect(aRect);
                    aDevRect.Width++;
                    aDevRect.Height++;
                    state.Graphics.FillRectangle(
                           aBrush,
                           aDevRect.X, aDevRect.Y,
                           aDevRect.Width, aDevRect.Height);

                    for (int i = 0; i < columns.Count; i++)
                    {
                        AlfaDiagramTableColumn aColumn = (AlfaDiagramTableColumn)columns[i];

                        if (aRect.Top >= currDrawRect.Bottom)
                            break;

                        // Определяю прямоугольник по очередному лайауту
                        if (i == columns.Count - 1)
                            aRect.Bottom = currDrawRect.Bottom;
                        else
                            aRect.Bottom = Math.Min(currDrawRect.Bottom, aRect.Top + aColumn.Width);

                        if (aRect.Height >= 2)
                        {
                            this.DrawText(this.laneTextAttr, aRect, aColumn.Text);
                        }

                        aRect.Top = aRect.Bottom;
                    }
                    // aRect becomes the full-height area left of the header strip, where lane
                    // backgrounds are painted.
                    aRect.Right = aXLocation;
                    aRect.Left = currDrawRect.Left;
                    aRect.Top = currDrawRect.Top;
                    aRect.Bottom = currDrawRect.Bottom;
                }

                // Рисую фон дорожек, если позиция осталась в рамках лайаута
                if (aRect.Left < aRect.Right)
                {
                    for (int i = 0; i < columns.Count; i++)
                    {
                        AlfaDiagramTableColumn aColumn = (AlfaDiagramTableColumn)columns[i];

                        if (aRect.Top >= currDrawRect.Bottom)
                            break;

                        if (i == columns.Count - 1)
                            aRect.Bottom = currDrawRect.Bottom;
                        else
                            aRect.Bottom = Math.Min(currDrawRect.Bottom, aRect.Top + aColumn.Width);

                        Brush aBrush2 =
                             new SolidBrush(((AlfaDiagramTableColumn)columns[i]).Color);

                        System.Drawing.Rectangle aDevRect = state.ToDevRect(aRect);
                        aDevRect.Width++;
                        aDevRect.Height++;
                        state.Graphics.FillRectangle(
                               aBrush2,
                               aDevRect.X, aDevRect.Y,
                               aDevRect.Width, aDevRect.Height);

                        aBrush2.Dispose();
                        aRect.Top = aRect.Bottom;
                    }
                }
            }

            aBrush.Dispose();

            //===========================
            // Формирую данные для модификации графика
            //============================

            aRect = currDrawRect;
            infoArray.Clear();

            PoolGridActionInfo aInfo = null;
            AlfaDPoint aItemPoint = aRect.TopRight;
            AlfaDPoint aEndPoint = aRect.BottomRight;

            // Если задана высота надписи для бассейна

            if (this.poolTextHeight != 0)
            {
                aXLocation = Math.Max(currDrawRect.Left, currDrawRect.Right - this.poolTextHeight);               
               
                // No divider is made when the title strip covers the whole width, since its edge
                // would then be the left border.
                if (aXLocation != currDrawRect.Left)
                {
                    aItemPoint.X = aXLocation;
                    aEndPoint.X = aXLocation;

                    aInfo = new PoolGridActionInfo();
                    aInfo.Action = StandardDiagramObjectActions.MoveColumn;
                    aInfo.From = aItemPoint;
                    aInfo.To = aEndPoint;
                    aInfo.ItemIndex = -2; // Признак того, что высота обведенного прямоугольника поменялась
                    aInfo.MinPosition = currDrawRect.Left + 1;
                    aInfo.MaxPosition = currDrawRect.Right - 1;
                    infoArray.Add(aInfo);
                }

                // aRect.Right moves to the title edge, so the header and lanes below are measured
                // in the area to its left.
                aRect.Right = aXLocation;
            }

            // Если высота в лайоута больше 0, значит надо определить точку для перемещения            
            if (this.columns.Count > 0 && this.laneTextHeight > 0 &&
                aRect.Left < aRect.Right)
            {
                // The header divider sits laneTextHeight left of the title edge: 280 - 15 = 265 in
                // the example, ItemIndex -3.
                aXLocation = Math.Max(currDrawRect.Left, aRect.Right - laneTextHeight);                


                if (aXLocation != currDrawRect.Left) // Не даю переместить на конец
                {
                    aItemPoint.X = aXLocation;
                    aEndPoint.X = aXLocation;

                    aInfo = new PoolGridActionInfo();
                    aInfo.Action = StandardDiagramObjectActions.MoveColumn;
                    aInfo.From = aItemPoint;
                    aInfo.To = aEndPoint;
                    aInfo.ItemIndex = -3; // Признак того, что высота обведенного прямоугольника поменялась
                    // aRect.Left is still the rectangle's left edge here, so this divider may be
                    // dragged from 1 to 299 in the example, the same range as the title divider.
                    aInfo.MinPosition = aRect.Left + 1;
                    aInfo.MaxPosition = currDrawRect.Right - 1;
                    infoArray.Add(aInfo);
                }
            }

            if (columns.Count > 0 && aRect.Left < aRect.Right)
            {
                // Lane dividers run from the left border to the title strip's edge, crossing the
                // header strip: in the example from x 0 to 280.
                aItemPoint = aRect.TopLeft;
                aEndPoint = aRect.TopRight;

                for (int i = 0; i < columns.Count - 1; i++) // последнюю линию не добавляю (нижняя граница конца бассейна)
                {
                    AlfaDiagramTableColumn aColumn = (AlfaDiagramTableColumn)columns[i];

                    // As in the Left layout, each divider is the column's Width below the previous
                    // one and the loop stops at the bottom border.
                    double aYLocation = Math.Min(currDrawRect.Bottom, aRect.Top + aColumn.Width);

                    if (aYLocation == currDrawRect.Bottom)
                        break;

                    aItemPoint.Y = aYLocation;
                    aEndPoint.Y = aYLocation;

                    aInfo = new PoolGridActionInfo();
                    aInfo.Action = StandardDiagramObjectActions.MoveRow;
                    aInfo.From = aItemPoint;
                    aInfo.To = aEndPoint;
                    aInfo.ItemIndex = i;
                    aInfo.MinPosition = aRect.Top + 1;
                    aInfo.MaxPosition = currDrawRect.Bottom - 1;
                    infoArray.Add(aInfo);

                    aRect.Top = aYLocation;  // устанавливаю новое значение верхней границы, считаю оставшуюся область
                }
            }

            // Рисую линии разбития на дорожки
            this.DrawGridLines();            
        }

        /// <summary>
        /// Bottom layout, the mirror of the Top one: the title band sits against the bottom edge,
        /// the header band above it, and lanes run side by side left to right above both. Example:
        /// rect y 0-100, bands 20 and 15: title y 80-100, header y 65-80, lanes in y 0-65.
        /// </summary>
        protected void DrawPoolLayoutBottom(AlfaDRect currDrawRect)
        {
            AlfaDRect aRect = currDrawRect;
            double aXLocation = 0;

            SolidBrush aBrush = new SolidBrush(this.titleColor);

            // Если задана высота надписи
            if (this.poolTextHeight != 0 && aRect.Top < aRect.Bottom)
            {
                // aXLocation holds a vertical coordinate in this method; Math.Max keeps the band's
                // top from passing the rectangle's top.
                aXLocation = Math.Max(currDrawRect.Top, currDrawRect.Bottom - this.poolTextHeight);
                aRect.Top = aXLocation;

                System.Drawing.Rectangle aDevRect = state.ToDevRect(aRect);
                aDevRect.Width++;
                aDevRect.Height++;
                state.Graphics.FillRectangle(
                       aBrush,
                       aDevRect.X, aDevRect.Y,
                       aDevRect.Width, aDevRect.Height);

                DrawText(this.textAttr, aRect, this.text);
                // aRect becomes the area above the title band.
                aRect.Bottom = aXLocation;
                aRect.Top = currDrawRect.Top;
            }

            // Если есть вертикальные лайауты, значит надо отобразить их
            if (columns.Count > 0 && aRect.Top < aRect.Bottom)
            {
                if (this.laneTextHeight > 0)
                {
                    // The header band ends at the title band's top and reaches laneTextHeight
                    // higher, clipped at the top border.
                    aXLocation = Math.Max(currDrawRect.Top, aRect.Bottom - laneTextHeight);
                    aRect.Top = aXLocation;


                    System.Drawing.Rectangle aDevRect = state.ToDevRect(aRect);
                    aDevRect.Width++;
                    aDevRect.Height++;
                    state.Graphics.FillRectangle(
                           aBrush,
                           aDevRect.X, aDevRect.Y,
                           aDevRect.Width, aDevRect.Height);

                    for (int i = 0; i < columns.Count; i++)
                    {
                        AlfaDiagramTableColumn aColumn = (AlfaDiagramTableColumn)columns[i];
                        if (aRect.Left >= currDrawRect.Right)
                            break;
                        // Определяю прямоугольник по очередному лайауту                        
                        if (i == columns.Count - 1)
                            aRect.Right = currDrawRect.Right;
                        else
                            aRect.Right = Math.Min(currDrawRect.Right, aRect.Left + aColumn.Width);

                        // As in the Top layout, captions need a slice at least 2 units wide.
                        if (aRect.Width >= 2)
                        {
                            this.DrawText(this.laneTextAttr, aRect, aColumn.Text);
                        }

                        aRect.Left = aRect.Right;
                    }
                    // aRect becomes the full-width area above the header band, where lane
                    // backgrounds are painted.
                    aRect.Bottom = aXLocation;
                    aRect.Top = currDrawRect.Top;
                    aRect.Left = currDrawRect.Left;
                    aRect.Right = currDrawRect.Right;
                }

                // Рисую фон дорожек, если позиция осталась в рамках лайаута
                if (aRect.Top < aRect.Bottom)
                {
                    for (int i = 0; i < columns.Count; i++)
                    {
                        AlfaDiagramTableColumn aColumn = (AlfaDiagramTableColumn)columns[i];

                        if (aRect.Left >= currDrawRect.Right)
                            break;

                        if (i == columns.Count - 1)
                            aRect.Right = currDrawRect.Right;
                        else
                            aRect.Right = Math.Min(currDrawRect.Right, aRect.Left + aColumn.Width);

                        Brush aBrush2 =
                             new SolidBrush(((AlfaDiagramTableColumn)columns[i]).Color);

                        System.Drawing.Rectangle aDevRect = state.ToDevRect(aRect);
                        aDevRect.Width++;
                        aDevRect.Height++;
                        state.Graphics.FillRectangle(
                               aBrush2,
                               aDevRect.X, aDevRect.Y,
                               aDevRect.Width, aDevRect.Height);

                        aBrush2.Dispose();
                        aRect.Left = aRect.Right;
                    }
                }
            }

            aBrush.Dispose();

            //===========================
            // Формирую данные для модификации графика
            //============================

            aRect = currDrawRect;
            infoArray.Clear();

            PoolGridActionInfo aInfo = null;
            AlfaDPoint aItemPoint = aRect.BottomLeft;
            AlfaDPoint aEndPoint = aRect.BottomRight;

            // Если задана высота надписи для бассейна

            if (this.poolTextHeight != 0)
            {
                aXLocation = Math.Max(currDrawRect.Top, currDrawRect.Bottom - this.poolTextHeight);

                // No divider is made when the title band covers the whole height, since its edge
                // would then be the top border.
                if (aXLocation != currDrawRect.Top)
                {
                    aItemPoint.Y = aXLocation;
                    aEndPoint.Y = aXLocation;

                    aInfo = new PoolGridActionInfo();
                    aInfo.Action = StandardDiagramObjectActions.MoveRow;
                    aInfo.From = aItemPoint;
                    aInfo.To = aEndPoint;
                    aInfo.ItemIndex = -2; // Признак того, что высота обведенного прямоугольника поменялась
                    // In the example the title divider at y 80 may be dragged from 1 to 99, with
                    // ItemIndex -2.
                    aInfo.MinPosition = currDrawRect.Top + 1;
                    aInfo.MaxPosition = currDrawRect.Bottom - 1;
                    infoArray.Add(aInfo);
                }

                // aRect.Bottom moves to the title edge, so the header and lanes below are measured
                // in the area above it.
                aRect.Bottom = aXLocation;
            }

            // Если высота в лайоута больше 0, значит надо определить точку для перемещения            
            if (this.columns.Count > 0 && this.laneTextHeight > 0 &&
                aRect.Top < aRect.Bottom)
            {
                // The header divider sits laneTextHeight above the title edge: 80 - 15 = 65 in the
                // example, with ItemIndex -3 and a range from 1 to 99, because aRect.Top is still
                // the top border.
                aXLocation = Math.Max(currDrawRect.Top, aRect.Bottom - laneTextHeight);


                if (aXLocation != currDrawRect.Top) // Не даю переместить на конец
                {
                    aItemPoint.Y = aXLocation;
                    aEndPoint.Y = aXLocation;

                    aInfo = new PoolGridActionInfo();
                    aInfo.Action = StandardDiagramObjectActions.MoveRow;
                    aInfo.From = aItemPoint;
                    aInfo.To = aEndPoint;
                    aInfo.ItemIndex = -3; // Признак того, что высота обведенного прямоугольника поменялась
                    aInfo.MinPosition = aRect.Top + 1;
                    aInfo.MaxPosition = currDrawRect.Bottom - 1;
                    infoArray.Add(aInfo);
                }
            }

            if (columns.Count > 0 && aRect.Top < aRect.Bottom)
            {
                // Lane dividers are vertical and run from the top border down to the title band's
                // edge, crossing the header band: widths 50 and 80 give lines at x 50 and 130 from
                // y 0 to 80.
                aItemPoint = aRect.TopLeft;
                aEndPoint = aRect.BottomLeft;

                for (int i = 0; i < columns.Count - 1; i++) // последнюю линию не добавляю (правая граница конца бассейна)
                {
                    AlfaDiagramTableColumn aColumn = (AlfaDiagramTableColumn)columns[i];

                    // aYLocation holds a horizontal coordinate in this method: the previous
                    // divider plus the column's Width, with the loop ending at the right border.
                    double aYLocation = Math.Min(currDrawRect.Right, aRect.Left + aColumn.Width);

                    if (aYLocation == currDrawRect.Right)
                        break;

                    aItemPoint.X = aYLocation;
                    aEndPoint.X = aYLocation;

                    aInfo = new PoolGridActionInfo();
                    aInfo.Action = StandardDiagramObjectActions.MoveColumn;
                    aInfo.From = aItemPoint;
                    aInfo.To = aEndPoint;
                    aInfo.ItemIndex = i;
                    aInfo.MinPosition = aRect.Left + 1;
                    aInfo.MaxPosition = currDrawRect.Right - 1;
                    infoArray.Add(aInfo);

                    aRect.Left = aYLocation;  // устанавливаю новое значение левой границы, считаю оставшуюся область
                }
            }

            // Рисую линии разбития на дорожки
            this.DrawGridLines();                      
        }
    }
}
