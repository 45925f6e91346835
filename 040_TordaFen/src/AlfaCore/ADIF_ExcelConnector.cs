/*
 * Moves tabular data between spreadsheet or delimited text files and the database in both
 * directions, with every step working on the shared xls workbook field. On import, CreateXlsReader
 * opens the file, CreateEntryAttributesFromFile turns the header cells into attributes, and
 * UploadFile walks all matching numbered files. For each file, UploadData reads rows through
 * ReadRow and writes them to the entry's temp table in one transaction. On export,
 * CreateExportFile must run first: it builds the Export sheet, a very hidden ReferenceData sheet
 * holding lookup lists, parameters and the water sign as named ranges, and an optional Help sheet.
 * WriteDataSet then appends records below the captions, and SaveFile writes the workbook to the
 * remembered file name.
 */
using System;
using System.Globalization;
using System.Collections;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.IO;
using QuanoLix;
using QuanoLix.XML;
using FlexCel.Core;
using FlexCel.XlsAdapter;

namespace AlfaCore
{
	public class ADIF_ExcelConnector : IAdifConnector
	{
		/// <summary>
		/// Model source whose DB is used by UploadData and which is handed to AlfaDocMan for
		/// templates; the parameterless constructor leaves it null, so those paths need the other
		/// constructor.
		/// </summary>
		AlfaModelSource ms=null;
		/// <summary>
		/// Export entry remembered by CreateExportFile and read later by WriteDataSet and
		/// CreateHeaderText, so those two depend on CreateExportFile having run.
		/// </summary>
		ADIF_ExportEntry entry=null;
		/// <summary>
		/// Workbook shared by all methods; each CreateXlsReader or CreateExportFile call replaces
		/// it, and UploadData clears it when it finishes.
		/// </summary>
		XlsFile xls=null;
		/// <summary>
		/// One data type per dataset column, set by CreateExportFile from the column name suffixes
		/// and read by WriteDataSet to choose how each value is written.
		/// </summary>
		ADIF_DataType[] typeArray;
		/// <summary>
		/// Workbook format index returned by AddFormat for date cells, using the entry's DateFormat
		/// pattern.
		/// </summary>
		int iDateFormat;
		/// <summary>
		/// Workbook format index for cells formatted as text ("@").
		/// </summary>
		int txtFormat;
		string fileName="";
		/// <summary>
		/// Base height per header line; CreateExportFile multiplies it by the line count and 15, so
		/// a three-line header gets 3 * 20 * 15 = 900.
		/// </summary>
		public static float DefRowHeight=20;
		/// <summary>
		/// Next free row on the Export sheet; CreateExportFile resets it and moves it past the
		/// header and captions, and WriteDataSet advances it once per record, so repeated
		/// WriteDataSet calls append.
		/// </summary>
		int iStartRow=1;

		public ADIF_ExcelConnector()
		{
		}

		public ADIF_ExcelConnector(AlfaModelSource aMS)
		{
			ms=aMS;
		}

		public string FileName
		{
			get
			{ 
				return fileName;
			}
		}

		//Import11
		public void CreateEntryAttributesFromFile(AlfaFileStream aStream, ADIF_ImportEntry anEntry)
		{
			// The header row is ImportStartRow + 1 in the library's 1-based rows (ImportStartRow 0
			// reads row 1), and only the first 255 columns are scanned.
			xls=CreateXlsReader(aStream, anEntry);
			// An empty sheet returns without adding any attributes.
			if (xls.RowCount<1)
				return;

			for (int iCol=0 ; iCol<255 ; iCol++)
			{
				object col=xls.GetCellValue(anEntry.ImportStartRow+1, iCol+1);

				// Empty header cells are skipped, so attributes are appended only for filled
				// columns, and a repeated header name yields a second attribute.
				if (col!=null)
				{
					if (!(col is string))
						col=col.ToString();

					string theColumn=(string)col;
					ADIF_Attribute attr=new ADIF_Attribute();
					attr.Column=theColumn;
					// The DB column name is the upper-cased header after normalizing, e.g. "Order
					// No." becomes "ORDER_NO_".
					attr.DBColumn=NormalizeColumnName(theColumn.ToUpperInvariant());
					anEntry.Attributes.Add(attr);
				}
			}
		}

		/// <summary>
		/// Replaces each listed punctuation character with '_', removes square brackets, cuts the
		/// result to 32 characters and then trims it; "A/B [x]" becomes "A_B_x". Spaces are already
		/// underscores by the time Trim runs, so Trim only strips other whitespace.
		/// </summary>
		string NormalizeColumnName(string aStr)
		{
			aStr=aStr.Replace(' ', '_');
			aStr=aStr.Replace('*', '_');
			aStr=aStr.Replace('.', '_');
			aStr=aStr.Replace(',', '_');
			aStr=aStr.Replace('/', '_');
			aStr=aStr.Replace('\\', '_');
			aStr=aStr.Replace('!', '_');
			aStr=aStr.Replace('-', '_');
			aStr=aStr.Replace('+', '_');
			aStr=aStr.Replace('?', '_');
			aStr=aStr.Replace('@', '_');
			aStr=aStr.Replace(':', '_');
			aStr=aStr.Replace(';', '_');
			aStr=aStr.Replace("[", "");
			aStr=aStr.Replace("]", "");

			if (aStr.Length>32) // Maximum allowed column size in SQL SERVER!
				aStr=aStr.Substring(0, 32);

			return aStr.Trim();
		}

