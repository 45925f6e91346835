/*
 * Writes a data set as a WordprocessingML table, either inside a whole document through
 * WriteDocument or as a bare table through WriteXml and WriteTable. WriteTable writes the table
 * properties, then the header rows, then one row per record. There is one header row per column
 * level when the data set has column info, and otherwise a single row of column names. It also
 * builds a list of dataset column indexes that WriteRow uses to pick each output cell's value.
 * Cell colors and fonts are layered from data set defaults through column, row and cell info. Icon
 * images are embedded once per writer instance and referenced by name afterwards.
 */
using AlfaCore;
using QuanoLix;
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Xml;

namespace PrideRen
{
	/**
	 * Skriver ut ett dataset i WordXml format
	 */
	public class AlfaDataSetWordXmlWriter : AlfaWordXmlWriter
    {
		#region Variabler
		/// <summary>
		/// Only the constructor taking PORenderSettings sets this; with the other constructors it
		/// stays null.
		/// </summary>
		private PORenderSettings renderSettings = null;
		/// <summary>
		/// Keys (icon name, underscore, icon type) of images already embedded as w:binData; kept
		/// for the writer's lifetime, so later tables written by the same instance reuse earlier
		/// images.
		/// </summary>
		private AlfaStrArray tableIcons = new AlfaStrArray();
		#endregion

		#region Konstruktorer
		/**
         * Konstruerar objektet
         */
		public AlfaDataSetWordXmlWriter(AlfaModelSource aMS) : base(aMS)
		{
		}

		/// <summary>
		/// Passes the style on to the base writer; render settings stay null.
		/// </summary>
		public AlfaDataSetWordXmlWriter(AlfaModelSource aMS, AlfaWordXmlStyle aStyle) : base(aMS, aStyle)
		{
		}
		/// <summary>
		/// Uses the base constructor without a style and keeps the render settings.
		/// </summary>
		public AlfaDataSetWordXmlWriter(AlfaModelSource aMS, PORenderSettings aRenderSettings) : base(aMS)
		{
			renderSettings = aRenderSettings;
		}
		#endregion

		protected override void WriteDocument(AlfaXmlWriter wr, object aDataSet)
		{
			// The empty catch also swallows exceptions raised while writing, so a failure leaves
			// whatever was already written in wr and reports nothing.
			try
			{
				// Any object that is not a TorlafenDataSet ends here without writing anything.
				AlfaDataSet ds = (AlfaDataSet)aDataSet;
				WriteDocument(wr, ds);
			}
			catch { }
		}
		#region Skriv Xml
		
		/// <summary>
		/// Writes only the table and its trailing empty paragraph, with no XML header, styles or
		/// document root around it.
		/// </summary>
		public void WriteXml(AlfaXmlWriter wr, AlfaDataSet aDataSet, AlfaPOLegend aLegend)
		{
			// Skriv dataset
			WriteTable(wr, aDataSet);
		}

		#endregion

		#region Skriv dokument

		/**
		 * Skriver ut dokumentet
		 */
		public void WriteDocument(AlfaXmlWriter wr, AlfaDataSet ds)
		{
			// These steps write one nested XML tree, so their order cannot change: the table lands
			// inside what WriteDocumentHeader opens and WriteDocumentFooter closes.
			WriteXmlHeader(wr);		// Skriv header
			WriteXmlStyles(wr);		// Skriv uppsättning av resolverade stilar
      WriteDocumentHeader(wr); // Skriv rotnod och sidsetup
      WriteTable(wr, ds);		// Skriv dataset
			WriteDocumentFooter(wr);	// Avslutande noder
			wr.Flush();
		}

