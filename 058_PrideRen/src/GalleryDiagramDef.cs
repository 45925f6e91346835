/*
 * Holds the layout, colour and column settings of a query-driven gallery diagram, turns them into
 * a single XML element and back, and cuts the diagram's node grid into page-sized slices.
 * ReadXml(string) wraps the text in a stream and hands the element named XMLTAG to
 * ReadXml(XmlReader), which fills fields from attributes and takes the query from a CDATA section.
 * WriteXml emits the same attribute names, so a written definition reads back into the same
 * settings. GetColumnName resolves a default column name to its configured override. Slice derives
 * a rows-by-columns grid from the item count of the data set, then yields slice rectangles lazily.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;

using QuanoLix;

using System.Drawing;

namespace PrideRen
{
	/// <summary>
	///Class which describes the diagram for mandates with black blue style image in each rectangle
	/// </summary>
	public class GalleryDiagramDef : IAlfaXmlSerializable
	{

		/// <summary>
		/// Returns the constant tag, which is also the element name ReadXml(string) looks for and
		/// WriteXml opens.
		/// </summary>
		public string XmlElementTag { get { return XMLTAG; } }

		public const string XMLTAG = "GalleryDiagramDef";

        
		/// <summary>
		/// Becomes true on any call to ReadXml(string), even with blank text; ReadXml(XmlReader)
		/// alone leaves it unchanged.
		/// </summary>
		private bool bInitialized = false;

		/// <summary>
		/// Default column names for gallery model
		/// </summary>
		public const string DefImageColumn = "A_IMAGE";
		/// <summary>
		/// Each default name doubles as the key GetColumnName accepts and as its fallback result
		/// when no override is set.
		/// </summary>
		public const string DefStereotypeColumn = "STEREOTYPE";
		public const string DefBackColorColumn = "A_BACKCOLOR";
		public const string DefForeColorColumn = "A_FORECOLOR";
		public const string DefBorderColorColumn = "A_BORDERCOLOR";
        public const string DefViewColumn = "A_VIEW";
        public const string DefLegendColumn = "A_LEGEND";
		public const string DefColumn1 = "A_COL1";
		public const string DefColumn2 = "A_COL2";
		public const string DefColumn3 = "A_COL3";
		public const string DefColumn4 = "A_COL4";
		public const string DefIconColumn = "A_ITEMICON";
        #region base diagram definition
        /// <summary>
        /// Written as the Name attribute only when non-empty.
        /// </summary>
        string name = "";

		/// <summary>
		/// AQL-Query
		/// </summary>
		string query = "";
                     
        /// <summary>
        /// Only stored, exposed and round-tripped through XML in this class.
        /// </summary>
        bool bUseMandates = true;

        Color areaBackColor = Color.AntiqueWhite;
        int areaMargin = 20; // increases area size to both sides

        /// <summary>
        /// Slice replaces any value outside 1 to 10 with 2 for its own calculation, leaving this
        /// field unchanged.
        /// </summary>
        int rows = 2;

        Color nodeBackColor = Color.LightBlue;
        Color nodeTextColor = Color.Black;
        Color nodeBorderColor = Color.Gray;
        int nodeRadius = 6;
        /// <summary>
        /// Node size in pixels; Slice uses width and height, together with the spacing fields
        /// below, to fit whole nodes on a page.
        /// </summary>
        int nodeWidth = 200;
        int nodeHeight = 100;

        /// <summary>
        /// Gaps between neighbouring nodes; Slice also caps the page margin at half of each gap.
        /// </summary>
        int nodeSpaceVert = 20;
        int nodeSpaceHorz = 50;
        protected bool bShowLegend = true;
        protected bool bShowClassIcon = true;
        protected bool bShadow = true;
        #endregion
        #region query and column definitions
        /// <summary>
        /// An empty string means "use the default column name" in GetColumnName, and the matching
        /// XML attribute is then not written.
        /// </summary>
        string imageColumn = "";
		string stereotypeColumn = "";
		string backColorColumn = "";
		string foreColorColumn = "";
		string borderColorColumn = "";
        string viewColumn = "";
        string legendColumn = "";
		string column1 = "";
		string column2 = "";
		string column3 = "";
		string column4 = "";

        /// <summary>
        /// Query to get diagram content
        /// </summary>
        public String NativeQuery
        {
            // NativeQuery, AQLQuery and Query all read and write this same field, so setting any
            // one of them changes what the other two return.
            get { return query; }
            set { query = value; }
        }
        /// <summary>
        /// Obsoleted: Query to get diagram content
        /// </summary>
        public String AQLQuery
        {
            get { return query; }
            set { query = value; }
        }
        /// <summary>
        /// Preferred property name for Native/AQL Query
        /// </summary>
        public String Query
        {
            get { return query; }
            set { query = value; }
        }

        #endregion
        #region QueryDrivenDiagram

        public bool ShowClassIcon
        {
            get { return bShowClassIcon; }
            set { bShowClassIcon = value; }
        }

        public bool Shadow
        {
            get { return bShadow; }
            set { bShadow = value; }
        }

        public int AreaMargin
        {
            get { return areaMargin; }
            set { areaMargin = value; }
        }

        public Color AreaBackColor
        {
            get { return areaBackColor; }
            set { areaBackColor = value; }
        }

        public int Rows
        {
            get { return rows; }
            set { rows = value; }
        }

        public int NodeWidth
        {
            get { return nodeWidth; }
            set { nodeWidth = value; }
        }

        public int NodeHeight
        {
            get { return nodeHeight; }
            set { nodeHeight = value; }
        }

        public int NodeRadius
        {
            get { return nodeRadius; }
            set { nodeRadius = value; }
        }

        public int NodeSpaceVert
        {
            get { return nodeSpaceVert; }
            set { nodeSpaceVert = value; }
        }

        public int NodeSpaceHorz
        {
            get { return nodeSpaceHorz; }
            set { nodeSpaceHorz = value; }
        }

		public string StereotypeColumn
		{
			get { return stereotypeColumn; }
			set { stereotypeColumn = value; }
		}
        
		public string Column1
        {
            get { return column1; }
            set { column1 = value; }
        }

        public string Column2
        {
            get { return column2; }
            set { column2 = value; }
        }
		
        public string Column3
        {
            get { return column3; }
            set { column3 = value; }
        }

        public string Column4
        {
            get { return column4; }
            set { column4 = value; }
        }

        public string ImageColumn
        {
            get { return imageColumn; }
            set { imageColumn = value; }
        }
		
		public string BackColorColumn
		{
			get { return backColorColumn; }
			set { backColorColumn = value; }
		}
		
		public string ForeColorColumn
		{
			get { return foreColorColumn; }
			set { foreColorColumn = value; }
		}
		
		public string BorderColorColumn
		{
			get { return borderColorColumn; }
			set { borderColorColumn = value; }
		}

		public string LegendColumn
		{
			get { return legendColumn; }
			set { legendColumn = value; }
		}
        
		public string ViewColumn
		{
			get { return viewColumn; }
			set { viewColumn = value; }
		}
        #endregion

        /// <summary>
        /// Name/tilte of the diagram
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

		/// <summary>
		/// Define wether Diagram is set and defined
		/// </summary>
		public bool Initialized
		{
			// Read-only from outside; only ReadXml(string) sets it.
			get { return bInitialized; }
		}

        public bool UseMandates
        {
            get { return bUseMandates; }
            set { bUseMandates = value; }
        }

        public bool ShowLegend
        {
            get { return bShowLegend; }
            set { bShowLegend = value; }
        }

        public Color NodeBackColor
        {
            get { return nodeBackColor; }
            set { nodeBackColor = value; }
        }

        public Color NodeBorderColor
        {
            get { return nodeBorderColor; }
            set { nodeBorderColor = value; }
        }

        public Color NodeTextColor
        {
            get { return nodeTextColor; }
            set { nodeTextColor = value; }
        }

        /// <summary>
        /// Exact column name is returned or default name if no exact is defined
        /// </summary>
        /// <param name="aColumnType"></param>
        /// <returns></returns>
        public string GetColumnName(string aColumnType)
        {
            // Each branch checks for one default column name and returns the configured override,
            // or the default itself when the override is empty. Example: with column1 set to
            // "PRICE", GetColumnName("A_COL1") returns "PRICE"; with column1 empty it returns
            // "A_COL1". Any other value, including DefIconColumn, falls through to the empty
            // string at the end.
            if (aColumnType == DefImageColumn)
            {
                if (imageColumn != "")
                    return imageColumn;
                else
                    return DefImageColumn;
            }

            if (aColumnType == DefBackColorColumn)
            {
                if (backColorColumn != "")
                    return backColorColumn;
                else
                    return DefBackColorColumn;
            }

            if (aColumnType == DefForeColorColumn)
            {
                if (foreColorColumn != "")
                    return foreColorColumn;
                else
                    return DefForeColorColumn;
            }

            if (aColumnType == DefBorderColorColumn)
            {
                if (borderColorColumn != "")
                    return borderColorColumn;
                else
                    return DefBorderColorColumn;
            }

            if (aColumnType == DefViewColumn)
            {
                if (viewColumn != "")
                    return viewColumn;
                else
                    return DefViewColumn;
            }

            if (aColumnType == DefLegendColumn)
            {
                if (legendColumn != "")
                    return legendColumn;
                else
                    return DefLegendColumn;
            }
		
			if (aColumnType == DefStereotypeColumn)
			{
				if (stereotypeColumn != "")
					return stereotypeColumn;
				else
					return DefStereotypeColumn;
			}

            if (aColumnType == DefColumn1)
            {
                if (column1 != "")
                    return column1;
                else
                    return DefColumn1;
            }

            if (aColumnType == DefColumn2)
            {
                if (column2 != "")
                    return column2;
                else
                    return DefColumn2;
            }

            if (aColumnType == DefColumn3)
            {
                if (column3 != "")
                    return column3;
                else
                    return DefColumn3;
            }

            if (aColumnType == DefColumn4)
            {
                if (column4 != "")
                    return column4;
                else
                    return DefColumn4;
            }

            return "";
        }

		/// <summary>
		/// Marks the definition initialized before anything else, so even blank text counts as set.
		/// A null string throws at Trim; whitespace-only text returns with every field unchanged.
		/// </summary>
		public void ReadXml(string aStr)
		{
			bInitialized = true;

			if (aStr.Trim() == "")
				return;

			MemoryStream ms = null;
			StreamWriter sw = null;
			XmlTextReader reader = null;

			try
			{
				ms = new MemoryStream();
				sw = new StreamWriter(ms);
				// StreamWriter encodes the text into the memory stream; the flush and the rewind
				// to position 0 are needed so the reader sees all bytes from the start.
				sw.Write(aStr);
				sw.Flush();
				ms.Position = 0;
				reader = new XmlTextReader(ms);
				// With DTD processing prohibited, text that contains a DTD makes Read throw, and
				// the exception leaves this method after the finally block closes the streams.
				reader.DtdProcessing = DtdProcessing.Prohibit;
				reader.XmlResolver = null;

				while (reader.Read())
				{
					switch (reader.NodeType)
					{
						case XmlNodeType.Element: // The node is an element.
							{
								// Elements with other names are skipped; the matching one is
								// handed over while the reader is still on its start tag, which
								// ReadXml(XmlReader) expects.
								if (reader.Name == XMLTAG)
								{
									ReadXml(reader);
								}
								break;
							}

						// The first end tag seen here ends parsing, so only the first matching
						// element that comes before any end tag is read.
						case XmlNodeType.EndElement: //Displays the end of an element.
							return;
					}
				}
			}
			finally
			{
				if (ms != null)
					ms.Close();
				if (sw != null)
					sw.Close();
				if (reader != null)
					reader.Close();
			}
		}

		/// <summary>
		/// Expects the reader positioned on the start tag of the definition element. Unknown
		/// attributes are ignored. Any value that fails to parse is logged at debug level and the
		/// field keeps its previous value, so a bad attribute never stops the rest from loading.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			{
				for (int nI = 0; nI < reader.AttributeCount; nI++)
				{
					reader.MoveToAttribute(nI);

					if (reader.Name == "Name")
					{
						name = reader.Value;
					}
					else if (reader.Name == "UseMandates")
					{
						try
						{
							bUseMandates = XmlConvert.ToBoolean(reader.Value);
						}
						catch (Exception x)
						{
							LogHelper.WriteDebug(LogSubjects.General, x.Message, x);
						}
					}
					else if (reader.Name == "ShowLegend")
					{
						try
						{
							bShowLegend = XmlConvert.ToBoolean(reader.Value);
						}
						catch (Exception x)
						{
							LogHelper.WriteDebug(LogSubjects.General, x.Message, x);
						}
					}
					else if (reader.Name == "AreaBackColor")
					{
						try
						{
							// FromHtml accepts both "#RRGGBB" values and colour names, matching
							// what ColorTranslator.ToHtml writes.
							areaBackColor = ColorTranslator.FromHtml(reader.Value);
						}
						catch (Exception x)
						{
							LogHelper.WriteDebug(LogSubjects.General, x.Message, x);
						}
					}
                    else if (reader.Name == "AreaMargin")
                    {
                        try
                        {
                            areaMargin = XmlConvert.ToInt32(reader.Value);
                        }
                        catch (Exception x)
                        {
                            LogHelper.WriteDebug(LogSubjects.General, x.Message, x);
                        }
                    }
                    else if (reader.Name == "Rows")
                    {
                        try
                        {
                            rows = XmlConvert.ToInt32(reader.Value);
                        }
                        catch (Exception x)
                        {
                            LogHelper.WriteDebug(LogSubjects.General, x.Message, x);
                        }
                    }
                    else if (reader.Name == "NodeBackColor")
                    {
                        try
                        {
                            nodeBackColor = ColorTranslator.FromHtml(reader.Value);
                        }
                        catch (Exception x)
                        {
                            LogHelper.WriteDebug(LogSubjects.General, x.Message, x);
                        }
                    }
                    else if (reader.Name == "NodeTextColor")
                    {
                        try
                        {
                            nodeTextColor = ColorTranslator.FromHtml(reader.Value);
                        }
                        catch (Exception x)
                        {
                            LogHelper.WriteDebug(LogSubjects.General, x.Message, x);
                        }
                    }
                    else if (reader.Name == "NodeBorderColor")
                    {
                        try
                        {
                            nodeBorderColor = ColorTranslator.FromHtml(reader.Value);
                        }
                        catch (Exception x)
                        {
                            LogHelper.WriteDebug(LogSubjects.General, x.Message, x);
                        }
                    }
                    else if (reader.Name == "NodeWidth")
                    {
                        try
                        {
                            nodeWidth = XmlConvert.ToInt32(reader.Value);
                        }
                        catch (Exception x)
                        {
                            LogHelper.WriteDebug(LogSubjects.General, x.Message, x);
                        }
                    }
                    else if (reader.Name == "NodeHeight")
                    {
                        try
                        {
                            nodeHeight = XmlConvert.ToInt32(reader.Value);
                        }
                        catch (Exception x)
                        {
                            LogHelper.WriteDebug(LogSubjects.General, x.Message, x);
                        }
                    }
					else if (reader.Name == "NodeSpaceVert")
					{
						try
						{
							nodeSpaceVert = XmlConvert.ToInt32(reader.Value);
						}
						catch (Exception x)
						{
							LogHelper.WriteDebug(LogSubjects.General, x.Message, x);
						}
					}
					else if (reader.Name == "NodeSpaceHorz")
					{
						try
						{
							nodeSpaceHorz = XmlConvert.ToInt32(reader.Value);
						}
						catch (Exception x)
						{
							LogHelper.WriteDebug(LogSubjects.General, x.Message, x);
						}
					}
                    else if (reader.Name == "NodeRadius")
                    {
                        try
                        {
                            nodeRadius = XmlConvert.ToInt32(reader.Value);
                        }
                        catch (Exception x)
                        {
                            LogHelper.WriteDebug(LogSubjects.General, x.Message, x);
                        }
                    }

					// Columns
					else if (reader.Name == "IMAGECOL")
						imageColumn = reader.Value;
					
					else if (reader.Name == "STEREOTYPECOL")
						stereotypeColumn = reader.Value;
					
					else if (reader.Name == "BACKCOLORCOL")
						backColorColumn = reader.Value;
					
					else if (reader.Name == "FORECOLORCOL")
						foreColorColumn = reader.Value;
					
					else if (reader.Name == "BORDERCOLORCOL")
						borderColorColumn = reader.Value;
					
					else if (reader.Name == "COL1")
						column1 = reader.Value;

					else if (reader.Name == "COL2")
						column2 = reader.Value;
					
					else if (reader.Name == "COL3")
						column3 = reader.Value;
					
					else if (reader.Name == "COL4")
						column4 = reader.Value;
                    else if (reader.Name == "VIEWCOL")
                        viewColumn = reader.Value;
                    else if (reader.Name == "LEGENDCOL")
                        legendColumn = reader.Value;
					else if (reader.Name == "ShowClassIcon")
					{
						try
						{
							bShowClassIcon = XmlConvert.ToBoolean(reader.Value);
						}
						catch (Exception x)
						{
							LogHelper.WriteDebug(LogSubjects.General, x.Message, x);
						}
					}
                    else if (reader.Name == "Shadow")
                    {
                        try
                        {
                            bShadow = XmlConvert.ToBoolean(reader.Value);
                        }
                        catch (Exception x)
                        {
                            LogHelper.WriteDebug(LogSubjects.General, x.Message, x);
                        }
                    }
				}

				// The attribute loop leaves the reader on the last attribute; IsEmptyElement and
				// Read must start from the element node itself.
				reader.MoveToElement(); // position reader at the node element

				// A self-closing element has no content, so the query keeps whatever value it
				// already had.
				if (reader.IsEmptyElement)
					return; // empty element -> nothing to read

				while (reader.Read())
				{
					switch (reader.NodeType)
					{
						// If several CDATA sections appear, the last one wins; plain text nodes
						// are ignored, so the query must be in CDATA to be read.
						case XmlNodeType.CDATA:
							query = reader.Value;
							break;
						// Returns at the first end tag, which is normally the element's own
						// closing tag; the outer ReadXml(string) loop then continues from there.
						case XmlNodeType.EndElement: //Displays the end of an element.
							return;
					}
				}
			}
		}

		/// <summary>The definition as the XML text that ReadXml(string) reads back (the control's XmlDef).</summary>
		public string WriteXml()
		{
			// Builds the XML in a string buffer, with no byte stream in between, unlike
			// GetDefAsString.
			StringWriter text = new StringWriter();
			AlfaXmlWriter writer = new AlfaXmlWriter(text);
			WriteXml(writer);
			writer.Flush();
			return text.ToString();
		}

		/// <summary>
		/// Writes exactly one element named XMLTAG. Layout values are always written. Name and the
		/// column overrides are written only when non-empty, so reading back into an existing
		/// instance leaves those fields as they were when an attribute is absent.
		/// </summary>
		public void WriteXml(AlfaXmlWriter writer)
		{
			writer.WriteStartElement(XMLTAG);

			if (!String.IsNullOrEmpty(name))				
				writer.WriteAttributeString("Name", name);
            
            // Colours go out through ToHtml so that FromHtml in ReadXml can turn them back into
            // the same colour.
            writer.WriteAttributeString("AreaBackColor", ColorTranslator.ToHtml(areaBackColor));

            writer.WriteAttributeString("UseMandates", XmlConvert.ToString(bUseMandates));
            
            writer.WriteAttributeString("ShowLegend", XmlConvert.ToString(bShowLegend));

            writer.WriteAttributeString("AreaMargin", XmlConvert.ToString(areaMargin));
            
            writer.WriteAttributeString("Rows", XmlConvert.ToString(rows));
            
            writer.WriteAttributeString("NodeBackColor", ColorTranslator.ToHtml(nodeBackColor));
            
            writer.WriteAttributeString("NodeTextColor", ColorTranslator.ToHtml(nodeTextColor));
            
            writer.WriteAttributeString("NodeBorderColor", ColorTranslator.ToHtml(nodeBorderColor));
            
            writer.WriteAttributeString("NodeWidth", XmlConvert.ToString(nodeWidth));
            
            writer.WriteAttributeString("NodeHeight", XmlConvert.ToString(nodeHeight));
            
			writer.WriteAttributeString("NodeSpaceVert", XmlConvert.ToString(nodeSpaceVert));
			
			writer.WriteAttributeString("NodeSpaceHorz", XmlConvert.ToString(nodeSpaceHorz));
			
			writer.WriteAttributeString("NodeRadius", XmlConvert.ToString(nodeRadius));

			// Columns
			if (imageColumn != "")
				writer.WriteAttributeString("IMAGECOL", imageColumn);
			
			if (stereotypeColumn != "")
				writer.WriteAttributeString("STEREOTYPECOL", stereotypeColumn);
			
			if (backColorColumn != "")
				writer.WriteAttributeString("BACKCOLORCOL", backColorColumn);
			
			if (foreColorColumn != "")
				writer.WriteAttributeString("FORECOLORCOL", foreColorColumn);
			
			if (borderColorColumn != "")
				writer.WriteAttributeString("BORDERCOLORCOL", borderColorColumn);
			
			if (column1 != "")
				writer.WriteAttributeString("COL1", column1);

			if (column2 != "")
				writer.WriteAttributeString("COL2", column2);
			
			if (column3 != "")
				writer.WriteAttributeString("COL3", column3);
			
			if (column4 != "")
				writer.WriteAttributeString("COL4", column4);

            if (viewColumn != "")
                writer.WriteAttributeString("VIEWCOL", viewColumn);

            if (legendColumn != "")
                writer.WriteAttributeString("LEGENDCOL", legendColumn);

			writer.WriteAttributeString("ShowClassIcon", XmlConvert.ToString(bShowClassIcon));

            writer.WriteAttributeString("Shadow", XmlConvert.ToString(bShadow));

			// An empty query produces no CDATA section, and ReadXml then leaves the query field
			// unchanged.
			if (!String.IsNullOrEmpty(query))
				writer.WriteCData(query);

			writer.WriteEndElement();
		}

		/// <summary>
		/// Writes the definition as UTF-8 into a memory stream and decodes it back into a string;
		/// the flush and the rewind to position 0 must both come before reading, or the result is
		/// truncated or empty.
		/// </summary>
		public string GetDefAsString()
		{
			MemoryStream ms = null;

			try
			{
				ms = new MemoryStream();
                
				AlfaXmlWriter writer = new AlfaXmlWriter(ms, System.Text.Encoding.UTF8);
                
				WriteXml(writer);
                
				writer.Flush();
				ms.Position = 0;

				return new StreamReader(ms, System.Text.Encoding.UTF8).ReadToEnd();
			}

			finally
			{
				if (ms != null)
					ms.Close();
			}
		}


        /// <summary>
        /// Splits the full diagram into page-sized rectangles in pixels. The grid has rows rows and
        /// enough columns for every data set item. With bFitToOneSlice the whole grid becomes one
        /// slice; otherwise each slice holds as many whole nodes as fit on aPageSizePixels.
        /// </summary>
        internal SlicingResult Slice(AlfaPresentationDataSet poDataSet, Size aPageSizePixels, bool bFitToOneSlice)
        {
            SlicingResult oResult = new SlicingResult();

            // Copied into locals that the lazy GetSlices iterator captures.
            var am = this.AreaMargin;
            var dy = this.NodeSpaceVert;
            var dx = this.NodeSpaceHorz;

            // Shadows the rows field; the range clamp applies only here.
            int rows = this.Rows;
            if (rows < 1 || rows > 10)
                rows = 2;

            // Ceiling division gives enough columns for every item. Example: 7 items in 2 rows
            // gives ceil(3.5) = 4 columns.
            int cols = (int)Math.Ceiling((poDataSet.DataSet.Count * 1F) / (rows * 1F));


            // The page margin is the area margin capped at half the node spacing. With the
            // defaults (margin 20, horizontal gap 50, vertical gap 20) this is 20 horizontally and
            // 10 vertically.
            Size aMargin = new Size(Math.Min(am, dx / 2), Math.Min(am, dy / 2));

            // Counts how many whole nodes fit on a page, per axis. Adding one spacing to the
            // available size accounts for n nodes having only n-1 gaps. Example: width 1000,
            // margin 20, spacing 50, node 200: (1000 - 40 + 50) / 250 = 4 columns. A page smaller
            // than one node gives 0 here, which makes the divisions below throw unless fitting to
            // one slice.
            Size aPageSize = new Size((aPageSizePixels.Width - aMargin.Width * 2 + dx) / (this.NodeWidth + dx), (aPageSizePixels.Height - aMargin.Height * 2 + dy) / (this.NodeHeight + dy));
            
            // Ceiling division of grid columns by columns per page. Example: 9 columns at 4 per
            // page gives 9 / 4 = 2, and the remainder 1 raises it to 3 slices.
            int nHorizontalSlicesCount = bFitToOneSlice ? 1 : cols / aPageSize.Width;
            if (!bFitToOneSlice && cols % aPageSize.Width != 0)
                nHorizontalSlicesCount++;

            int nVerticalSlicesCount = bFitToOneSlice ? 1 : rows / aPageSize.Height;
            if (!bFitToOneSlice && rows % aPageSize.Height != 0)
                nVerticalSlicesCount++;

            // When fitting, the page size in nodes becomes the whole grid, so the single slice
            // spans every column and row.
            if (bFitToOneSlice)
            {
                nHorizontalSlicesCount = 1;
                nVerticalSlicesCount = 1;
                aPageSize = new Size(cols, rows);
            }

            // The number of yielded slices equals HorSlicesCount times VertSlicesCount.
            oResult.HorSlicesCount = nHorizontalSlicesCount;
            oResult.VertSlicesCount = nVerticalSlicesCount;

            // Local iterator: nothing runs until Slices is enumerated, and NodeWidth and
            // NodeHeight are read from this instance at that time, so changing them after Slice
            // returns changes the rectangles. The horizontal loop is outer, so all vertical slices
            // of one page column come before the next column. Numbers start at 1 on every
            // enumeration.
            IEnumerable<Tuple<Rectangle, int>> GetSlices()
            {
                int sliceNumber = 0;

                for (int horSlice = 0; horSlice < nHorizontalSlicesCount; horSlice++)
                {
                    // Set x pos of the slice
                    for (int verSlice = 0; verSlice < nVerticalSlicesCount; verSlice++)
                    {
                        // Create slice
                        // Pos
                        Point posSlice = new Point();
                        // set x pos of the slice
                        posSlice.X = am + this.NodeWidth * (aPageSize.Width * horSlice) + dx * (aPageSize.Width * horSlice);
                        // set y pos of the slice
                        posSlice.Y = am + this.NodeHeight * (aPageSize.Height * verSlice) + dy * (aPageSize.Height * verSlice);
                        // Size
                        Size sliceSize = new Size();
                        // n nodes across a slice have n-1 gaps. Example: 4 nodes of width 200 with
                        // gap 50 give 4 * 200 + 3 * 50 = 950 pixels.
                        int nSliceWidth = this.NodeWidth * aPageSize.Width + dx * ((aPageSize.Width ) - 1);
                        sliceSize.Width = nSliceWidth;
                        int nSliceHeight = this.NodeHeight * aPageSize.Height + dy * ((aPageSize.Height ) -1);
                        sliceSize.Height = nSliceHeight;

                        // The rectangle grows by the capped margin on every side. Example:
                        // horizontal slice 1 with area margin 20, node width 200, gap 50 and 4
                        // nodes per page starts at 20 + 1000 = 1020, so X is 1020 - 20 = 1000 and
                        // width is 950 + 40 = 990.
                        Rectangle aRectangle = new Rectangle(posSlice.X - aMargin.Width, posSlice.Y - aMargin.Height, sliceSize.Width + aMargin.Width * 2, sliceSize.Height + aMargin.Height * 2);

                        sliceNumber++;
                        // Set slice to the rectangle
                        yield return new Tuple<Rectangle, int>(aRectangle, sliceNumber);
                    }
                }
            }

            // Stores the iterator itself, not a list; each enumeration recomputes the rectangles.
            oResult.Slices = GetSlices();

            return oResult;
        }
        /// <summary>
        /// Result of Slice: the slice counts per axis and a lazily computed sequence of (rectangle,
        /// slice number) pairs.
        /// </summary>
        internal class SlicingResult
        {
            internal int HorSlicesCount { get; set; }
            internal int VertSlicesCount { get; set; }
            internal IEnumerable<Tuple<Rectangle, int>> Slices { get; set; }
        }
    }
}