		/// <summary>
		/// Collects files from the top level of anImportDir whose names are aName, optionally
		/// followed by digits, plus anExtension, ignoring case. With "orders" and ".csv",
		/// orders.csv, orders1.csv and ORDERS12.CSV match, but orders_old.csv does not. The list
		/// keeps the order that Directory.GetFiles returns.
		/// </summary>
		AlfaStrArray GetImportFiles(string anImportDir, string aName, string anExtension)
		{
			string [] files=Directory.GetFiles(anImportDir, "*", SearchOption.TopDirectoryOnly);
			AlfaStrArray list=new AlfaStrArray();

			foreach (string fn in files)
			{
				FileInfo fi=new FileInfo(fn);

				if (fi.Extension.Equals(anExtension, StringComparison.InvariantCultureIgnoreCase)
					&& fi.Name.StartsWith(aName, StringComparison.InvariantCultureIgnoreCase))
				{
					// Both parts are escaped so that dots in the name or extension match
					// literally; the cheap extension and prefix test above only narrows the
					// candidates.
					Regex re=new Regex("(?i)^"+Regex.Escape(aName)+"\\d*"+Regex.Escape(anExtension)+"$");

					if (re.IsMatch(fi.Name))
						list.Add(fi.FullName);
				}
			}

			return list;
		}

		/// <summary>
		/// Opens the stream according to its file type, stores the workbook in the xls field and
		/// also returns it. Any type other than the five listed throws an AlfaCoreException naming
		/// the extension.
		/// </summary>
		public XlsFile CreateXlsReader(AlfaFileStream aStream, ADIF_ImportEntry anEntry)
		{
			AlfaFileType ft=aStream.FileType;

			switch (ft)
			{
				case AlfaFileType.CSV:
				case AlfaFileType.TXT:
					xls=new XlsFile(false);
					// Every text column is imported as Text, so delimited values reach ReadRow as
					// strings and are not converted into numbers or dates.
					ColumnImportType [] cjs=new ColumnImportType[255];

					for (int i=0 ; i<cjs.Length ; i++)
					{
						cjs[i]=ColumnImportType.Text;
					}

					// The delimiter defaults to a comma; the exact, case-sensitive word "TAB"
					// selects a tab, and any other setting uses only its first character, so ";;"
					// acts as ';'.
					char delimiter=',';

					if (!string.IsNullOrEmpty(anEntry.Delimiter))
					{
						if (anEntry.Delimiter.Equals("TAB"))
							delimiter='\t';
						else
							delimiter=anEntry.Delimiter[0];
					}

					xls.Open(aStream.Stream, TFileFormats.Text, delimiter, 1, 1, cjs, anEntry.GetRealEncoding(), true);
					// Reads always come from the first sheet.
					xls.ActiveSheet=1;
					break;
				case AlfaFileType.XLS:
				case AlfaFileType.XLSX:
				case AlfaFileType.XLSM:
					xls=new XlsFile(false);
					xls.Open(aStream.Stream);
					xls.ActiveSheet=1;
					break;
				default:
					throw new AlfaCoreException(String.Format(Tr.Translate("Unknown file type {0}."), aStream.GetExtension()));
			}

			return xls;
		}

		/// <summary>
		/// Imports every file in anImportDir that matches aFileName's base name with an optional
		/// numeric suffix, and returns the total number of rows written. For "orders.csv",
		/// orders.csv, orders2.csv and so on are all imported. If no file matches, it returns 0
		/// without touching the database.
		/// </summary>
		public int UploadFile(string anImportDir, ADIF_ImportEntry anEntry, string aFileName, NameValueCollection aParams)
		{
			FileInfo fi=new FileInfo(aFileName);

			// A name without an extension cannot be matched, so it is rejected before the
			// directory is searched.
			if (fi.Extension=="")
				throw new AlfaCoreException(String.Format(Tr.Translate("Invalid file name: {0}"), aFileName));

			string fn=fi.Name.Replace(fi.Extension, "");
			AlfaStrArray files=GetImportFiles(anImportDir, fn, fi.Extension);
	
			if (files.Count==0)
				return files.Count;

			int uploadedRows=0;

			for (int i=0 ; i<files.Count ; i++)
			{
				using (Stream stream=File.OpenRead(files[i]))
				{
					AlfaFileStream aStream=new AlfaFileStream(files[i],stream);
					// The stream is disposed before UploadData reads xls, so the reader must
					// already hold the whole file once Open returns.
					xls=CreateXlsReader(aStream,anEntry);
				}

				// Only the first file initializes the entry and supplies the parameters and the
				// water sign; later files contribute data rows only.
				if (i==0)
				{
					anEntry.InitFromSource(xls);
					ReadParameters(anEntry, aParams);
					anEntry.WaterSign=ReadWaterSign(xls);
				}

				// Each UploadData call runs its own transaction, so if a later file fails, the
				// files already imported have already been committed.
				uploadedRows+=UploadData(anEntry, i==0);
			}

			return uploadedRows;
		}

