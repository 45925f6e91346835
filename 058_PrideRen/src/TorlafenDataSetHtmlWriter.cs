/*
 * Renders an AlfaDataSet as an HTML table into a file, a caller's TextWriter or a returned string.
 * The file and string entry points lead into WriteHtml(TextWriter, ...) or WriteHtmlWithSummary.
 * When ExportType is Html, these write the head with CSS from GetDataSetHeader and an optional
 * header fragment, then call WriteTable, and finally EndDocument for the footer and closing tags.
 * StartDocument writes the same opening on its own and returns the writer open, for the caller to
 * fill and finish with EndDocument. WriteTable builds a multi-level header through recursive
 * CreateColumnHeaders, then formats each data cell from column, row and cell info, and records
 * icon sources in iconUrls.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Linq;
using System.Net;
using System.Drawing;

using AlfaCore;
using QuanoLix;


//--------------------------------------------------------------------------
namespace PrideRen
{
	//--------------------------------------------------------------------------
	public class AlfaDataSetHtmlWriter
	{
		//--------------------------------------
		public string Caption {get {return caption;} set{caption = value;}}

		//--------------------------------------
		public string SubCaption {get {return subCaption;} set{subCaption = value;}}
		
		/// <summary>
		/// Icon sources written into image cells. StartDocument and the file-writing WriteHtml
		/// clear it, but GetHtml and GetHtmlWithSummary do not, so repeated string renders keep
		/// adding to it.
		/// </summary>
		AlfaStrArray iconUrls = new QuanoLix.AlfaStrArray();
		string imagesPath = "";
		/// <summary>
		/// An empty caption and an empty subcaption together suppress the DS_Caption paragraph that
		/// WriteHtml writes.
		/// </summary>
		string caption = "";
		string subCaption = "";

		/// <summary>
		/// Gives the view manager for header, footer and CSS fragments. StartDocument and
		/// WriteHtmlWithSummary use it without a null check when ExportType is Html, so they need
		/// it set.
		/// </summary>
		private AlfaModelSource ms;
		/// <summary>
		/// Only ExportType is read from it. With Html the full page shell is written; with any
		/// other type only the table and any summary markup are written.
		/// </summary>
		private PORenderSettings renderSettings;

		//--------------------------------------
		public AlfaDataSetHtmlWriter(AlfaModelSource aMS, PORenderSettings aRenderSettings) 
		{
			ms = aMS;
			renderSettings = aRenderSettings;
			// Starts from the runtime small-icons path. The ImagesPath setter rewrites a new value
			// with forward slashes, so a\b becomes a/b.
			imagesPath = AlfaRunTimeEnv.SmallIconsPath;
		}

		//--------------------------------------
		public AlfaStrArray IconUrls {get {return iconUrls;}}

		//--------------------------------------
		public string ImagesPath {get {return imagesPath;} set {imagesPath = value.Replace("\\","/");}}

		//--------------------------------------
		public TextWriter StartDocument(string aFileName)
		{
			// Drops icons from earlier renders, so that IconUrls reflects only this document.
			iconUrls.Clear();
			StreamWriter wr = null;
			FileInfo fi = new FileInfo(aFileName);
			// FileInfo.Create creates or overwrites the file. The writer is returned open, and the
			// caller must finish with EndDocument and close it.
			wr = new StreamWriter(fi.Create(), Encoding.UTF8);
			if(renderSettings.ExportType == AlfaExportType.Html)
			{
				wr.WriteLine("<html>");
				wr.WriteLine("<head>");
				wr.WriteLine("<title>Briritor Export</title>");
				wr.WriteLine(GetDataSetHeader(ms));
				wr.WriteLine("</head>");
				wr.WriteLine("");
				wr.WriteLine("<body leftmargin=\"0\" topmargin=\"0\" rightmargin=\"0\" bottommargin=\"0\">");
				// Optional header markup from the view manager is written verbatim after <body>; a
				// missing or empty definition is skipped.
				QuanoLix.AlfaXmlObject xmlObj = ms.ViewManager.GetXmlObjectDef("HtmlExportHeader");
				if(xmlObj != null && xmlObj.XmlDef != "" )
				{
					wr.WriteLine(xmlObj.XmlDef);
				}
			}
			// No table has been written yet; the caller is expected to call WriteTable and then
			// EndDocument on this writer.
			return wr;
		}

		//--------------------------------------
		public void EndDocument(TextWriter wr)
		{
			// Closing tags are written only for Html export, matching the opening written by
			// StartDocument or the WriteHtml family.
			if(renderSettings.ExportType == AlfaExportType.Html)
			{
				// Without a model source the footer lookup is skipped, but body and html are still
				// closed.
				if(ms != null )
				{
					QuanoLix.AlfaXmlObject xmlObj = ms.ViewManager.GetXmlObjectDef("HtmlExportFooter");
					if(xmlObj != null && xmlObj.XmlDef != "" )
					{
						wr.WriteLine(xmlObj.XmlDef);
					}
				}
				wr.WriteLine("</body>");
				wr.WriteLine("</html>");
			}
		}

		//--------------------------------------
		public string GetHtml(AlfaDataSet ds)
		{
			// This local stream hides the ms field. WriteHtml reads the field, though, so the
			// model source still reaches GetDataSetHeader.
			MemoryStream ms = null;
			try
			{
				ms = new MemoryStream();
				StreamWriter wr = new StreamWriter(ms, Encoding.UTF8);
				WriteHtml(wr, ds);
				// Flush moves buffered text into the stream before rewinding; without it,
				// ReadToEnd would return a truncated or empty string.
				wr.Flush();
				// The stream must be rewound to the start so that the reader sees everything
				// written.
				ms.Position = 0;
				StreamReader rd = new StreamReader(ms, Encoding.UTF8);
				return rd.ReadToEnd();
			}
			finally
			{
				if( ms != null)
				{
					ms.Close();
				}
			}	
		}

		//--------------------------------------
		public string GetHtmlWithSummary(AlfaDataSet ds, string aSummaryStyle, string aSummary)
		{
			// Uses the same memory-stream round trip as GetHtml, but passes no legend and writes
			// the summary style and markup unencoded.
			MemoryStream ms = null;
			try
			{
				ms = new MemoryStream();
				StreamWriter wr = new StreamWriter(ms, Encoding.UTF8);
				WriteHtmlWithSummary(wr, ds, null, aSummaryStyle, aSummary);
				wr.Flush();
				ms.Position = 0;
				StreamReader rd = new StreamReader(ms, Encoding.UTF8);
				return rd.ReadToEnd();
			}
			finally
			{
				if( ms != null)
				{
					ms.Close();
				}
			}	
		}

		//--------------------------------------
		public void WriteHtml(string aFileName, AlfaDataSet aDataSet)
		{
			// Passes no legend and, through the next overload, no summary.
			WriteHtml(aFileName, aDataSet, null);
		}

		//--------------------------------------
		public void WriteHtml(string aFileName, AlfaDataSet aDataSet, AlfaPOLegend aLegend)
		{
			WriteHtml(aFileName, aDataSet, aLegend, null);
		}


		//--------------------------------------
		public void WriteHtml(string aFileName, AlfaDataSet aDataSet, AlfaPOLegend aLegend, AlfaViewSummary aViewSummary)
		{
			// Clears collected icons. The finally block closes the file even if rendering throws,
			// in which case the file is left partly written.
			iconUrls.Clear();
			StreamWriter wr = null;
			try
			{
				FileInfo fi = new FileInfo(aFileName);
				wr = new StreamWriter(fi.Create(), Encoding.UTF8);

				// A summary is used only when present and not empty. Its style goes into <head>
				// and its content goes before the table.
				if(aViewSummary != null && !aViewSummary.IsEmpty)
				{
					string aSummary = aViewSummary.GetSummaryContentForWebPrint();
					string aSummaryStyle = aViewSummary.GetSummaryStyleForWebPrint();
					WriteHtmlWithSummary(wr, aDataSet, aLegend, aSummaryStyle, aSummary);
				}
				else
				{
					WriteHtml(wr, aDataSet, aLegend);
				}
				wr.Flush();
			}
			finally
			{
				if(wr != null)
				{
					wr.Close();
				}
			}
		}
		
		//--------------------------------------
		public void WriteHtml(TextWriter wr, AlfaDataSet aDataSet)
		{
			// Passes no legend.
			WriteHtml(wr, aDataSet, null);
		}

		//--------------------------------------
		public void WriteHtml(TextWriter wr, AlfaDataSet aDataSet, AlfaPOLegend aLegend)
		{
			// The page shell and caption are written only for Html. Other export types get just
			// the table; EndDocument still runs but then writes nothing.
			if(renderSettings.ExportType == AlfaExportType.Html)
			{
				wr.WriteLine("<html>");
				wr.WriteLine("<head>");
				wr.WriteLine("<title>Briritor Export</title>");
				// Without a model source no CSS block is written, but the rest of the head still
				// is.
				if(ms != null )
				{
					wr.WriteLine(GetDataSetHeader(ms));
				}
				wr.WriteLine("</head>");
				wr.WriteLine("");
				// Unlike the body tag written by StartDocument and WriteHtmlWithSummary, this one
				// adds overflow:auto.
				wr.WriteLine("<body leftmargin=\"0\" topmargin=\"0\" rightmargin=\"0\" bottommargin=\"0\" style=\"overflow:auto;\">");
				if( ms != null )
				{
					QuanoLix.AlfaXmlObject xmlObj = ms.ViewManager.GetXmlObjectDef("HtmlExportHeader");
					if(xmlObj != null && xmlObj.XmlDef != "" )
					{
						wr.WriteLine(xmlObj.XmlDef);
					}
				}
				// Builds the paragraph from both captions, each HTML-encoded. Caption "A&B" with
				// subcaption "x" gives A&amp;B<br>x; a subcaption alone gives a paragraph that
				// starts with <br>.
				string str = "";
				if(this.caption != "" )
				{
					str = WebUtility.HtmlEncode(caption);
				}
				if(this.subCaption != "" )
				{
					str += "<br>" + WebUtility.HtmlEncode(subCaption);
				}
				if(str != "")
				{
					wr.WriteLine("<p class='DS_Caption'>" + str + "</p>");
				}
			}
			// Runs for every export type; EndDocument adds the footer and closing tags only for
			// Html.
			WriteTable(wr, aDataSet, aLegend);
			EndDocument(wr);
		}

		//--------------------------------------
		public void WriteHtmlWithSummary(TextWriter wr, AlfaDataSet aDataSet, AlfaPOLegend aLegend, string aSummaryStyle, string aSummary)
		{
			// Unlike WriteHtml, this writes no caption paragraph.
			if(renderSettings.ExportType == AlfaExportType.Html)
			{
				wr.WriteLine("<html>");
				wr.WriteLine("<head>");
				wr.WriteLine("<title>Briritor Export</title>");
				wr.WriteLine(GetDataSetHeader(ms));
				// The summary style is written raw inside <head>, after the dataset CSS.
				wr.Write(aSummaryStyle);
				wr.WriteLine("</head>");
				wr.WriteLine("");
				wr.WriteLine("<body leftmargin=\"0\" topmargin=\"0\" rightmargin=\"0\" bottommargin=\"0\">");
				QuanoLix.AlfaXmlObject xmlObj = ms.ViewManager.GetXmlObjectDef("HtmlExportHeader");
				if(xmlObj != null && xmlObj.XmlDef != "" )
				{
					wr.WriteLine(xmlObj.XmlDef);
				}
			}
			// The summary markup is written raw, ahead of the table, for every export type.
			wr.Write(aSummary);
			WriteTable(wr, aDataSet, aLegend);
			EndDocument(wr);
		}

		//--------------------------------------
		public void WriteTable(TextWriter wr, AlfaDataSet ds)
		{
			// Passes no legend.
			WriteTable(wr, ds, null);
		}

		//--------------------------------------
		public void WriteTable(TextWriter wr, AlfaDataSet ds, AlfaPOLegend legend)
		{
			// Writes nothing at all, not even the legend, when the dataset has no columns or its
			// column tree has no end columns.
			if((ds.Columns.Count == 0)||((ds.Info != null )&&( ds.Info.GetEndColumns().Count == 0)))
			{
				return;
			}
			// With a legend, the caption and the data table sit in the first cell of an outer
			// table, and the legend goes in a second row.
			if(legend != null)
			{
				wr.WriteLine("<table>");
				wr.WriteLine("<tr>");
				wr.WriteLine("<td>");
			}
			
			if(ds.Caption != "")
			{
				wr.WriteLine("<table cellpadding='0' cellspacing='0' id='_headertable' _contentid='_content0' class='DS_Caption'>");
				wr.WriteLine("<tr>");
				wr.WriteLine("<td class='DS_CaptionText'>" + WebUtility.HtmlEncode(ds.Caption) + "</td>");
				wr.WriteLine("</tr>");
				wr.WriteLine("</table>");
			}
			
			// Create lowest level columns.
			AlfaDataSetColInfoArray bottomCols = null;
			string maxHeight = "";
			if(ds.Info != null)
			{
				// Determine the bottom columns.
				bottomCols = new AlfaDataSetColInfoArray();
				// Bottom columns are the visible end columns with a non-negative ColIndex. Their
				// order defines the data cells of each row, and ColIndex selects the value from
				// row.Values.
				bottomCols.AddRange(ds.Info.GetEndColumns()
					.Cast<AlfaDataSetColInfo>()
					.Where(ci => ci.IsVisible && ci.ColIndex >= 0 )
					.ToArray());
				// A single bottom column with vertical caption text is enough to give the whole
				// table a fixed layout.
				for(int i = 0; i < bottomCols.Count; i++)
				{
					AlfaDataSetColInfo ci = (AlfaDataSetColInfo)bottomCols[i];
					if(ci.CaptionOrientation == TextOrientation.TopToBottom 
						|| ci.CaptionOrientation == TextOrientation.BottomToTop)
					{
						maxHeight = " style=\"table-layout:fixed;\"" ;
						break;
					}
				}
			}

			wr.WriteLine("<table cellpadding=\"4\" cellspacing=\"0\" id=\"_content0\" rules=\"cols\" class=\"DS_Table\"" + maxHeight +">");
			AlfaDataSetColInfo ci1 = null;

			// Write Column header
			AlfaDataSetInfo dsInfo = ds.Info;

			// Row numbers default to on for a plain dataset and follow ShowRowNumbers when Info
			// exists. The header depth comes from TreeDepth, so groups with child columns give two
			// header rows.
			bool bShowNumbering = true;
			if(dsInfo != null)
			{
				bShowNumbering = dsInfo.ShowRowNumbers;
			}
			int rows = 1;
			if(dsInfo != null)
			{
				rows = dsInfo.TreeDepth();
			}
			// Without Info the header is one row of raw column names, with the last one styled as
			// the right edge.
			if(ds.Info == null)
			{
				wr.WriteLine("<tr>");
				string hdr = "";
				if(bShowNumbering)
				{
					hdr = CreateHeaderCell("Nr.", "", "DS_TableColHeader", null, HorizontalAlignment.Right, null);
					wr.WriteLine(hdr);
				}
				string caption = "";
				for(int i = 0; i < ds.Columns.Count; i++)
				{
					caption = (string)ds.Columns[i];
					if(i == ds.Columns.Count -1)
					{
						hdr = CreateHeaderCell(caption, "", "DS_TableColHeaderRight", null, HorizontalAlignment.Center, null);
					}
					else
					{
						hdr = CreateHeaderCell(caption, "", "DS_TableColHeader", null, HorizontalAlignment.Center, null);
					}
					wr.WriteLine(hdr);
				}
				wr.WriteLine("</tr>");
			}
			else
			{
				// Create a header string array equal to the number of levels.
				AlfaStrArray headerRows = new QuanoLix.AlfaStrArray(rows);
				// Each header level starts as an open <tr>. CreateColumnHeaders appends cells to
				// the matching level, and the write loop below closes every row.
				for(int i = 0; i < rows; i++)
				{
					string headerRow = "<tr>";
					headerRows.Add(headerRow);
				}
				if(bShowNumbering)
				{
					string row = "";
					// The number cell spans all header rows, so a depth of 3 gives rowspan=3 on
					// the first row.
					string attr = " rowspan=" + rows.ToString();
					row = CreateHeaderCell("Nr.", attr, "DS_TableColHeader", null, HorizontalAlignment.Right, null);
					headerRows[0] = headerRows[0] + row;
				}
				// Create all the header levels.
				CreateColumnHeaders(headerRows, 0, ds.Info.Columns, true);
				
				//	Write all the header string.
				for(int i = 0; i < headerRows.Count; i++)
				{
					wr.WriteLine(headerRows[i]);
					wr.WriteLine("</tr>");
				}
			}
			
			// Write the content.
			//
			int colCount = ds.Columns.Count;
			// With Info, data cells follow bottomCols, so hidden or unmapped columns are dropped;
			// otherwise every dataset column is written.
			if(bottomCols != null)
			{
				colCount = bottomCols.Count;
			}
			AlfaDataSetRowArray bottomRows = new AlfaDataSetRowArray();
			// For a tree, rows are flattened by collecting the children of each level-0 row. The
			// index i used for numbering, IsSumRow and GetCellInfo is then the position in this
			// flattened list.
			if(!ds.IsTree)
			{
				bottomRows = ds.Rows;
			}
			else
			{
				for(int k = 0; k < ds.Count; k++)
				{
					if(ds[k].Level == 0)
					{
						ds[k].GetAllChildRows(bottomRows);
					}
				}
			}
			for(int i = 0; i < bottomRows.Count; i++)
			{
				AlfaDataSetRow row = (AlfaDataSetRow)bottomRows[i];
				bool isSumRow = ds.IsSumRow(i);
				string alf = "<tr>";

				string cell = "";
				// write the numbering.
				if(bShowNumbering)
				{
					// Numbers are 1-based, so the first row shows 1. Sum rows add DS_TableSumCell
					// to the number cell.
					string str = (i + 1).ToString();
					string cellClass = "DS_TableColHeader";
					if(isSumRow)
					{
						cellClass += " DS_TableSumCell";
					}
					cell = CreateHeaderCell(str, "", cellClass, null, HorizontalAlignment.Right, null);
					alf += cell;
				}

				// write the cells of the row.
				for(int k = 0 ; k < colCount; k++, alf += cell + "</td>")
				{
					// Each iteration builds the cell without its closing tag. The loop's increment
					// appends cell plus </td> to the row, so every continue below still closes the
					// cell properly.
					AlfaValue value = null;
					// Check if a bottom column exists.
					var alignment = HorizontalAlignment.Left;
					Font font = null;
					// The first lookup is by row and column position. With bottom columns it is
					// replaced by the presentation cell info for this row and column.
					AlfaDataSetCellInfo cellInfo = ds.GetCellInfo(i, k);
					if(bottomCols != null)
					{
						// we need to translate the cell info.
						ci1 = (AlfaDataSetColInfo)bottomCols[k];
						if(ds.Info != null)
						{
							cellInfo = AlfaPresentationDataSet.GetWebCellInfo(ds.Info, row, ci1);
						}
						if(ci1.TextFont != null )
						{
							font = ci1.TextFont;
						}
						// ColIndex maps the visible column to its slot in the row values, so
						// output column k may read a different index.
						value = (AlfaValue)row.Values[ci1.ColIndex];
						alignment = ci1.Alignment;
					}
					else
					{
						value = (AlfaValue)row.Values[k];
					}
					string valueStr = value.ToString();

					// For reference values we need to getheir image.
					if(ci1 != null )
					{
						// A defined reference value is shown as its image from the cell's range,
						// then from the column's range. It falls back to the value's own string
						// when neither range holds the referenced datum.
						if(value.Defined() && value.Type == AlfaValueType.Reference)
						{
							valueStr = "";

							if(cellInfo != null && cellInfo.Range != null )
							{
								int index = cellInfo.Range.Rows.IndexOf(((AlfaRefValue)value).Datum);
								if(index != -1)
								{
									valueStr = cellInfo.Range.GetRefImage(index, " ").Image;
								}
							}
							if(valueStr == "")
							{
								if(ci1.Range != null )
								{
									int index = ci1.Range.Rows.IndexOf(((AlfaRefValue)value).Datum);
									if(index != -1)
									{
										valueStr = ci1.Range.GetRefImage(index, " ").Image;
									}
								}
								if(valueStr == "")
								{
									valueStr = value.ToString();
								}
							}
						}
					}


					string iconName = "";

					if(cellInfo != null )
					{
						if(cellInfo.SubType == AlfaDataSetColSubType.Icon
							|| cellInfo.SubType == AlfaDataSetColSubType.IconText
							|| cellInfo.SubType == AlfaDataSetColSubType.TextIcon
							)
						{
							// The icon is chosen from the displayed text, so for references it
							// uses the resolved image rather than the raw value.
							iconName = this.GetIconName(ds, cellInfo, valueStr);
						}
					}

					// Defined reals use two decimals and the current culture's group separator, so
					// 1234.5 shows as 1,234.50 in an English culture; they are also right-aligned.
					if(value.Defined() && value.Type == AlfaValueType.Real)
					{
						valueStr = ((AlfaRealValue)value).Datum.ToString("N2");
						alignment = HorizontalAlignment.Right;
					}
					
					// A defined translation replaces the text chosen above, including real
					// formatting, but keeps the alignment.
					if(value.TranslationDefined())
					{
						valueStr = value.ToTranslatedString();
					}

					// Booleans render as x or an empty cell, centered, with undefined treated as
					// false. This runs after the translation, so it overrides it.
					if(value.Type == AlfaValueType.Boolean)
					{
						bool bVal = false;
						if(value.Defined())
						{
							bVal = ((AlfaBoolValue)value).Datum; ;
						}
						if(bVal)
						{
							valueStr = "x";
						}
						else
						{
							valueStr = "";
						}
						alignment = HorizontalAlignment.Center;
					}


					// Edge classes follow position: first column Left, last Right, others Middle.
					// With one column, k is both first and last, so Right wins.
					string cellClass = "DS_TableCellLeft";
					if(k > 0 && k < colCount -1)
					{
						cellClass = "DS_TableCellMiddle";
					}
					if(k == colCount -1)
					{
						cellClass = "DS_TableCellRight";
					}

					// The sum column is detected only through bottom columns, since ci1 stays null
					// without Info.
					bool isSumCol = (ds.Info != null) 
						&& (ds.Info.SumCol >= 0) 
						&& (ci1 != null)  
						&& (ci1.ColIndex == ds.Info.SumCol);
		
					// Either a sum row or the sum column adds DS_TableSumCell.
					if(isSumRow | isSumCol)
					{
						cellClass = cellClass + " DS_TableSumCell";
					}

					cell = "<td class='" + cellClass + "'";
					// Add Alignment
					string align = "left";
					switch(alignment)
					{
						case HorizontalAlignment.Left:
							align = "left";
							break;
						case HorizontalAlignment.Center:
							align = "center";
							break;
						case HorizontalAlignment.Right:
							align = "right";
							break;
					}

					string style = "text-align:" + align + ";";
					
					// Add RowInfo attributes.
					if(row.RowInfo != null )
					{
						// A row font takes precedence over the column font; without RowInfo only
						// the column font applies.
						style += GetRowFontAttributes(font, row.RowInfo);
					}
					else
					{
						style += GetFontAttributes(font);
					}

					// BGColor
					if(row.RowInfo != null )
					{
						// Row colors are appended first and cell colors after them, so a cell
						// color comes later in the style and takes precedence in CSS.
						style += GetColorAttributes(row.RowInfo);
					}

					// BGColor
					if(cellInfo != null )
					{
						style += GetColorAttributes(cellInfo);
					}
					// Asks Excel to use its General number format for real and XML values when the
					// page is opened there.
					if(value.Type == AlfaValueType.Real || value.Type == AlfaValueType.Real 
						|| value.Type == AlfaValueType.Xml)
					{
						style += "mso-number-format:General;";
					}

					cell = cell + " style=\"" + style + "\"";

					cell += ">";
					// Indents the first cell by two non-breaking spaces per tree level, so level 2
					// gives four.
					if(k == 0 && row.Level != 0)
					{
						cell += Utils.ReplaceBlanksWithHtmlNbsp(new String(' ', row.Level * 2));
					}
					// An empty value writes <br>, so the cell is not left empty.
					if(valueStr == "")
					{
						cell += "<br>";
					}
					else
					{
						if(cellInfo != null)
						{
							switch (cellInfo.SubType)
							{
								// An icon cell without a resolved icon stays empty, and for
								// IconText and TextIcon an unresolved icon drops the text too.
								// Each icon written is recorded in iconUrls.
								case AlfaDataSetColSubType.Icon:
									if(iconName == "")
									{
										continue;
									}
									cell = cell + "<img border=0 src='" + iconName + "'/>";
									iconUrls.Adjoin(iconName);
									continue;
								case AlfaDataSetColSubType.IconText:
									if(iconName == "")
									{
										continue;
									}
									cell = cell + "<img border=0 src='" + iconName + "'/>" + WebUtility.HtmlEncode(valueStr);
									iconUrls.Adjoin(iconName);
									continue;
								case AlfaDataSetColSubType.TextIcon:
									if(iconName == "")
									{
										continue;
									}
									cell = cell + WebUtility.HtmlEncode(valueStr) + "<img border=0 src='" + iconName + "'/>";
									iconUrls.Adjoin(iconName);
									continue;
								// Link values use the form text|url, so "Home|/start" becomes an
								// anchor with text Home. A javascript: or vbscript: URL keeps only
								// the text, and any other number of parts writes the whole value
								// encoded.
								case AlfaDataSetColSubType.Link:
									AlfaStrArray linkParts = new AlfaStrArray(valueStr, '|');
									if(linkParts.Count == 2)
									{
										if(IsScriptUrl(linkParts[1]))
										{
											cell += WebUtility.HtmlEncode(linkParts[0]);
											continue;
										}
										cell = cell + "<a href=\"" + WebUtility.HtmlEncode(linkParts[1]) + "\">" + WebUtility.HtmlEncode(linkParts[0]) + "</a>";
										continue;
									}
									cell += WebUtility.HtmlEncode(valueStr);
									continue;
								default:
									// Other subtypes, like the no-cell-info path below, split the
									// text on newlines and join the encoded lines with <br>, so
									// "a\nb" becomes a<br>b.
									AlfaStrArray cellStrs = new QuanoLix.AlfaStrArray(valueStr, '\n');
													
									for(int r = 0; r < cellStrs.Count; r++)
									{
										if(r > 0)
										{
											cell = cell + "<br>";
										}
										cell = cell + WebUtility.HtmlEncode(cellStrs[r]);
									}
									continue;
							}
						}
						// Take the default case.
						AlfaStrArray cellStrs1 = new QuanoLix.AlfaStrArray(valueStr, '\n');
						
						for(int r = 0; r < cellStrs1.Count; r++)
						{
							if(r > 0)
							{
								cell = cell + "<br>";
							}
							cell = cell + WebUtility.HtmlEncode(cellStrs1[r]);
						}
					}
				}
				alf += "</tr>";
				wr.WriteLine((string)alf);
			}
			wr.WriteLine(@"</table>");
			// Closes the first outer cell and renders the legend into a second row of the outer
			// table.
			if(legend != null)
			{
				wr.WriteLine("</td>");
				wr.WriteLine("</tr>");
				wr.WriteLine("<tr>");
				wr.WriteLine("<td>");
				legend.RenderHtml(wr);
				wr.WriteLine("</td>");
				wr.WriteLine("</tr>");
				wr.WriteLine("</table>");
			}
		}

		//--------------------------------------
		private static bool IsScriptUrl(string aUrl)
		{
			// Whitespace and control characters are removed first, so " java script:x" becomes
			// javascript:x. The scheme is the text before the first colon; no colon, or a leading
			// colon, means no scheme.
			string url = new string(aUrl.Where(c => !char.IsWhiteSpace(c) && !char.IsControl(c)).ToArray());
			int colon = url.IndexOf(':');
			if(colon <= 0)
			{
				return false;
			}
			string scheme = url.Substring(0, colon);
			return scheme.Equals("javascript", StringComparison.OrdinalIgnoreCase)
				|| scheme.Equals("vbscript", StringComparison.OrdinalIgnoreCase);
		}

		//--------------------------------------
		private string GetIconName(AlfaDataSet ds, AlfaDataSetCellInfo aCellInfo, string aStr)
		{
			(bool bshowIcon, string picPath) = AlfaDataSet.GetIconName(ds.ModelSource, aCellInfo, aStr);
			// Only the path is returned; the show flag from AlfaDataSet.GetIconName is ignored.
			return picPath;
		}
		
		//--------------------------------------
		static public string GetDataSetHeader(AlfaModelSource aMS)
		{
			// Prefers a DataSetExportCss definition, written as is; otherwise the solution's CSS
			// resource is wrapped in a <style> block. Any exception, including a null model
			// source, is logged, and whatever was built so far is returned.
			string str = "";
			try
			{
				QuanoLixResources resources = new QuanoLixResources();
				QuanoLix.AlfaXmlObject xmlObj = aMS.ViewManager.GetXmlObjectDef("DataSetExportCss");
				if(xmlObj != null && xmlObj.XmlDef != "" )
				{
					str += xmlObj.XmlDef;
				}
				else
				{
					str += "<style>\r\n";
					str += resources.GetResourceAsText(AlfaRunTimeEnv.SolutionReportResourcePathCss);
					str += "\r\n</style>\r\n";
				}
			}
			catch(Exception e)
			{
				LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
			}
			return str;
		}
		
		//--------------------------------------
		private string GetFontAttributes(Font aFont)
		{
			// A null font adds no attributes. The size is rounded up to whole points, so 8.25pt
			// becomes 9pt.
			if(aFont == null)
			{
				return "";
			}
			string str = "font-family:" + aFont.Name + ";";
			int iFontSizePt = (int)Math.Ceiling(aFont.SizeInPoints);
			str += "font-size:" + iFontSizePt.ToString() +"pt;";
			if(aFont.Bold)
			{
				str += "font-weight:bold;";
			}
			if(aFont.Italic)
			{
				str += "font-style:italic;";
			}
			return str;
		}

		//--------------------------------------
		private string GetRowFontAttributes(Font aFont, AlfaDataSetRowInfo aRowInfo)
		{
			// The row's own font wins over the column font passed in.
			if(aRowInfo.Font != null)
			{
				return GetFontAttributes(aRowInfo.Font);
			}
			else if(aFont != null)
			{
				return GetFontAttributes(aFont);
			}
			else
			{
				return "";
			}
		}

		//--------------------------------------
		private string GetColorAttributes(AlfaDataSetRowInfo aRowInfo)
		{
			string str = "";

			// Transparent counts as unset, so a color is emitted only when it differs from
			// Transparent; ToHtml gives a color name or #RRGGBB.
			if(aRowInfo.BgColor != Color.Transparent)
			{
				str = "background-color:" + ColorTranslator.ToHtml(aRowInfo.BgColor) + ";";
			}
			if(aRowInfo.FgColor != Color.Transparent)
			{
				str += "color:" + ColorTranslator.ToHtml(aRowInfo.FgColor) + ";";
			}
			return str;
		}
		
		//--------------------------------------
		private string GetColorAttributes(AlfaDataSetCellInfo aCellInfo)
		{
			string str = "";

			// Same rule as the row overload, applied to the cell's colors.
			if(aCellInfo.BgColor != Color.Transparent)
			{
				str = "background-color:" + ColorTranslator.ToHtml(aCellInfo.BgColor) + ";";
			}
			if(aCellInfo.FgColor != Color.Transparent)
			{
				str += "color:" + ColorTranslator.ToHtml(aCellInfo.FgColor) + ";";
			}
			return str;
		}

		//--------------------------------------
		private string CreateHeaderCell(string aCaption, string anAttr, string aStyleClass, 
			Font captionFont, HorizontalAlignment alignment, AlfaDataSetColInfo aColInfo)
		{
			// anAttr is inserted raw, so it carries any rowspan or colspan text.
			string str = "<td class='" + aStyleClass + "' ";
			
			bool hasVerticalText = false;
			
			if(aColInfo != null)
			{
				if(aColInfo.CaptionOrientation == TextOrientation.TopToBottom 
					|| aColInfo.CaptionOrientation == TextOrientation.BottomToTop)
				{
					hasVerticalText = true;
				}
			}

			string style = "";
			string fAttr = "";
			if(captionFont != null)
			{
				fAttr = GetFontAttributes(captionFont);
			}
			// Vertical captions skip text-align; the font goes on the inner span instead, and the
			// cell gets align center and valign bottom.
			if(!hasVerticalText)
			{
				string align = "center";
				switch(alignment)
				{
					case HorizontalAlignment.Left:
						align = "left";
						break;
					case HorizontalAlignment.Center:
						align = "center";
						break;
					case HorizontalAlignment.Right:
						align = "right";
						break;
				}
				
				style = style + "text-align:" + align + ";" + fAttr;
			}

			str += anAttr;
			
			str = str + " style=\"" + style + "\"" ;
			
			if(hasVerticalText)
			{
				str += " align=\"center\" valign=\"bottom\"";
			}

			str += ">";

			if(hasVerticalText)
			{
				// The BasicImage rotation filter is understood only by older Internet Explorer;
				// other browsers ignore it and show the text horizontally in a narrow nowrap span.
				style = "filter:progid:DXImageTransform.Microsoft.BasicImage(rotation=3);width:10px;white-space:nowrap;" + fAttr;
				str = str + "<span style=\"" + style + "\">";
			}
			// An empty caption writes <br>, so the cell is not left empty.
			if(aCaption != "")
			{
				str += WebUtility.HtmlEncode(aCaption);
			}
			else
			{
				str += "<br>";
			}

			if(hasVerticalText)
			{
				str += "</span>";
			}
			str += "</td>";

			return str;
		}

		//--------------------------------------
		private void CreateColumnHeaders(AlfaStrArray hRows, int level, AlfaDataSetColInfoArray cols, bool bRight)
		{
			// Appends one cell per visible mapped column to this level's row and recurses into
			// child columns at level+1, so their cells land on lower rows.
			string str = hRows[level];

			// Counts this level and those below. A leaf column above the last level spans them
			// all, so with 3 rows a leaf at level 0 gets rowspan=3.
			int remainingLevels = hRows.Count -level;

			AlfaDataSetColInfoArray bottomCols = new AlfaDataSetColInfoArray(10);

			for(int icol = 0; icol < cols.Count; icol++)
			{
				AlfaDataSetColInfo ci = (AlfaDataSetColInfo)cols[icol];
				if(ci.IsVisible && ci.ColIndex >=0)
				{
					bottomCols.Clear();
					ci.GetEndColumns(bottomCols);
					for(int i = bottomCols.Count -1; i >=0 ; i--)
					{
						if(!((AlfaDataSetColInfo)(bottomCols[i])).IsVisible || ((AlfaDataSetColInfo)(bottomCols[i])).ColIndex < 0)
						{
							bottomCols.RemoveAt(i);
						}
					}
					// colspan counts the visible mapped end columns under this column, so a group
					// of three children with one hidden gets colspan=2.
					int colSpan = bottomCols.Count;
					string caption = ci.ShowName;
					string attr = " colspan=" + colSpan.ToString();
					if(ci.Columns.Count == 0 && remainingLevels > 1)
					{
						attr = attr + " rowspan=" + remainingLevels.ToString();
					}
					string headerCell = null;
					// Only the last column along the rightmost branch gets the right-edge class;
					// bRight carries that down the recursion.
					if(bRight && icol == cols.Count -1)
					{
						headerCell = CreateHeaderCell(caption, attr, "DS_TableColHeaderRight", ci.CaptionFont, ci.CaptionAlignment, ci);
					}
					else
					{
						headerCell = CreateHeaderCell(caption, attr, "DS_TableColHeader", ci.CaptionFont, ci.CaptionAlignment, ci);
					}
					// Recursion writes only to deeper rows, so calling it before appending this
					// cell keeps the cell order of this level intact.
					if(ci.Columns.Count > 0)
					{
						if(bRight && icol == cols.Count -1)
						{
							this.CreateColumnHeaders(hRows, level + 1, ci.Columns, true);
						}
						else
						{
							this.CreateColumnHeaders(hRows, level + 1, ci.Columns, false);
						}
					}
					str += headerCell;
				}
			}
			// The local copy of this level is written back once; the recursive calls never change
			// this level, so nothing is lost.
			hRows[level] = str ;
		}
	}
}