		/**
		 * Skriver ut dataset tabellen
		 */
		public void WriteTable(AlfaXmlWriter wr, AlfaDataSet ds)
		{
			// w:tbl stays open through the header and data rows and is closed after the last data
			// row; the empty paragraph is then written outside it.
			wr.WriteStartElement("w:tbl");

			// Tabellstil
			wr.WriteStartElement("w:tblPr");
			wr.WriteStartElement("w:tblStyle");
			wr.WriteAttributeString("w:val", WordStyle.DsName);
			wr.WriteEndElement();

			// Tabellbredd
			wr.WriteStartElement("w:tblW");
			wr.WriteAttributeString("w:w", "5000");
			// With pct the width is relative to the available width rather than a fixed measure.
			wr.WriteAttributeString("w:type", "pct");
			wr.WriteEndElement();

			// Tabelluppslag
			wr.WriteStartElement("w:tblLook");
			wr.WriteAttributeString("w:val", "01E0");
			wr.WriteEndElement();

			wr.WriteEndElement();

			// Spara kolumnerna och kolumnindex
			AlfaStrArray columns = new AlfaStrArray(ds.Columns);
			// Maps each output column position to the dataset column index read from each row;
			// both branches below add one entry per output column.
			AlfaIntArray colInds = new AlfaIntArray();
			
			// Om datasetet har utökade rubriker så används dessa
			if (ds.Info != null)
			{
				columns.Clear();

				// Ta reda på alla kolumnindex som finns
				AlfaDataSetColInfoArray acols = ds.Info.GetEndColumns();
				for (var i = 0; i < acols.Count; i++)
				{
					AlfaDataSetColInfo acolInfo = acols[i];
					columns.Add(acolInfo.ShowName);
					colInds.Add(acolInfo.ColIndex);
				}

				int level = 0;
				// Writes one header row per level, gathering from every top column what
				// GetSubColumns returns for that level; the first level that returns nothing ends
				// the loop.
				while (true)
				{
					AlfaDataSetColInfoArray aCols2 = new AlfaDataSetColInfoArray();

					// Hämta alla kolumner på den här nivån
					for (var i = 0; i < ds.Info.Columns.Count; i++)
					{
						acols = ds.Info.Columns[i].GetSubColumns(level);

						for (var j=0;j<acols.Count;j++)
						{
							aCols2.Add(acols[j]);
						}
					}

					// Avslutande nivåer
					if (aCols2.Count == 0)
						break;

					wr.WriteStartElement("w:tr");

					if (ds.Info.ShowRowNumbers)
					{
						// The level lets the corner cell start a vertical merge on the first
						// header row and continue it on later ones.
						WriteNorthWestCell(wr, ds, level);
					}


					// Skriv kolumnnamnen
					foreach (AlfaDataSetColInfo info in aCols2)
					{
						WriteHeaderCol(wr, info);
					}
					
					wr.WriteEndElement();
					level++;
				}
			}
			else
			{
				wr.WriteStartElement("w:tr");

				// Skriv ut kolumnnamnen
				for (int i = 0; i < columns.Count; i++)
				{
					string col = columns[i];
					int colInd = ds.Columns.IndexOf(col);
					colInds.Add(colInd);
					AlfaStrValue val = new AlfaStrValue(col);
					// Header names go through WriteCell with row index 0, so they take row 0's row
					// and cell styling.
					WriteCell(wr, val, ds, i, 0);
				}

				wr.WriteEndElement();
			}

			// Skriv datarader
			for (var i=0;i<ds.Count;i++)
			{
			  // Passing colInds keeps every data row's cells in the same order and count as the
			  // header.
			  WriteRow(wr, ds, colInds, i);
			}

			// Sluta dataset tabellen
			wr.WriteEndElement();

			// Skriv tom rad efter datasetet
			wr.WriteStartElement("w:p");
			wr.WriteEndElement();

			wr.Flush();
		}

		/**
		 * Skriver ut en rad
		 */
		void WriteRow(AlfaXmlWriter wr, AlfaDataSet ds, AlfaIntArray indexes, int rwInd)
		{
			wr.WriteStartElement("w:tr");

			// Radhöjd
			int rowHeight = 16;
			if (ds.Info != null)
				rowHeight = ds.Info.RowHeight;

			// 16 is treated as the default and writes no trPr; other heights are written in
			// twentieths of a point, so a RowHeight of 20 gives 400.
			if (rowHeight != 16)
			{
				wr.WriteStartElement("w:trPr");
				wr.WriteStartElement("w:trHeight");
				string value = XmlConvert.ToString(rowHeight * 20);
				wr.WriteAttributeString("w:val", value);
				wr.WriteEndElement();
				wr.WriteEndElement();
			}

			// Hämta dataset raden
			AlfaDataSetRow row = ds[rwInd];

			// Skriv ut radrubriken om den skall visas
			if (ds.Info != null && ds.Info.ShowRowNumbers)
			{
				// Written before the data cells, matching the corner cell that starts each header
				// row when ShowRowNumbers is set.
				WriteRowHeaderCell(wr, ds, rwInd);
			}

			// Skriv alla kolumner
			for (int i = 0; i < indexes.Count; i++)
			{
				int colInd = indexes[i];
				// i is the output position, used by WriteCell for column and cell info; colInd
				// picks the value from the row.
				WriteCell(wr, row[colInd], ds, i, rwInd);
			}

			wr.WriteEndElement();
		}

