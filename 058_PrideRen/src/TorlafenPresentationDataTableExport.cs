using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime;

using QuanoLix;
using TorlafenCore;
using MibeNor;

namespace PrideRen
{
	public class TorlafenPresentationDataTableExport : TorlafenPresentationExport
	{
		TorlafenPresentationDataTable po;

		public TorlafenPresentationDataTableExport(TorlafenPresentationDataTable aPO)
			: base(aPO)
		{
			po = aPO;
		}

		public override void CreateExportFileWeb(string fileName, string fileExt, TorlafenActionInfo anInfo)
		{
			string ext = fileExt.ToLowerInvariant();
			// Only Excel formats are written here; other extensions just register the file in Rest
			// mode below.
			if (ext == ".xls" || ext == ".xlsx")
			{
				FileInfo f = new FileInfo(fileName);

				// The older xls format has limits on the data set, so it is checked first.
				if (f.Extension.ToLowerInvariant().Equals(".xls"))
				{
					TorlafenDataSetExcelWriter.CheckDataSet(po.DataSet);
				}

				TorlafenViewSummary summary = null;
				if (po.IncludeFilterSummary && po.View != null)
				{
					summary = po.View.GetViewSummary(false);
				}

				TorlafenDataSetExcelWriter x = new TorlafenDataSetExcelWriter(po.ModelSource, presObect.RenderSettings);
				x.Caption = caption;
				x.SubCaption = subCaption;
				x.DataTableRowProvider += new DataTableRowProvider(GetDataRowForExcel);
				TorlafenDataSet dset = new TorlafenDataSet();
				dset.Info = new TorlafenDataSetInfo();
				TorlafenDataTable dt = po.DataTable;
				// The export data set only carries the pivot column names and types; the rows come
				// from GetDataRowForExcel.
				for (int i = 0; i < dt.DsPivot.Columns.Count; i++)
				{
					dset.AddColumn((string)dt.DsPivot.Columns[i], dt.DsPivot.ValueTypes[i], false);
					dset.Info.CreateColInfo((string)dt.DsPivot.Columns[i], i); // veel te kort door de bocht!!
				}

				x.WriteDataTable(fileName, dset, po.Legend, summary);
				x = null;
				// The workbook can be large, so the large object heap is compacted once after
				// writing.
				GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
				GC.Collect();
			}

			if (TorlafenRunTimeEnv.TorlafenMode == TorlafenMode.Rest)
			{
				presObect.TmpFiles.Add(fileName);
			}
		}

		protected override TorlafenStrArray GetExternalFilesForXmlExport()
		{
			return new TorlafenStrArray();
		}

		protected override string GetTextXmlExport()
		{
			return "";
		}

