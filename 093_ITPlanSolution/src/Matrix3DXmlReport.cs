/*
 * Builds a 3D matrix report as an XML string. Matrix3DXmlReport runs three queries through
 * CustomReportExecutor: one for the X axis, one for the Y axis and one for the content rows. It
 * passes the three data sets to Matrix3DXmlGenerator. The generator groups the content rows by
 * their X and Y object references. It then writes one Cell element for each axis pair, and each
 * Cell holds Item elements placed on a small grid inside the cell. Query strings and generator
 * column names must be set before Execute or GetXml is called, since both read the fields
 * directly.
 */
using System;
using System.Collections;
using System.Text;

using System.Drawing;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// Holds the three query texts and turns them into a report through the generator.
    /// </summary>
    public class Matrix3DXmlReport
    {
        /// <summary>
        /// Context whose ModelSource feeds the query executor on every Execute call.
        /// </summary>
        private IAlfaContext cntx;
        
        private string xQuery = "";
        private string yQuery = "";
        private string contentQuery = "";

        public Matrix3DXmlReport(IAlfaContext aCntx)
        {
            cntx = aCntx;
        }

        public string XQuery { get { return xQuery; } set { xQuery = value; } }
        public string YQuery { get { return yQuery; } set { yQuery = value; } }
        public string ContentQuery { get { return contentQuery; } set { contentQuery = value; } }

        /// <summary>
        /// Runs all three queries with the same presentation object and base reference, and with an
        /// empty second reference. The generator is left with its default column names, so the
        /// content query must expose XObject, YObject and Name columns for cells to fill.
        /// </summary>
        public string Execute(AlfaPresentationObject aPO, AlfaReference aBaseRef)
        {
            CustomReportExecutor ce = new CustomReportExecutor(cntx.ModelSource);
            AlfaDataSet dsX = ce.ExecuteQuery(aPO, xQuery, "", aBaseRef, AlfaReference.Empty);
            AlfaDataSet dsY = ce.ExecuteQuery(aPO, yQuery, "", aBaseRef, AlfaReference.Empty);
            AlfaDataSet dsContent = ce.ExecuteQuery(aPO, contentQuery, "", aBaseRef, AlfaReference.Empty);

            Matrix3DXmlGenerator xg3d = new Matrix3DXmlGenerator(dsX, dsY, dsContent);
            return xg3d.GetXml();
        }
    }

    /// <summary>
    /// Writes the Matrix3D XML from an X data set, a Y data set and a content data set, using the
    /// configurable column names below.
    /// </summary>
    public class Matrix3DXmlGenerator
    {
        public const string XMLTAG = "Matrix3D";
        public const string CELL_XMLTAG = "Cell";
        public const string ITEM_XMLTAG = "Item";
        public const string ATTR_XMLTAG = "Attr";

        private AlfaDataSet dsX;
        private AlfaDataSet dsY;
        private AlfaDataSet dsContent;

        private string caption = "3D Matrix";
        private Color bgColor = Color.White;
        private Color gridColor = Color.Gray;
        private string xName = "Name";
        private string yName = "Name";
        private string contentName = "Name";
        /// <summary>
        /// Comma-separated list of content columns to emit as Attr children of each Item.
        /// </summary>
        private string contentAttrs = "Name";

        /// <summary>
        /// Content columns whose references must match an X row and a Y row for the content row to
        /// land in that cell.
        /// </summary>
        private string contentX = "XObject";
        private string contentY = "YObject";
        private string contentHeight = "Height";


        /// <summary>
        /// Side length of the in-cell item grid, so a cell shows at most cellSize * cellSize items
        /// (25 with the default of 5).
        /// </summary>
        int cellSize = 5;
        /// <summary>
        /// Upper limit on both the number of columns taken from dsX and the number of rows taken
        /// from dsY.
        /// </summary>
        int gridSize = 10;


        public Matrix3DXmlGenerator(AlfaDataSet x, AlfaDataSet y, AlfaDataSet aContent)
        {
            dsX = x;
            dsY = y;
            dsContent = aContent;
        }

        #region Properties

        public string XName { get { return xName; } set { xName = value; } }

        public string YName { get { return yName; } set { yName = value; } }

        public string ContentName { get { return contentName; } set { contentName = value; } }

        public string ContentAttributes { get { return contentAttrs; } set { contentAttrs = value; } }

        public string ContentX { get { return contentX; } set { contentX = value; } }

        public string ContentY { get { return contentY; } set { contentY = value; } }

        public string ContentHeight { get { return contentHeight; } set { contentHeight = value; } }

        #endregion

        #region EXECUTE

        /// <summary>
        /// Writes into a memory stream, flushes the writer, rewinds the stream and reads it back as
        /// UTF-8 text. The finally block closes the stream even if writing throws.
        /// </summary>
        public string GetXml()
        {
            MemoryStream stream = null;
            try
            {
                stream = new MemoryStream();
                AlfaXmlWriter xmlWriter =
                    new AlfaXmlWriter(stream, Encoding.UTF8);
                WriteXml(xmlWriter);
                xmlWriter.Flush();
                // Without rewinding, ReadToEnd would start at the end of the written data and
                // return nothing.
                stream.Position = 0;
                StreamReader streamReader =
                    new StreamReader(stream, Encoding.UTF8);
                return streamReader.ReadToEnd();
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }
        }

        /// <summary>
        /// Writes a complete document, so the writer must be positioned before any content.
        /// </summary>
        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            // Maps the key "xRef_yRef" to the list of content row indices for that pair. Rows
            // sharing a pair keep their data set order.
            Hashtable cells = new Hashtable();
            for (int ind = 0; ind < dsContent.Count; ind++)
            {
                string st = dsContent.GetReference(ind, contentX) + "_" + dsContent.GetReference(ind, contentY);
                AlfaIntArray ai = (AlfaIntArray)cells[st];
                if (ai == null)
                {
                    ai = new AlfaIntArray();
                    cells[st] = ai;
                }
                ai.Add(ind);
            }

            xmlWriter.WriteStartDocument();
            xmlWriter.WriteStartElement(XMLTAG);

            xmlWriter.WriteAttributeString("Caption", caption);
            xmlWriter.WriteAttributeString("BColor", ColorTranslator.ToHtml(bgColor));
            xmlWriter.WriteAttributeString("GridColor", ColorTranslator.ToHtml(gridColor));
            xmlWriter.WriteAttributeString("GridSize", XmlConvert.ToString(gridSize));
            xmlWriter.WriteAttributeString("CellSize", XmlConvert.ToString(cellSize));

            // With the default "Name" this yields a single attribute. An entry that names no
            // column still goes through GetValue and is written only if a value comes back.
            AlfaStrArray attrs = new AlfaStrArray(contentAttrs, ',');

            // With 15 X rows and gridSize 10, only the first 10 become columns; extra content for
            // the dropped rows is never written.
            int cols = Math.Min(dsX.Count, gridSize);
            for (int ic = 0; ic < cols; ic++)
            {
                AlfaReference refc = dsX[ic].Reference;
                string nameC = dsX.GetString(ic, xName);
                int rows = Math.Min(dsY.Count, gridSize);
                for (int ir = 0; ir < rows; ir++)
                {
                    AlfaReference refr = dsY[ir].Reference;
                    string nameR = dsY.GetString(ir, yName);

                    xmlWriter.WriteStartElement(CELL_XMLTAG);
                    xmlWriter.WriteAttributeString("ID", refc+"_"+refr);
                    xmlWriter.WriteAttributeString("Name", nameC + "/" + nameR);
                    xmlWriter.WriteAttributeString("X", XmlConvert.ToString(ic));
                    xmlWriter.WriteAttributeString("Y", XmlConvert.ToString(ir));

                    string st = refc+"_"+refr;
                    AlfaIntArray content = (AlfaIntArray)cells[st];
                    // Pairs with no content still get an empty Cell element, so the grid is always
                    // complete up to its limits.
                    if (content == null)
                    {
                        xmlWriter.WriteEndElement();
                        continue;
                    }

                    int sortedInd = 0; //for sorting
                    int spc = 0; //for additional metrics
                    for (int contInd = 0; contInd < content.Count; contInd++)
                    {
                        // Fills the in-cell grid row by row. With cellSize 5, items 0–4 get X 0–4
                        // and Y 0, and item 5 resets X to 0 with Y 1. When the 26th item would
                        // need Y 5, the loop stops and the remaining items are left out.
                        if (sortedInd >= cellSize)
                        {
                            sortedInd = 0;
                            spc++;
                            if (spc >= cellSize) break;
                        }

                        int rowInd = content[contInd];
                        xmlWriter.WriteStartElement(ITEM_XMLTAG);
                        xmlWriter.WriteAttributeString("ID", dsContent[rowInd].Reference.ToString());
                        xmlWriter.WriteAttributeString("Name", dsContent.GetString(rowInd, contentName));
                        xmlWriter.WriteAttributeString("Category", dsContent[rowInd].Category);
                        xmlWriter.WriteAttributeString("X", XmlConvert.ToString(sortedInd));
                        xmlWriter.WriteAttributeString("Y", XmlConvert.ToString(spc));

                        // Uses the row's background color when row info exists; otherwise the item
                        // is written with the color name "Blue".
                        if (dsContent[rowInd].RowInfo != null)
                        {
                            xmlWriter.WriteAttributeString("Color",
                                                       ColorTranslator.ToHtml((dsContent[rowInd].RowInfo).BgColor));
                        }
                        else
                        {
                            xmlWriter.WriteAttributeString("Color", "Blue");
                        }

                        int hci = dsContent.GetColIndex(contentHeight);
                        if (hci != -1) dsContent.GetReal(rowInd, contentHeight);
                        xmlWriter.WriteAttributeString("Height", XmlConvert.ToString(ir + 1));
                        sortedInd++;

                        for (int attrInd = 0; attrInd < attrs.Count; attrInd++)
                        {
                            AlfaValue av = dsContent.GetValue(rowInd, attrs[attrInd]);
                            // Null or empty values produce no Attr element, so Items can differ in
                            // how many attributes they carry.
                            if (!AlfaValue.IsNullOrEmpty(av))
                            {
                                xmlWriter.WriteStartElement(ATTR_XMLTAG);
                                xmlWriter.WriteAttributeString("Name", attrs[attrInd]);
                                xmlWriter.WriteAttributeString("Value", av.ToString());
                                xmlWriter.WriteEndElement();
                            }
                        }                        
                        xmlWriter.WriteEndElement();
                    }

                    xmlWriter.WriteEndElement();
                }
            }
            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndDocument();
        }


        #endregion
    }
}