		/**
		 *  Radrubrik
		 */
		void WriteRowHeaderCell(AlfaXmlWriter wr, AlfaDataSet ds, int rwInd)
		{
			// Skriv cellen
			wr.WriteStartElement("w:tc");

			// Ta reda på bakgrundsfärgen för cellen
			Color bgColor = Color.Transparent;
			if (ds.Info != null)
				bgColor = ds.Info.BackColor;

			// Row info replaces the data set color even when its BgColor is Transparent, which
			// then writes no shading.
			if (ds[rwInd].RowInfo != null)
				bgColor = ds[rwInd].RowInfo.BgColor;

			// Cellbakgrund
			if (bgColor != Color.Transparent)
			{
				WriteBackGround(wr, bgColor);
			}

			wr.WriteStartElement("w:p");
			wr.WriteStartElement("w:pPr");
			wr.WriteStartElement("w:jc");
			wr.WriteAttributeString("w:val", "right");
			wr.WriteEndElement();
			wr.WriteEndElement();
			wr.WriteStartElement("w:r");

			// Text
			wr.WriteStartElement("w:t");
			// Numbers are 1-based: row index 0 shows as 1.
			wr.WriteString((rwInd + 1).ToString());
			wr.WriteEndElement();

			wr.WriteEndElement();
			wr.WriteEndElement();
			wr.WriteEndElement();
		}

		/**
		 *  Kolumnrubrik
		 */
		void WriteHeaderCol(AlfaXmlWriter wr, AlfaDataSetColInfo acolInfo)
		{
			AlfaDataSetColInfoArray aCols1 = new AlfaDataSetColInfoArray();
			acolInfo.GetEndColumns(aCols1);
			// The header spans as many grid columns as it has end columns: three give w:gridSpan
			// 3, a single one gives no gridSpan.
			int colSpan = aCols1.Count;

			wr.WriteStartElement("w:tc");

			wr.WriteStartElement("w:tcPr");

			// Sammansatta kolumner
			if (colSpan > 1)
			{
				wr.WriteStartElement("w:gridSpan");
				string value = XmlConvert.ToString(colSpan);
				wr.WriteAttributeString("w:val", value);
				wr.WriteEndElement();
			}
			
			wr.WriteEndElement();

			wr.WriteStartElement("w:p");

			// Paragraph properties are written only when the caption alignment differs from the
			// style's header alignment; the lowercased enum name becomes the w:jc value.
			if (acolInfo.CaptionAlignment != WordStyle.DSHeaderAlignment)
			{
				wr.WriteStartElement("w:pPr");

				// Stil
				wr.WriteStartElement("w:cnfStyle");
				wr.WriteAttributeString("w:val", "100000000000");
				wr.WriteEndElement();

				wr.WriteStartElement("w:jc");
				wr.WriteAttributeString("w:val", acolInfo.CaptionAlignment.ToString().ToLowerInvariant());
				wr.WriteEndElement();
				wr.WriteEndElement();
			}

			wr.WriteStartElement("w:r");
			wr.WriteStartElement("w:rPr");

			//Typsnitt
			if (acolInfo.CaptionFont != null)
			{
				WriteFont(wr, acolInfo.CaptionFont, Color.Transparent);
			}
			else
			{
				Font fnt = new Font(WordStyle.DSFont.Name, WordStyle.DSFont.Size, FontStyle.Bold);
				WriteFont(wr, fnt, Color.Transparent);
			}

			wr.WriteEndElement();

			wr.WriteStartElement("w:t");
			wr.WriteString((System.Net.WebUtility.HtmlEncode(acolInfo.ShowName.ToString())));
			wr.WriteEndElement();

			wr.WriteEndElement();
			wr.WriteEndElement();
			wr.WriteEndElement();
		}