		/// <summary>
		/// Reads "key=value" lines from the left column of the ADIF_PARAMS named range that
		/// CreateParametersRange writes on export. It does nothing unless the entry asks for
		/// parameters. Only lines that split into exactly two parts are used, and a repeated key
		/// overwrites the earlier one. Any error is logged and swallowed, so a damaged parameter
		/// area does not stop the import.
		/// </summary>
		void ReadParameters(ADIF_ImportEntry anEntry, NameValueCollection aParams)
		{
			if (anEntry.ReadParameters)
			{
				try
				{
					int index=xls.FindNamedRange("ADIF_PARAMS", 0);

					if (index!=-1)
					{
						TXlsNamedRange range=xls.GetNamedRange(index);
						int iCurrentSheet=xls.ActiveSheet;

						try
						{
							xls.ActiveSheet=range.SheetIndex;

							for (int iRow=range.Top ; iRow<=range.Bottom ; iRow++)
							{
								object val=xls.GetCellValue(iRow, range.Left);
							
								if (val!=null)
								{
									string s=val.ToString();

									if (!string.IsNullOrEmpty(s))
									{
										AlfaStrArray prm=new AlfaStrArray(s, '=');

										if (prm.Count==2)
											aParams[prm[0]]=prm[1];
									}
								}
							}
						}
						finally
						{
							// The active sheet is restored, because UploadData reads data rows
							// from whichever sheet is active.
							xls.ActiveSheet=iCurrentSheet;
						}
					}
				}
				catch (Exception e)
				{
					LogHelper.WriteDebug(LogSubjects.Import, e.Message, e);
				}
			}
		}

		//Import110
		int UploadData(ADIF_ImportEntry anEntry, bool bFirstFile)
		{
			// Writes the data rows of the current xls workbook into the entry's temp table inside
			// one transaction, and returns the number of non-blank rows written.
			int cntRows=xls.RowCount;
			AlfaDbWriter dbWriter=null;
			int TransactionCounter=0;
			bool bulkProcess=anEntry.Scheme.DbBulkProccessing;
			ms.DB.StartTransaction();
			bool bCommit=false;
			int importedRecords=0;
			AlfaHTMLTextSupport htmlTxtSupport=new AlfaHTMLTextSupport();

			try
			{
				dbWriter=ms.DB.CreateWriter(DbWriteOperation.Insert);
				dbWriter.Open(anEntry.TempDBTable);

				// Each attribute is bound to its temp table column; DBFieldIndex -1 means the
				// table has no such column, and that value is then read but not stored.
				for (int i=0 ; i<anEntry.Attributes.Count ; i++)
				{
					ADIF_Attribute attr=(ADIF_Attribute)anEntry.Attributes[i];

					if (!string.IsNullOrEmpty(attr.DBColumn))
					{
						attr.DBFieldIndex=dbWriter.GetFieldIndex(attr.DBColumn);

						if (attr.DBFieldIndex!=-1)
							attr.DBFieldType=dbWriter.GetFieldType(attr.DBFieldIndex);
					}
				}

				// Data in the first file starts right below its header at ImportStartRow + 1, so
				// ImportStartRow 0 gives row 2. Later files always start at row 2 and ignore
				// ImportStartRow.
				int iRowFrom=2;

				if (bFirstFile)
					iRowFrom=anEntry.ImportStartRow+2;

				for (int iRow=iRowFrom ; iRow<=cntRows ; iRow++)
				{
					ArrayList aRow=ReadRow(iRow, anEntry);

					// Rows where every mapped cell is empty are skipped and are not counted.
					if (IsEmptyArray(aRow))
						continue;

					dbWriter.AddRecord();
					importedRecords++;
					TransactionCounter++;
					// ReadRow adds one value for each attribute whose ColumnIndex is not -1, in
					// attribute order. tmp must therefore advance for those attributes even when
					// they have no DB column, which is why the ColumnIndex check comes before the
					// read and the DBFieldIndex check after it.
					int tmp=0;

					for (int i=0 ; i<anEntry.Attributes.Count ; i++)
					{
						ADIF_Attribute attr=(ADIF_Attribute)anEntry.Attributes[i];

						if (attr.ColumnIndex==-1)
							continue;

						object val=aRow[tmp++];

						if (attr.DBFieldIndex==-1)
							continue;

						if (val==null)
							dbWriter.PutEmptyField(attr.DBFieldIndex);
						else
						{
							anEntry.WriteDataField(attr, dbWriter, val);
							UpdateTextFields(anEntry, attr, dbWriter, val, htmlTxtSupport);
						}
					}

					// Pending records are flushed every 1000 rows, either in bulk or as normal
					// changes depending on the scheme. With 2500 rows, flushes happen at 1000 and
					// 2000, and the final 500 go in the flush after the loop.
					if (TransactionCounter==1000)
					{
						TransactionCounter=0;

						if (bulkProcess)
							dbWriter.ApplyBulk();
						else
							dbWriter.ApplyChanges();
					}
				}

				if (TransactionCounter>0)
				{
					TransactionCounter=0;

					if (bulkProcess)
						dbWriter.ApplyBulk();
					else
						dbWriter.ApplyChanges();
				}

				// Reached only after the last flush, so any exception makes EndTransaction receive
				// false.
				bCommit=true;
			}
			finally
			{
				// The workbook is dropped, so UploadFile must create a new reader before importing
				// the next file.
				xls=null;

				if (dbWriter!=null)
				{
					dbWriter.Close();
				}

				ms.DB.EndTransaction(bCommit);
			}

			return(importedRecords);
		}

