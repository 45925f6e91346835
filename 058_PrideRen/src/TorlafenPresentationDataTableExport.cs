/*
 * Exports a data table presentation to Excel. A data set that holds only the pivot's column names
 * and types is passed to the Excel writer. The writer then pulls each row from GetDataRowForExcel
 * until that returns null: column header rows come first, then the pivot data rows with vertical
 * spans for blank cells. The XML export hooks return an empty file list and empty text.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime;

using QuanoLix;
using AlfaCore;
using MibeNor;

namespace PrideRen
{
	public class AlfaPresentationDataTableExport : AlfaPresentationExport
	{
		AlfaPresentationDataTable po;

		public AlfaPresentationDataTableExport(AlfaPresentationDataTable aPO)
			: base(aPO)
		{
			po = aPO;
		}

		/// <summary>
		/// Only .xls and .xlsx produce a file. In Rest mode the file name is registered as a
		/// temporary file whatever the extension.
		/// </summary>
		public override void CreateExportFileWeb(string fileName, string fileExt, AlfaActionInfo anInfo)
		{
			string ext = fileExt.ToLowerInvariant();
			if (ext == ".xls" || ext == ".xlsx")
			{
				FileInfo f = new FileInfo(fileName);

				// This check uses the extension of fileName itself rather than fileExt, and
				// CheckDataSet runs only for .xls.
				if (f.Extension.ToLowerInvariant().Equals(".xls"))
				{
					AlfaDataSetExcelWriter.CheckDataSet(po.DataSet);
				}

				AlfaViewSummary summary = null;
				if (po.IncludeFilterSummary && po.View != null)
				{
					summary = po.View.GetViewSummary(false);
				}

				AlfaDataSetExcelWriter x = new AlfaDataSetExcelWriter(po.ModelSource, presObect.RenderSettings);
				x.Caption = caption;
				x.SubCaption = subCaption;
				x.DataTableRowProvider += new DataTableRowProvider(GetDataRowForExcel);
				AlfaDataSet dset = new AlfaDataSet();
				dset.Info = new AlfaDataSetInfo();
				AlfaDataTable dt = po.DataTable;
				// The data set gets columns but no rows, because the rows come from the provider
				// callback.
				for (int i = 0; i < dt.DsPivot.Columns.Count; i++)
				{
					dset.AddColumn((string)dt.DsPivot.Columns[i], dt.DsPivot.ValueTypes[i], false);
					dset.Info.CreateColInfo((string)dt.DsPivot.Columns[i], i); // veel te kort door de bocht!!
				}

				x.WriteDataTable(fileName, dset, po.Legend, summary);
				x = null;
				// After a large export, the large object heap is compacted once and a full
				// collection is forced.
				GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
				GC.Collect();
			}

			if (AlfaRunTimeEnv.AlfaMode == AlfaMode.Rest)
			{
				presObect.TmpFiles.Add(fileName);
			}
		}

		protected override AlfaStrArray GetExternalFilesForXmlExport()
		{
			return new AlfaStrArray();
		}

		protected override string GetTextXmlExport()
		{
			return "";
		}

		/// <summary>
		/// Maps a row index to one output row. With 2 column fields there are 3 header rows (0 to
		/// 2), so for a pivot of 10 rows the data rows are 3 to 12 and rowNum 13 returns null to
		/// end the export.
		/// </summary>
		private AlfaDataSetRow GetDataRowForExcel(int rowNum)
		{
			AlfaDataTable dataTable = po.DataTable;

			int colHeaderRows = 1;
			if (dataTable.HasColFields)
				colHeaderRows = dataTable.DTDef.ColFields.Count + 1;

			if (rowNum >= dataTable.DsPivot.Count + colHeaderRows)
				return null;

			AlfaDataSetRow row = new AlfaDataSetRow();
			// One leading cell is added per row field. These cells stay blank and white except on
			// the last header row, which shows the row field captions in header colours.
			if (rowNum < colHeaderRows) // het is (een van de) column header(s)
			{
				// lege cellen voor de kolom-labels
				for (int i = 0; i < dataTable.DTDef.RowFields.Count; i++)
				{
					AlfaStrValue v = new AlfaStrValue();
					row.Values.Add(v);
					AlfaDataSetCellInfo info = row.CreateCellInfo(row.Values.Count - 1);
					info.BgColor = Color.White;
					if (rowNum == (colHeaderRows - 1))
					{
						v.Set(dataTable.DTDef.RowFields[i].Caption);
						info.BgColor = po.BgHeader;
						info.FgColor = po.FgHeader;
					}
				}


				if (dataTable.HasColFields)
				{
					for (int i = 0; i < dataTable.Columns.Count; i++)
					{
						List<DTHeader> headers = new List<DTHeader>();
						// Collects the headers that sit at depth rowNum under this column header.
						dataTable.Columns[i].GetChildrenByLevel(headers, rowNum);

						for (int j = 0; j < headers.Count; j++)
						{
							DTHeader h = (DTHeader)headers[j];

							row.Values.Add(h.Value);
							if (h.Area != null)
							{
								AlfaDataSetCellInfo ci = h.CellInfo;
								if (ci is not null)
								{
									ci = new AlfaDataSetCellInfo(ci);
								}
								else
								{
									ci = new AlfaDataSetCellInfo();
								}

								ci.Col = row.Values.Count - 1;
								row.Cells.Add(ci);

								if (ci.BgColor == Color.Transparent)
								{
									ci.BgColor = po.BgHeader;
									ci.FgColor = po.FgHeader;
								}

								// A header covering several columns gets ColSpan set and empty
								// filler values after it so later headers stay aligned. For
								// example, Start 2 and End 5 give ColSpan 3 and three blank
								// values.
								int span = h.Area.End - h.Area.Start;
								if (span > 0)
								{
									ci.ColSpan = span;
									for (int s = 0; s < span; s++)
									{
										AlfaStrValue v = new AlfaStrValue();
										row.Values.Add(v);
									}
								}

							}
							else
							{
								AlfaDataSetCellInfo ci = row.CreateCellInfo(row.Values.Count - 1);
								ci.BgColor = po.BgHeader;
								ci.FgColor = po.FgHeader;
							}
						}
					}	
				}
				else
				{
					// Without column fields there is a single header row holding the data field
					// captions.
					for (int i = 0; i < dataTable.DTDef.DataFields.Count; i++)
					{
						AlfaStrValue v = new AlfaStrValue(dataTable.DTDef.DataFields[i].Caption);
						row.Values.Add(v);
						AlfaDataSetCellInfo info = row.CreateCellInfo(row.Values.Count - 1);
						info.BgColor = po.BgHeader;
						info.FgColor = po.FgHeader;
					}
				}

				return row;
			}
			else // het is een data-row
			{
				// Converts the output row index to a pivot row index.
				rowNum = rowNum - colHeaderRows;

				int nRowFieldColumns = dataTable.DTDef.RowFields.Count;
				for (int i = 0; i < dataTable.DsPivot.Columns.Count; i++)
				{
					AlfaValue v = dataTable.DsPivot[rowNum][i];
					int span = 1;

					if (v is null)
					{
						v = AlfaValue.MakeValue(dataTable.DsPivot.ValueTypes[i]);
					}
					else if (rowNum < dataTable.DsPivot.Count - 1 && dataTable.DsPivot[rowNum+1][i] is null)
					{
						for (int s = rowNum+1; s < dataTable.DsPivot.Count; s++)
						{
							if (dataTable.DsPivot[s][i] is not null)
								break;
							span++;
						}
					}

					row.Values.Add(v);
					AlfaDataSetCellInfo ci = dataTable.DsPivot[rowNum].GetCellInfo(i); // kopie al gemaakt door de DataTable
					if (ci is not null)
					{
						// required for correct RowSpanning.
						if (!v.Defined() &&	!string.IsNullOrEmpty(ci.Data) && ci.SubType == AlfaDataSetColSubType.None)
							CreateDummyValue(v);
					}
					else
					{
						ci = new AlfaDataSetCellInfo(i);
					}
					row.Cells.Add(ci);
					ci.RowSpan = span;

					// Cells without their own colour get header colours in the row field columns
					// and white elsewhere.
					if (ci.BgColor == Color.Transparent)
					{
						if (i < nRowFieldColumns)
						{
							ci.BgColor = po.BgHeader;
							ci.FgColor = po.FgHeader;
						}
						else
						{
							ci.BgColor = Color.White;
						}
					}
				}
				return row;
			}
		}

		/// <summary>
		/// Gives an undefined value a placeholder of its type so spanned cells are not treated as
		/// empty. DateTime and any unlisted type are left unchanged.
		/// </summary>
		private void CreateDummyValue(AlfaValue aVal)
		{
			switch (aVal.Type)
			{
				case AlfaValueType.Text:
                    aVal.Set(" ");
					break;
				case AlfaValueType.Integer:
				case AlfaValueType.Real:
                    aVal.Set(0);
					break;
				case AlfaValueType.Boolean:
					aVal.Set(true);
					break;
				case AlfaValueType.Date:
				case AlfaValueType.Time:
					aVal.Set(DateTime.Now);
					break;
				// Niet leeg laten want raakt de rijhoogte af ==> langer dan nodig scrollen.
				case AlfaValueType.Reference:
					aVal.Set(new AlfaReference(-1, 1));
					break;
			}
		}
	}
}