		void WriteNorthWestCell(AlfaXmlWriter wr, AlfaDataSet ds, int level)
		{
			// On the first header row the corner cell starts a vertical merge only when the column
			// tree is deeper than one level.
			if (level == 0)
			{
				wr.WriteStartElement("w:tc");

				if (ds.Info.TreeDepth() > 1)
				{
					wr.WriteStartElement("w:tcPr");
					wr.WriteStartElement("w:vmerge");
					wr.WriteAttributeString("w:val", "restart");
					wr.WriteEndElement();
					wr.WriteEndElement();
				}

				wr.WriteStartElement("w:p");
				wr.WriteStartElement("w:r");

				// Text
				wr.WriteStartElement("w:t");
				wr.WriteString("");
				wr.WriteEndElement();

				wr.WriteEndElement();
				wr.WriteEndElement();
				wr.WriteEndElement();

				return;
			}

			// Nv hörnet är tomt
			wr.WriteStartElement("w:trPr");
			wr.WriteStartElement("w:tblHeader");
			wr.WriteAttributeString("w:val", "on");
			wr.WriteEndElement();
			wr.WriteEndElement();


			wr.WriteStartElement("w:tc");

			wr.WriteStartElement("w:tcPr");
			wr.WriteStartElement("w:vmerge");
			wr.WriteEndElement();
			wr.WriteEndElement();

			wr.WriteStartElement("w:p");
			wr.WriteStartElement("w:r");

			// Text
			wr.WriteStartElement("w:t");
			wr.WriteEndElement();

			wr.WriteEndElement();
			wr.WriteEndElement();
			wr.WriteEndElement();
		}
		/**
		 * Skriver ut en cell
		 */
		void WriteCell(AlfaXmlWriter wr, AlfaValue aVal, AlfaDataSet ds, int colInd, int rwInd)
		{
			// Skriv cellen
			wr.WriteStartElement("w:tc");

			// Ta reda på de olika stilarna
			AlfaDataSetColInfo colInfo = null;
			// colInd is the output position here, indexing the end columns directly and also
			// passed to GetCellInfo.
			if (ds.Info != null)
				colInfo = ds.Info.GetEndColumns()[colInd];

			AlfaDataSetRowInfo rowInfo = ds[rwInd].RowInfo;

			AlfaDataSetCellInfo cellInfo = ds.GetCellInfo(rwInd, colInd);

			// Bakgrund
			Color bgColor = Color.Transparent;
			if (ds.Info != null)
				bgColor = ds.Info.BackColor;

			if (colInfo != null)
				bgColor = colInfo.BgColor;

			if (rowInfo != null)
				bgColor = rowInfo.BgColor;

			if (cellInfo != null)
				bgColor = cellInfo.BgColor;

			// Cellbakgrund
			if (bgColor != Color.Transparent)
			{
				WriteBackGround(wr, bgColor);
			}

			wr.WriteStartElement("w:p");
			
			// Justering horisontellt
			if (colInfo == null || colInfo.Alignment == HorizontalAlignment.Auto)
			{
				if (aVal.Defined() && aVal.Type == AlfaValueType.Real)
				{
					wr.WriteStartElement("w:pPr");
					wr.WriteStartElement("w:jc");
					wr.WriteAttributeString("w:val", "right");
					wr.WriteEndElement();
					wr.WriteEndElement();
				}

				if (aVal.Defined() && aVal.Type == AlfaValueType.Boolean)
				{
					wr.WriteStartElement("w:pPr");
					wr.WriteStartElement("w:jc");
					wr.WriteAttributeString("w:val", "center");
					wr.WriteEndElement();
					wr.WriteEndElement();
				}
			}
			else
			{
				wr.WriteStartElement("w:pPr");
				wr.WriteStartElement("w:jc");
				wr.WriteAttributeString("w:val", colInfo.Alignment.ToString().ToLowerInvariant());
				wr.WriteEndElement();
				wr.WriteEndElement();
			}

			// Cellvärde
			if (aVal.Defined())
			{
				wr.WriteStartElement("w:r");

				// Font and color follow the same precedence as the background; if the last applied
				// level has a null font, WriteFont writes only the color.
				Font fnt = WordStyle.DSFont.CreateFont();
				Color foreColor = WordStyle.DSForeColor;
				if (colInfo != null)
				{
					fnt = colInfo.TextFont;
					foreColor = colInfo.FgColor;
				}
				if (rowInfo != null)
				{
					fnt = rowInfo.Font;
					foreColor = rowInfo.FgColor;
				}
				if (cellInfo != null)
				{
					fnt = cellInfo.Font;
					foreColor = cellInfo.FgColor;
				}

				// Typsnitt
				wr.WriteStartElement("w:rPr");
				WriteFont(wr, fnt, foreColor);
				wr.WriteEndElement();

				string pic = null;
				// Only picture strings starting with Icon: become images; others fall through to
				// text because pic stays null.
				if ((colInfo != null) && (aVal.Type == AlfaValueType.Picture))
				{
					string cell = ((AlfaStrValue)aVal).Datum;

					string prefix = "Icon:";

					if (cell.IndexOf(prefix) == 0)
					{
						wr.WriteStartElement("w:pict");

						cell = cell.Substring(prefix.Length);

						AlfaIcon i = new AlfaIcon();
						// Columns of another subtype keep the empty AlfaIcon created above.
						if (colInfo.SubType == AlfaDataSetColSubType.Icon)
						{
							i = Ms.IconManager.GetIcon(cell, AlfaIconType.Small);
						}

						pic = i.Name + "_" + i.IconType.ToString();
						// Embeds the GIF data only for an unseen key; repeated icons add just a
						// v:shape pointing at the same wordml name.
						if (this.tableIcons.IndexOf(pic) == -1)
						{
							wr.WriteStartElement("w:binData");
							this.tableIcons.AddItem(pic);
							wr.WriteAttributeString("w:name", "wordml://" + pic);

							MemoryStream ms = new MemoryStream();
							Image img = new Bitmap(i.Image);
							img.Save(ms, ImageFormat.Gif);
							byte[] bits = ms.GetBuffer();

							wr.WriteBase64(bits, 0, bits.Length);
							wr.WriteEndElement();
						}

						wr.WriteStartElement("v:shape");
						wr.WriteAttributeString("style", "width:" + i.Image.Width.ToString() + "pt;height:" + i.Image.Height.ToString() + "pt");
						wr.WriteAttributeString("filled", "f");
						wr.WriteStartElement("v:imagedata");
						wr.WriteAttributeString("src", "wordml://" + pic);
						wr.WriteAttributeString("chromakey", "black");
						wr.WriteEndElement();
						wr.WriteEndElement();
						wr.WriteEndElement();
					}
				}
				
				if (pic == null)
				{
					wr.WriteStartElement("w:t");
					switch (aVal.Type)
					{
						case AlfaValueType.Boolean:
							// Booleans print x for a datum of 1 and stay blank otherwise.
							if (aVal.Datum.ToString() == "1")
								wr.WriteString("x");
							else
								wr.WriteString("");
							break;
						case AlfaValueType.Real:
							if (aVal.Defined())
								wr.WriteString(((AlfaRealValue)aVal).Datum.ToString("N2"));
							else
								wr.WriteString("");
							break;
						default:
							wr.WriteString(aVal.ToString());
							break;
					}
					wr.WriteEndElement();
				}

				wr.WriteEndElement();
			}

			wr.WriteEndElement();

			wr.WriteEndElement();
		}