		/// <summary>
		/// For Text attributes that have an input format, also fills the companion columns DBColumn
		/// + "_RT" and DBColumn + "_PT" when they exist. For PlainText input, _RT gets
		/// ConvertPlainToHTML of the value and _PT gets the value unchanged; for other formats, _RT
		/// gets the value unchanged and _PT gets ConvertHTMLtoPlain. WriteDataField writes to
		/// attr.DBFieldIndex, so the index is pointed at each companion column in turn and then
		/// restored. If _RT is missing, _PT is not tried either.
		/// </summary>
		void UpdateTextFields(ADIF_ImportEntry anEntry, ADIF_Attribute anAttr, AlfaDbWriter dbWriter, object aVal, AlfaHTMLTextSupport anHtmlTxtSupport)
		{
			if (anAttr.DataType != ADIF_DataType.Text || anAttr.InputTextFormat == TextFormat.None)
				return;

			int idx = anAttr.DBFieldIndex;
			string fieldName = anAttr.DBColumn + "_RT";
			anAttr.DBFieldIndex = dbWriter.GetFieldIndex(fieldName);

			if (anAttr.DBFieldIndex == -1)
			{
				anAttr.DBFieldIndex = idx;
				return;
			}

			string val = anAttr.InputTextFormat == TextFormat.PlainText ? anHtmlTxtSupport.ConvertPlainToHTML(aVal.ToString()) : aVal.ToString();
			anEntry.WriteDataField(anAttr, dbWriter, val);
			fieldName = anAttr.DBColumn + "_PT";
			anAttr.DBFieldIndex = dbWriter.GetFieldIndex(fieldName);

			if (anAttr.DBFieldIndex == -1)
			{
				anAttr.DBFieldIndex = idx;
				return;
			}

			val = anAttr.InputTextFormat == TextFormat.PlainText ? aVal.ToString() : anHtmlTxtSupport.ConvertHTMLtoPlain(aVal.ToString());
			anEntry.WriteDataField(anAttr, dbWriter, val);
			// Restore original DBField index
			anAttr.DBFieldIndex = idx;
		}


		/// <summary>
		/// Returns true also for a list with no items, so a row is skipped when the entry has no
		/// mapped columns.
		/// </summary>
		bool IsEmptyArray(System.Collections.ArrayList anArray)
		{
			for (int i=0 ; i<anArray.Count ; i++)
			{
				if (anArray[i]!=null)
					return false;
			}

			return true;
		}

		//Import170
		System.Collections.ArrayList ReadRow(int row, ADIF_ImportEntry anEntry)
		{
			System.Collections.ArrayList aRow=new ArrayList();

			for (int i=0 ; i<anEntry.Attributes.Count ; i++)
			{
				ADIF_Attribute attr=(ADIF_Attribute)anEntry.Attributes[i];

				try
				{
					int col=attr.ColumnIndex;

					if (col==-1)
						continue;

					object xlsVal=xls.GetCellValue(row, col);

					if (xlsVal==null)
					{
						aRow.Add(xlsVal);
						continue;
					}

					if (xlsVal is double)
					{
						if (attr.DataType == ADIF_DataType.Real)
						{
							aRow.Add(xlsVal);
						} 
						else if (attr.DataType == ADIF_DataType.Date)
						{
							try
							{
								xlsVal=DateTime.FromOADate((double)xlsVal);
							}
							catch (Exception e)
							{
								LogHelper.WriteDebug(LogSubjects.Import, e.Message, e);
							}

							aRow.Add(xlsVal);
						}
						else if (attr.DataType == ADIF_DataType.Integer)
						{
							xlsVal=(int)(double)xlsVal;
							aRow.Add(xlsVal);
						}
						else if(attr.DataType == ADIF_DataType.Boolean)
						{
							if( (double)xlsVal == 0)
								aRow.Add(false);
							else
								aRow.Add(true);
						}
						else
						{
							aRow.Add(xlsVal.ToString());
						}
					}
					else if (xlsVal is int)
					{
						if (attr.DataType==ADIF_DataType.Integer)
						{
							aRow.Add(xlsVal);
						} 
						else if (attr.DataType == ADIF_DataType.Date)
						{
							try
							{
								xlsVal=DateTime.FromOADate((int)xlsVal);
							}
							catch (Exception e)
							{
								LogHelper.WriteDebug(LogSubjects.Import, e.Message, e);
							}

							aRow.Add(xlsVal);
						}
						else if (attr.DataType == ADIF_DataType.Real)
						{
							xlsVal=(double)(int)xlsVal;
							aRow.Add(xlsVal);
						}
						else if(attr.DataType == ADIF_DataType.Boolean)
						{
							if((int)xlsVal==0)
								aRow.Add(false);
							else
								aRow.Add(true);
						}
						else
						{
							aRow.Add(xlsVal.ToString());
						}
					}
					else if (xlsVal is string)
					{
						string s=(string)xlsVal;
						s=s.Replace("\n", "\r\n"); // when sheet cell has set "WarpText"
						aRow.Add(s);
					} 
					else
					{
						aRow.Add(xlsVal);
					}
				}
				catch (Exception e)
				{
					// A cell that fails to read is logged and contributes no value to the row.
					LogHelper.WriteDebug(LogSubjects.Import, e.Message, e);
				}
			}
	
			return aRow;
		}