		/// <summary>
		/// Returns row rowNum of the export, header rows first, then pivot rows; null past the last
		/// row ends the export.
		/// </summary>
		private TorlafenDataSetRow GetDataRowForExcel(int rowNum)
		{
			TorlafenDataTable dataTable = po.DataTable;

			int colHeaderRows = 1;
			// One header row per column field plus one for the data field captions; without column
			// fields a single header row.
			if (dataTable.HasColFields)
				colHeaderRows = dataTable.DTDef.ColFields.Count + 1;

			if (rowNum >= dataTable.DsPivot.Count + colHeaderRows)
				return null;

			TorlafenDataSetRow row = new TorlafenDataSetRow();
			if (rowNum < colHeaderRows) // het is (een van de) column header(s)
			{
				// lege cellen voor de kolom-labels
				for (int i = 0; i < dataTable.DTDef.RowFields.Count; i++)
				{
					TorlafenStrValue v = new TorlafenStrValue();
					row.Values.Add(v);
					TorlafenDataSetCellInfo info = row.CreateCellInfo(row.Values.Count - 1);
					info.BgColor = Color.White;
					// Only the bottom header row shows the row field captions; rows above stay
					// blank and white.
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
						// Gets the headers at depth rowNum below this column, so each header row
						// shows one level.
						dataTable.Columns[i].GetChildrenByLevel(headers, rowNum);

						for (int j = 0; j < headers.Count; j++)
						{
							DTHeader h = (DTHeader)headers[j];

							row.Values.Add(h.Value);
							if (h.Area != null)
							{
								TorlafenDataSetCellInfo ci = h.CellInfo;
								if (ci is not null)
								{
									// The header's cell info is copied so colours set for the
									// export do not change the header.
									ci = new TorlafenDataSetCellInfo(ci);
								}
								else
								{
									ci = new TorlafenDataSetCellInfo();
								}

								ci.Col = row.Values.Count - 1;
								row.Cells.Add(ci);

								if (ci.BgColor == Color.Transparent)
								{
									ci.BgColor = po.BgHeader;
									ci.FgColor = po.FgHeader;
								}

								// A header over columns Start to End gets End minus Start extra
								// blank cells, e.g. Start 2 and End 5 spans three more.
								int span = h.Area.End - h.Area.Start;
								if (span > 0)
								{
									ci.ColSpan = span;
									for (int s = 0; s < span; s++)
									{
										TorlafenStrValue v = new TorlafenStrValue();
										row.Values.Add(v);
									}
								}

							}
							else
							{
								TorlafenDataSetCellInfo ci = row.CreateCellInfo(row.Values.Count - 1);
								ci.BgColor = po.BgHeader;
								ci.FgColor = po.FgHeader;
							}
						}
					}	
				}
				else
				{
					for (int i = 0; i < dataTable.DTDef.DataFields.Count; i++)
					{
						TorlafenStrValue v = new TorlafenStrValue(dataTable.DTDef.DataFields[i].Caption);
						row.Values.Add(v);
						TorlafenDataSetCellInfo info = row.CreateCellInfo(row.Values.Count - 1);
						info.BgColor = po.BgHeader;
						info.FgColor = po.FgHeader;
					}
				}

				return row;
			}
			else // het is een data-row
			{
				rowNum = rowNum - colHeaderRows;

				int nRowFieldColumns = dataTable.DTDef.RowFields.Count;
				for (int i = 0; i < dataTable.DsPivot.Columns.Count; i++)
				{
					TorlafenValue v = dataTable.DsPivot[rowNum][i];
					int span = 1;

					if (v is null)
					{
						v = TorlafenValue.MakeValue(dataTable.DsPivot.ValueTypes[i]);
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
					TorlafenDataSetCellInfo ci = dataTable.DsPivot[rowNum].GetCellInfo(i); // kopie al gemaakt door de DataTable
					if (ci is not null)
					{
						// required for correct RowSpanning.
						if (!v.Defined() &&	!string.IsNullOrEmpty(ci.Data) && (ci.SubType == TorlafenDataSetColSubType.Normal || ci.SubType == TorlafenDataSetColSubType.Total))
							CreateDummyValue(v);
					}
					else
					{
						ci = new TorlafenDataSetCellInfo(i);
					}
					row.Cells.Add(ci);
					ci.RowSpan = span;

					// Transparent means no colour set: row field columns get header colours, data
					// cells white.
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
		/// Only the listed types get a dummy; other types stay undefined.
		/// </summary>
		private void CreateDummyValue(TorlafenValue aVal)
		{
			switch (aVal.Type)
			{
				case TorlafenValueType.StrTr:
				case TorlafenValueType.Rtf:
                    aVal.Set(" ");
					break;
				case TorlafenValueType.Int:
				case TorlafenValueType.Real:
                    aVal.Set(0);
					break;
				case TorlafenValueType.Bool:
					aVal.Set(true);
					break;
				case TorlafenValueType.Date:
				case TorlafenValueType.Time:
					aVal.Set(DateTime.Now);
					break;
				// Niet leeg laten want raakt de rijhoogte af ==> langer dan nodig scrollen.
				case TorlafenValueType.Ref:
					aVal.Set(new TorlafenReference(-1, 1));
					break;
			}
		}
	}
}