		void WriteFont(AlfaXmlWriter wr, Font aFont, Color fgColor)
		{
			// Textfärg
			if (fgColor != Color.Transparent)
			{
				wr.WriteStartElement("w:color");
				wr.WriteAttributeString("w:val", WordStyle.ColorToHexString(fgColor));
				wr.WriteEndElement();
			}

			if (aFont != null)
			{
				// Name and size are written only when they differ from the data set font; the
				// comparison uses the family name, but the written value is aFont.Name.
				if (aFont.FontFamily.Name != WordStyle.DSFont.Name)
				{
					String name = aFont.Name.ToString();
					wr.WriteStartElement("w:rFonts");
					wr.WriteAttributeString("w:ascii", name);
					wr.WriteAttributeString("w:h-ansi", name);
					wr.WriteAttributeString("w:cs", name);
					wr.WriteEndElement();

					wr.WriteStartElement("wx:font");
					wr.WriteAttributeString("wx:val", name);
					wr.WriteEndElement();
				}

				if (aFont.SizeInPoints != WordStyle.DSFont.Size)
				{
					wr.WriteStartElement("w:sz");
					// w:sz is in half-points, so 9 points becomes 18.
					string value = XmlConvert.ToString(aFont.SizeInPoints * 2);
					wr.WriteAttributeString("w:val", value);
					wr.WriteEndElement();
				}

				// Bold, italic, strikeout and underline are written whenever set, regardless of
				// the default font.
				if (aFont.Bold)
				{
					wr.WriteStartElement("w:b");
					wr.WriteEndElement();
				}

				if (aFont.Italic)
				{
					wr.WriteStartElement("w:i");
					wr.WriteEndElement();
				}

				if (aFont.Strikeout)
				{
					wr.WriteStartElement("w:strike");
					wr.WriteEndElement();
				}

				if (aFont.Underline)
				{
					wr.WriteStartElement("w:u");
					wr.WriteEndElement();
				}
			}
		}

		void WriteBackGround(AlfaXmlWriter wr, Color aColor)
		{
			// Writes the cell's w:tcPr, so callers invoke it directly after opening w:tc and
			// before the paragraph.
			wr.WriteStartElement("w:tcPr");
			wr.WriteStartElement("w:shd");
			wr.WriteAttributeString("w:fill", WordStyle.ColorToHexString(aColor));
			wr.WriteEndElement();
			wr.WriteEndElement();
		}
		#endregion
	}
}