		/// <summary>
		/// Finds a global property by name ignoring case, with a linear scan that returns the first
		/// match, or null if none matches.
		/// </summary>
		private AlfaProperty GetClassProperty(AlfaClass aClass, string aName)
		{
			aName = aName.ToUpperInvariant();

			for (int i = 0; i < aClass.GlobalProperties.Count; i++)
			{
				if (aClass.GlobalProperties[i].Name.ToUpperInvariant().CompareTo(aName) == 0)
					return aClass.GlobalProperties[i];
			}

			return null;
		}

		//Export210
		public void CreateExportFile(ADIF_ExportEntry anEntry, AlfaDataSet ds, string aFileName, NameValueCollection aParams, int iFileNum)
		{
			entry=anEntry;
			fileName=aFileName;
			int iSheets = 1;

			if (anEntry.Attributes.Count>0 || anEntry.SaveParameters)
				iSheets++;

			if (anEntry.GenerateDoc)
				iSheets++;

			xls = new XlsFile(true);
			string templName = anEntry.ExportFileTemplate.Trim();

			if (!string.IsNullOrEmpty(templName))
			{
				AlfaDocMan dm = new AlfaDocMan(ms);
				dm.DownloadDocument(templName, aFileName);
				xls.Open(aFileName);
			}
			else
				xls.NewFile(iSheets);

			xls.ActiveSheet = 1;
			xls.SheetName = "Export";

			if (anEntry.Attributes.Count>0 || anEntry.SaveParameters)
			{
				xls.ActiveSheet=2;
				xls.SheetName="ReferenceData";
				xls.ActiveSheetByName="ReferenceData";
				// VeryHidden keeps the lookup lists, parameters and water sign out of the user's
				// sheet list.
				xls.SheetVisible = TXlsSheetVisible.VeryHidden;
				int iRow=1;
				// Tracks range names already written, so a RangeObject shared by several
				// attributes is written only once; ranges with empty datasets are skipped.
				Hashtable done=new Hashtable();

				for (int i=0 ; i<anEntry.Attributes.Count ; i++)
				{
					ADIF_Attribute attr=(ADIF_Attribute)anEntry.Attributes[i];

					if (attr.RangeObject!=null)
					{
						if (!done.ContainsKey(attr.RangeObject.Name) 
							&& !AlfaDataSet.IsNullOrEmpty(attr.RangeObject.DataSet))
						{
							done[attr.RangeObject.Name]=attr.RangeObject.Name;
							iRow=CreateReferenceRange(attr, iRow);
						}
					}
				}

				// Fill of parameters
				iRow=CreateParametersRange(aParams, iRow);

				// WaterSign

				if (!string.IsNullOrEmpty(anEntry.Scheme.WaterSign))
					iRow=CreateWaterSignRange(xls, anEntry.Scheme.WaterSign, iRow);
			}

			xls.ActiveSheetByName="Export";
			anEntry.GetDateFormat();
			string booleanColumn="[boolean]";
			string dateColumn="[date]";

			// Each column defaults to String, and the [boolean] and [date] suffixes are stripped
			// before the caption lookup. Both checks run in order, so "X[date][boolean]" first
			// becomes Boolean with name "X[date]" and then ends up as Date with name "X".
			typeArray=new ADIF_DataType[ds.Columns.Count];
			TFlxFormat format;

			// The default format is cloned so that adding these formats does not change the
			// default cell format.
			format=(TFlxFormat)xls.GetDefaultFormat.Clone();
			format.Format=anEntry.DateFormat;
			iDateFormat=xls.AddFormat(format);

			format=(TFlxFormat)xls.GetDefaultFormat.Clone();
			format.Format="@";
			txtFormat=xls.AddFormat(format);
				
			iStartRow=1;
			string header=anEntry.HeaderText.Trim();

			if (iFileNum==0) // Only for first file!
			{
				if (!string.IsNullOrEmpty(header))
				{
					header=CreateHeaderText(header, aParams);
					AlfaStrArray lines=new AlfaStrArray();

					lines.Set(header);

					// The header spans columns 1 to 10 of its row, in bold text on a solid fill,
					// and gets a row height of one DefRowHeight step per line.
					format = (TFlxFormat)xls.GetDefaultFormat.Clone();
					format.WrapText = true;
					xls.MergeCells(iStartRow, 1, iStartRow, 10);
					format.Format = "@";
					format.Font.Color = TExcelColor.FromArgb(0xC0, 0x00, 0x00);
					format.Font.Style |= TFlxFontStyles.Bold;
					format.FillPattern.Pattern = TFlxPatternStyle.Solid;
					format.FillPattern.FgColor = TExcelColor.FromArgb(0xC3, 0xD6, 0x9B, 0);
					int fmt = xls.AddFormat(format);
					string txt = header.Replace("\r\n", "\n");

					xls.SetCellValue(iStartRow, 1, txt);
					xls.SetCellFormat(iStartRow, 1, fmt);
					xls.SetRowHeight(iStartRow, (int)(lines.Count * DefRowHeight * 15));
					iStartRow++;
				}
			}

			for (int i = 0; i < ds.Columns.Count; i++)
			{
				typeArray[i]=ADIF_DataType.String;
				string col = (string)ds.Columns[i];

				if (col.EndsWith(booleanColumn))
				{
					typeArray[i]=ADIF_DataType.Boolean;
					col = col.Replace(booleanColumn, "");
				}

				if (col.EndsWith(dateColumn))
				{
					typeArray[i]=ADIF_DataType.Date;
					col = col.Replace(dateColumn, "");
				}

				string text = col;
				var attribute = anEntry.Attributes.FindByColumn(col);

				if (attribute != null && attribute.Caption != "")
					text = attribute.Caption;

				// Columns are 1-based and shifted by ExportStartColumn; with ExportStartColumn 0,
				// dataset column 0 goes to column 1.
				var iCol=anEntry.ExportStartColumn + i + 1;

				xls.SetCellValue(iStartRow, iCol, text);

				if (attribute != null && attribute.RangeObject != null
					&& !AlfaDataSet.IsNullOrEmpty(attribute.RangeObject.DataSet))
				{
					// Validation runs from the first data row down to the absolute row
					// ExcelMaxRecords, so the rows above it are not counted in that limit.
					int iMaxRec=anEntry.ExcelMaxRecords;
					ReferenceRange(iCol, attribute.RangeObject.Name, iStartRow + 1, iMaxRec);
				}
			}

			// iStartRow now points at the first data row that WriteDataSet will fill.
			iStartRow++;

			// Writes one Help row per attribute that has GenerateDoc and comments: the translated
			// caption, or the column name, in bold in column 1, and the wrapped comments in column
			// 2. The Export sheet is made active again afterwards.
			if (anEntry.GenerateDoc)
			{
				xls.ActiveSheet=3;
				xls.SheetName="Help";
				xls.SheetVisible = TXlsSheetVisible.Visible;
				int irw=1;
				TFlxFormat fmtH=(TFlxFormat)xls.GetDefaultFormat.Clone();
				fmtH.VAlignment=TVFlxAlignment.top;
				fmtH.WrapText=false;
				fmtH.Format="@";
				fmtH.Font.Style|=TFlxFontStyles.Bold;
				int fmt1=xls.AddFormat(fmtH);
				TFlxFormat fmtD=(TFlxFormat)xls.GetDefaultFormat.Clone();
				fmtD.VAlignment=TVFlxAlignment.top;
				fmtD.WrapText=true;
				fmtD.Format="@";
				int fmt2=xls.AddFormat(fmtD);

				for (int i=0 ; i<anEntry.Attributes.Count ; i++)
				{
					ADIF_Attribute attribute=(ADIF_Attribute)anEntry.Attributes[i];

					if (attribute.GenerateDoc && !string.IsNullOrEmpty(attribute.Comments))
					{
						if (!string.IsNullOrEmpty(attribute.Caption))
							xls.SetCellValue(irw, 1, Tr.TranslateMM(attribute.Caption));
						else
							xls.SetCellValue(irw, 1, attribute.Column);

						xls.SetCellFormat(irw, 1, fmt1);

						xls.SetCellValue(irw, 2, attribute.Comments.Replace("\r\n","\n"));
						xls.SetCellFormat(irw, 2, fmt2);
						xls.SetAutoRowHeight(irw, true);
						irw++;
					}
				}

				xls.AutofitCol(1, 2, false, 1.1f);
				xls.ActiveSheetByName="Export";
			}
		}


		//Export211
		int CreateWaterSignRange(XlsFile xls, string aText, int aRow)
		{
			TFlxFormat strFmt=xls.GetDefaultFormat;
			strFmt.Format="@";
			strFmt.WrapText=false;
			strFmt.Locked=false;
			int row1=aRow;
			int col=1;
			xls.SetCellValue(aRow, col, aText);
			aRow++;
			TXlsNamedRange range=new TXlsNamedRange("ADIF_WATERSIGN", 0, 0, "='ReferenceData'!$A$"+row1+":$A$"+aRow);
			range.Name="ADIF_WATERSIGN";
			xls.SetNamedRange(range);

			return aRow+2;
		}

		//Export212
		public void WriteDataSet(AlfaDataSet ds)
		{
			for (int r=0 ; r<ds.Count ; r++)
			{
				int rowCur=iStartRow;
				iStartRow++;

				for (int i=0 ; i<ds.Columns.Count ; i++)
				{
					var col = entry.ExportStartColumn + i + 1;
					ADIF_DataType type = typeArray[i];
					AlfaValue dsVal = ds[r][i];

					if (!dsVal.Defined()) // ds[r][i] must be TorlafenValue or better string compare will be needed!
						continue;

					switch (dsVal.Type)
					{
						case AlfaValueType.Integer:
							if (type==ADIF_DataType.Boolean)
							{
								int val=((AlfaIntValue)dsVal).Datum;

								if (val==0)
									xls.SetCellValue(rowCur, col, entry.BooleanFalseValue);
								else
									xls.SetCellValue(rowCur, col, entry.BooleanTrueValue);
							}
							else
								xls.SetCellValue(rowCur, col, ((AlfaIntValue)dsVal).Datum);

							break;
						case AlfaValueType.Real:
							if (type==ADIF_DataType.Boolean)
							{
								double val=((AlfaRealValue)dsVal).Datum;

								if (val>0)
									xls.SetCellValue(rowCur, col, entry.BooleanTrueValue);
								else
									xls.SetCellValue(rowCur, col, entry.BooleanFalseValue);
							}
							else
								xls.SetCellValue(rowCur, col, ((AlfaRealValue)dsVal).Datum);
							break;
						case AlfaValueType.Boolean:
							bool bVal=((AlfaBoolValue)dsVal).Datum;

							if (bVal==false)
								xls.SetCellValue(rowCur, col, entry.BooleanFalseValue);
							else
								xls.SetCellValue(rowCur, col, entry.BooleanTrueValue);

							break;
						case AlfaValueType.Bindata:
						case AlfaValueType.String:
							{
							string val=dsVal.ToString();

							if (type==ADIF_DataType.Boolean)
							{
								if (val.ToLowerInvariant().Equals("true"))
									xls.SetCellValue(rowCur, col, entry.BooleanTrueValue);
								else
									xls.SetCellValue(rowCur, col, entry.BooleanFalseValue);
							}
							else if (type==ADIF_DataType.Date)
							{
								try
								{
									// A date string must match entry.DateFormat exactly; if it
									// does not, the error is logged and the cell stays empty.
									DateTime dt=DateTime.ParseExact(val,entry.DateFormat,CultureInfo.InvariantCulture);
									double dtnum=dt.ToOADate();
									xls.SetCellValue(rowCur, col, dtnum);
									xls.SetCellFormat(rowCur, col, iDateFormat);
								}
								catch (Exception e)
								{
									LogHelper.WriteDebug(LogSubjects.Import, e.Message, e);
								}
							} 
							else
							{
								val=val.Replace("\r\n", "\n"); // otherwise lines will not be displayed!!!
								val=val.Replace("\t", "    ");  // format so that users do not need to configure his/her TAB size!!!
								xls.SetCellValue(rowCur, col, val);
								xls.SetCellFormat(rowCur, col, txtFormat);  // format for ODBC source otherwise some numeric may get converted to boolean instead of being text.
							}
							}
							break;
						case AlfaValueType.Time:
						case AlfaValueType.DateTime:
							// Time values also get the date format set in CreateExportFile.
							DateTime dtm=((AlfaDateTimeValue)dsVal).Datum;
							double tm=dtm.ToOADate();
							xls.SetCellValue(rowCur, col, tm);
							xls.SetCellFormat(rowCur, col, iDateFormat);
							break;
						default:
							xls.SetCellValue(rowCur, col, dsVal.ToString());
							break;
					}
				}
			}
		}

		//Export214
		public void SaveFile()
		{
			xls.Save(fileName);
		}


		/// <summary>
		/// Writes one "key=value" line per parameter that has a value, skipping alfaLoginPassword
		/// in any case, and names them ADIF_PARAMS for ReadParameters. With a=1, b empty and c=3
		/// starting at row 7, A7 and A8 are written and the range is A7:A9; the extra empty cell is
		/// ignored by readers, which skip nulls, and the method returns 11.
		/// </summary>
		int CreateParametersRange(NameValueCollection aParams, int aRow)
		{
			TFlxFormat strFmt=xls.GetDefaultFormat;
			strFmt.Format="@";
			strFmt.WrapText=false;
			strFmt.Locked=false;
			int row1=aRow;
			int col=1;
			string [] keys=aParams.AllKeys;

			for (int i=0 ; i<keys.Length ; i++)
			{
				string val=aParams[keys[i]];

				if (string.IsNullOrEmpty(val)
					|| keys[i].Equals("alfaLoginPassword", StringComparison.InvariantCultureIgnoreCase))
					continue;

				string text=keys[i]+"="+val;
				xls.SetCellValue(aRow, col, text);
				aRow++;
			}

			TXlsNamedRange range=new TXlsNamedRange("ADIF_PARAMS", 0, 0, "='ReferenceData'!$A$"+row1+":$A$"+aRow);
			range.Name="ADIF_PARAMS";
			xls.SetNamedRange(range);

			return aRow+2;
		}


		string CreateHeaderText(string aHeader, NameValueCollection aParams)
		{
			foreach (string key in aParams.AllKeys)
			{
				string param=key;
				string val=aParams[param];

				if (!param.StartsWith("@"))
					param="@"+param;

				if (!entry.Scheme.ParamBackwardCompatibilityMode)
				{
					AlfaParameterDef pardef=entry.Scheme.Parameters[param];

					if (pardef==null) // Do not export undefined parameters
						continue;

					if (pardef.Type==AlfaValueType.Bindata || pardef.Type==AlfaValueType.String)
					{
						AlfaStrArray lines=new AlfaStrArray();
						val=val.Replace("\\r\\n", "\r\n"); // the excel reader delivers \\r\\n
						lines.SetFromText(val);
						val="";

						for (int i=0; i<lines.Count; i++)
						{
							if (i>0)
								val+=",";

							val+="'"+AlfaSql.GetSqlString(lines[i])+"'";
						}
					}
				}

				if (string.IsNullOrEmpty(val))
					aHeader=aHeader.Replace(param, "");
				else
					aHeader=aHeader.Replace(param, val);
			}

			return aHeader;
		}


		/// <summary>
		/// Writes a lookup list starting with a single-space cell, so the list offers a blank
		/// choice first, followed by one display image per dataset record. It names the cells after
		/// the RangeObject and stores the range's rows on it. With aRow 1 and three records, the
		/// range is A1:A4 (StartRow 1, EndRow 4) and the method returns 6.
		/// </summary>
		int CreateReferenceRange(ADIF_Attribute anAttr, int aRow)
		{
			AlfaDataSet ds=anAttr.RangeObject.DataSet;
			TFlxFormat strFmt=xls.GetDefaultFormat;
			strFmt.Format="@";
			strFmt.WrapText=false;
			strFmt.Locked=false;
			int row1=aRow;
			int col=1;
			xls.SetCellValue(aRow, col, " ");
	
			for (int i=0 ; i<ds.Count ; i++)
			{
				aRow++;

				AlfaRefImage refImage = ds.GetRefImage(i, " ");
				strFmt.Format="@";
				xls.SetCellValue(aRow, col, refImage.Image);
			}

			TXlsNamedRange range=new TXlsNamedRange(anAttr.RangeObject.Name, 0, 0, 
				"='ReferenceData'!$A$"+row1+":$A$"+aRow);
			range.Name=anAttr.RangeObject.Name;
			xls.SetNamedRange(range);
			anAttr.RangeObject.StartRow=row1;
			anAttr.RangeObject.EndRow=aRow;

			return aRow+2;
		}


		/// <summary>
		/// Adds a list validation to column aCol of the Export sheet, from aStartRow to anEndRow,
		/// taking its choices from the named range; an entry outside the list gets a stop message.
		/// </summary>
		void ReferenceRange(int aCol, string aRangeName, int aStartRow, int anEndRow)
		{
			xls.ActiveSheetByName="Export";
			TDataValidationInfo dvi=new TDataValidationInfo(TDataValidationDataType.List, TDataValidationConditionType.Between, 
				"="+aRangeName,null, false, true, false, true, "Error!", "Error occurred!", true, "Value needed!", string.Empty, TDataValidationIcon.Stop);
			xls.AddDataValidation(new TXlsCellRange(aStartRow, aCol, anEndRow, aCol), dvi);
		}

		//Import220
		public static NameValueCollection ReadParameters(string aFileName)
		{
			NameValueCollection aParams=new NameValueCollection();
			XlsFile xls=new XlsFile(false);
			xls.Open(aFileName);

			try
			{
				int index=xls.FindNamedRange("ADIF_PARAMS", 0);

				if (index!=-1)
				{
					TXlsNamedRange range=xls.GetNamedRange(index);
					xls.ActiveSheet=range.SheetIndex;

					for (int iRow=range.Top ; iRow<=range.Bottom ; iRow++)
					{
						object val=xls.GetCellValue(iRow, range.Left);
							
						if (val!=null)
						{
							string s=val.ToString();

							if (!string.IsNullOrEmpty(s))
							{
								AlfaStrArray prm=new AlfaStrArray(s, '=');

								if (prm.Count==2)
									aParams[prm[0]]=prm[1];
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				LogHelper.WriteDebug(LogSubjects.Import, e.Message, e);
			}

			return aParams;
		}

		//Import221
		public static ADIF_WaterSign ReadWaterSign(string aFileName)
		{
			// Open sits outside any try block, so a file that cannot be opened throws to the
			// caller.
			XlsFile xls=new XlsFile(false);
			xls.Open(aFileName);
			return ReadWaterSign(xls);
		}

		/// <summary>
		/// Returns the first non-empty cell in the left column of ADIF_WATERSIGN as a water sign,
		/// or null when the range is missing, every cell is empty or an error is logged. The active
		/// sheet is restored even after an early return, because UploadFile calls this before
		/// UploadData reads rows from the active sheet.
		/// </summary>
		public static ADIF_WaterSign ReadWaterSign(XlsFile xls)
		{
			int iCurrentSheet=xls.ActiveSheet;

			try
			{
				int index=xls.FindNamedRange("ADIF_WATERSIGN", 0);

				if (index!=-1)
				{
					TXlsNamedRange range=xls.GetNamedRange(index);
					xls.ActiveSheet=range.SheetIndex;

					for (int iRow=range.Top ; iRow<=range.Bottom ; iRow++)
					{
						object val=xls.GetCellValue(iRow, range.Left);
							
						if (val!=null)
						{
							string s=val.ToString();

							if (!string.IsNullOrEmpty(s))
							{
								return new ADIF_WaterSign(s);
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				LogHelper.WriteDebug(LogSubjects.Import, e.Message, e);
			}
			finally
			{
				xls.ActiveSheet=iCurrentSheet;
			}
	
			return null;
		}
	}
}
