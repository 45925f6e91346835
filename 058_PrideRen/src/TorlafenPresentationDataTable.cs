/*
 * Turns the rows returned by a control's query into a pivot-style table split into pages, and
 * keeps the table layout and view state between loads. GetObjectData runs the query. PrepareTable
 * then picks a definition (the user context, else the report XML, else an empty default), drops
 * fields naming missing columns and builds the table. RestoreRunTimeSettings and CreatePages bring
 * back the saved page and cell expansion. SaveRunTimeSettings writes view state to the solution
 * settings and the definition to the view context, where the next PrepareTable finds it.
 */
using QuanoLix;
using AlfaCore;
using ObdaLix;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace PrideRen
{
	public class AlfaPresentationDataTable : AlfaPresentationDataSet
	{
		//=========================================================
		// Variables
		//=========================================================
		protected AlfaDataTable dataTable = null;
		/// <summary>
		/// Holds the single selected object. Empty means nothing is selected, and GetSelection then
		/// returns an empty array.
		/// </summary>
		protected AlfaReference selectedRef = AlfaReference.Empty;
		DTWebSettings settings = null;
		TimeSpan dsTime = TimeSpan.MinValue;
		TimeSpan pvTime = TimeSpan.MinValue;
		List<DTPage> pages = new List<DTPage>();
		DTConfig dtConfig = new DTConfig();
		AlfaSqlQuery alfaQuery = null;
		Color bgHeader = Color.White;
		Color fgHeader = Color.Black;

		//=========================================================
		// TorlafenPresentationDataTable
		//=========================================================
		public AlfaPresentationDataTable()
		{
		}

		//=========================================================
		// TorlafenPresentationDataTable
		//=========================================================
		public AlfaPresentationDataTable(AlfaView aView, AlfaControl aControl) :
			base(aView, aControl)
		{
		    // Settings must be assigned before its Key is set, because the field starts as null.
		    // Saving and restoring both use this key in the solution settings store.
		    Settings = new DTWebSettings();
			settings.Key = DTWebSettings.CreateHashKey(this);
			dtConfig.ReadDefinition(ms);
			pager.PageSize = dtConfig.PageSize;
		}

		//=========================================================
		// Properties
		//=========================================================
		public AlfaDataTable DataTable
		{
			get { return dataTable; }
			set { dataTable = value; }
		}
		public AlfaSqlQuery AlfaQuery
		{
			get { return alfaQuery; }
			set { alfaQuery = value; }
		}
		public TimeSpan DsTime
		{
			get { return dsTime; }
			set { dsTime = value; }
		}
		public TimeSpan PvTime
		{
			get { return pvTime; }
			set { pvTime = value; }
		}
		public DTWebSettings Settings
		{
			get { return settings; }
			set { settings = value; }
		}
		public List<DTPage> Pages
		{
			get { return pages; }
		}
		public DTConfig Config
		{
			get { return dtConfig; }
			set { dtConfig = value; }
		}
		public Color BgHeader
		{
			get { return bgHeader; }
			set { bgHeader = value; }
		}
		public Color FgHeader
		{
			get { return fgHeader; }
			set { fgHeader = value; }
		}

	
		//=========================================================
		// RescanInternal
		//---------------------------------------------------------
		protected override void RescanInternal()
		{
			// Marks the presentation as rescanned and re-enables the buttons and view mode. It
			// then reloads the data, which also rebuilds the table and pages.
			bRescaned = true;
			EnableAllButtons(true);
			SetPOViewMode();
			GetObjectData();
		}


		//=========================================================
		// PreprocessRedirected
		//---------------------------------------------------------
		public override (bool, AlfaReference) PreprocessRedirectedToButtonEvent(
			PresentationEvent ev, AlfaPresentationManager pm, AlfaButton anAssociatedButton
		)
		{
			// Needs a payload and a non-empty data set. The payload must carry a "result"
			// reference string, a "cell_pos" string, and "xscroll" and "yscroll" ints; the
			// unboxing casts throw if those keys hold another type.
			if (ev.EventPayload == null || AlfaDataSet.IsNullOrEmpty(dataSet))
			{
				return (false, AlfaReference.Empty);
			}
			AlfaReference aRef = new AlfaReference((string)ev.EventPayload["result"]);
			if (AlfaReference.IsNullOrEmpty(aRef))
			{
				return (false, AlfaReference.Empty);
			}
			SetSelection(new AlfaRefArray(aRef));
			settings.CellPos = (string)ev.EventPayload["cell_pos"];
			settings.ScrollX = (int)ev.EventPayload["xscroll"];
			settings.ScrollY = (int)ev.EventPayload["yscroll"];
			SaveRunTimeSettings();
			return (true, aRef);
		}

		//=========================================================
		// PreprocessQuery
		//---------------------------------------------------------
		public override string PreprocessQuery(string aQuery)
		{
			// Only AQL text is rewritten, by AnalyzeAQL; any other query passes through unchanged.
			if (AlfaSqlParser.IsAQL(aQuery))
			{
				return AnalyzeAQL(aQuery);
			}
			return aQuery;
		}

		//=========================================================
		// Clear
		//---------------------------------------------------------
		public override void Clear()
		{
			base.Clear();
			dataTable = null;
		}

		//=========================================================
		// SetHeaderColors
		//---------------------------------------------------------
		public void SetHeaderColors(string aBGStr, string aFGStr)
		{
			// Each string is expected as three leading characters followed by a parenthesised red,
			// green, blue list. For example, "rgb(10, 20, 30)" becomes "(10, 20, 30)", then "10,
			// 20, 30", giving Color.FromArgb(10, 20, 30). Parse throws on non-numbers, and
			// FromArgb throws on values outside 0 to 255.
			char[] ma = new char[] { '(', ')' };
			aBGStr = aBGStr.Substring(3).Trim(ma);
			List<string> cv = new AlfaStrArray(aBGStr, ',');
			int nr = Int32.Parse(cv[0].Trim());
			int en = Int32.Parse(cv[1].Trim());
			int b = Int32.Parse(cv[2].Trim());
			bgHeader = Color.FromArgb(nr, en, b);
			aFGStr = aFGStr.Substring(3).Trim(ma);
			List<string> av = new AlfaStrArray(aFGStr, ',');
			nr = Int32.Parse(av[0].Trim());
			en = Int32.Parse(av[1].Trim());
			b = Int32.Parse(av[2].Trim());
			fgHeader = Color.FromArgb(nr, en, b);
		}

		//=========================================================
		// GetObjectData
		//---------------------------------------------------------
		public override bool GetObjectData()
		{
			Clear();
			bool rr = false;
			// A DataTable presentation control with a non-blank Range runs that Range as its
			// query. A thrown exception is logged and leaves the result false. Other controls use
			// the base loader.
			if (control != null && control.ControlDef.Type == "Presentation"
					&& control.ControlDef.SubType == "DataTable"
					&& control.ControlDef.Range.Trim() != "")
			{
				try
				{
					dataSet = ExecuteQuery(control.ControlDef.Range);
					rr = true;
				}
				catch (Exception ex)
				{
					LogHelper.WriteError
					(
						LogSubjects.General,
						"GetObjectData : Exception was thrown " + ex.Message,
						ex
					);
				}
			}
			else
			{
				rr = base.GetObjectData();
			}
			// The table and pages are built even after a failed query; PrepareTable then leaves
			// dataTable null and CreatePages yields zero pages.
			PrepareTable();
			if (dataTable != null)
			{
				RestoreRunTimeSettings();
			}
			CreatePages(-1);

			AlfaButton ar = FindButtonByName("NavigationViews");
			if (ar != null)
			{
				ar.Parent.RemoveChildButton(ar);
			}
			ar = FindButtonByName("ShowPivotTable");
			if (ar != null)
			{
				ar.Parent.RemoveChildButton(ar);
			}
			return rr;
		}

		//=========================================================
		// RecreateDataTable
		//---------------------------------------------------------
		public void RecreateDataTable()
		{
			// Rebuilds the table and pages from the data set already held, without running the
			// query again. Every row is re-enabled first so rows disabled earlier take part in the
			// new table.
			pager.CurrentPage = 0;
			pager.PageCount = 0;
			pages.Clear();
			legend = null;
			dataTable = null;
			if (dataSet != null)
			{
				for (int i = 0; i < dataSet.Count; ++i)
				{
					dataSet[i].IsEnabled = true;
				}
			}
			PrepareTable();
			CreatePages(-1);
		}

		//=========================================================
		// SetFieldCaption
		//---------------------------------------------------------
		private void SetFieldCaption(DTField aField, AlfaDataSet ds)
		{
			if (ds.Info != null)
			{
				AlfaDataSetColInfo dsi = ds.Info.FindColumnByIndex(aField.DSColIndex);
				if (dsi != null)
				{
					aField.Caption = dsi.ShowName;
				}
			}
		}

		//=========================================================
		// CheckTableDefinition
		//---------------------------------------------------------
		private void CheckTableDefinition(DataTableDef aDef, AlfaDataSet ds)
		{
			// Each list is walked from the end so that RemoveAt does not shift entries still to be
			// visited. Fields whose column name is not in the data set are dropped; the rest get
			// their column index and value type. The placeholder "Dummy" column field is kept
			// without a lookup.
			for (int i = aDef.RowFields.Count - 1; i >= 0; i--)
			{
				DTField field = aDef.RowFields[i];
				field.DSColIndex = ds.GetColIndex(field.ColName);
				if (field.DSColIndex == -1)
				{
					aDef.RowFields.RemoveAt(i);
				}
				else
				{
					field.ValueType = ds.ValueTypes[field.DSColIndex];
				}
			}
			for (int i = aDef.ColFields.Count - 1; i >= 0; i--)
			{
				DTField field = aDef.ColFields[i];
				if (field.ColName != "Dummy")
				{
					field.DSColIndex = ds.GetColIndex(field.ColName);
					if (field.DSColIndex == -1)
					{
						aDef.ColFields.RemoveAt(i);
					}
					else
					{
						field.ValueType = ds.ValueTypes[field.DSColIndex];
					}
				}
			}
			for (int i = aDef.DataFields.Count - 1; i >= 0; i--)
			{
				DTField field = aDef.DataFields[i];
				field.DSColIndex = ds.GetColIndex(field.ColName);
				if (field.DSColIndex == -1)
				{
					aDef.DataFields.RemoveAt(i);
				}
				else
				{
					field.ValueType = ds.ValueTypes[field.DSColIndex];
				}
			}
			if (aDef.RowFields.Count == 0 || aDef.DataFields.Count == 0)
			{
				aDef.ColFields.Clear();
			}

			// With no data fields left, every column of the primary data set that is neither a row
			// field nor a column field becomes a data field, captioned from the column info.
			if (aDef.DataFields.Count == 0)
			{
				for (int i = 0; i < dataSet.Columns.Count; ++i)
				{
					if (!aDef.ContainsRowField(dataSet.Columns[i]) && !aDef.ContainsColField(dataSet.Columns[i]))
					{
						DTField field = new DTField(dataSet.Columns[i], DTFieldType.Data);
						field.DSColIndex = i;
						SetFieldCaption(field, dataSet);
						aDef.DataFields.Add(field);
					}
				}
			}
		}

		//=========================================================
		// PrepareTable
		//---------------------------------------------------------
		private void PrepareTable()
		{
			// 1. Analyze Primary DataSet
			dataTable = null;
			if (AlfaDataSet.IsNullOrEmpty(dataSet) || dataSet.Columns.Count == 0)
			{
				return;
			}

			// 2. Read Configuration
			DataTableDef dtDef = null;
			// Customization mode reads only the report definition. Otherwise the user's saved
			// definition wins, then the report's, then an empty default.
			if (IsTestMode)
			{
				dtDef = ReadReportConfiguration();
			}
			else
			{
				dtDef = ReadUserConfiguration();
				if (dtDef == null)
				{
					dtDef = ReadReportConfiguration();
				}
			}
			if (dtDef == null)
			{
				dtDef = new DataTableDef();
			}

			// 3. Check Configuration
			CheckTableDefinition(dtDef, dataSet);

			//4. Create DataTable
			if (dtDef.ColFields.Count == 0 && dtDef.DataFields.Count > 0)
			{
				// A table with data fields but no column fields gets a placeholder column field
				// flagged IsDummy.
				DTField dummyField = new DTField("Dummy", DTFieldType.Column);
				dummyField.IsDummy = true;
				dtDef.ColFields.Add(dummyField);
			}
			dataTable = new AlfaDataTable(dtDef);
			dataTable.DataSet = dataSet;
			dataTable.BuildTable();
			int cnt = 0;
			if (dataTable.DsPivot != null)
			{
				cnt = dataTable.DsPivot.Count;
			}
			string exMsg;
			exMsg = Tr.Translate("{0} object(s) have been found.");
			exMsg = string.Format(exMsg, cnt);
			CaptionBarString = " " + exMsg;

			//5. Prepare Legend
			if (dataTable.HasLegend())
			{
				this.legend = new AlfaPOLegend(this);
				dataTable.FillLegend(legend);
			}
		}

		//=========================================================
		// ReadUserConfiguration
		//---------------------------------------------------------
		private DataTableDef ReadUserConfiguration()
		{
			// Reads the XML that SaveRunTimeSettings stores under "DTDef". Absent or unparsable
			// XML yields null, so the caller falls back to the report definition.
			string cfg = View.GetCntxStrValue("DTDef");
			if (!string.IsNullOrEmpty(cfg))
			{
				DataTableDef dtDef = new DataTableDef();
				try
				{
					dtDef.ReadXml(cfg);
					return dtDef;
				}
				catch
				{
					return null;
				}
			}
			return null;
		}

		//=========================================================
		// ReadReportConfiguration
		//---------------------------------------------------------
		private DataTableDef ReadReportConfiguration()
		{
			// Only the first DataTable presentation control of the owning report is used. Blank or
			// unparsable XML stops the search and returns null.
			AlfaReport report = View.ViewDef.OwnerTag as AlfaReport;
			if (report != null)
			{
				AlfaControlDefArray list = report.ViewDef.GetAllControls();
				for (int i = 0; i < list.Count; ++i)
				{
					AlfaControlDef dsDef = list[i];
					if (dsDef.Type == "Presentation" && dsDef.SubType == "DataTable")
					{
						string dtXml = dsDef.XmlDef.Trim();
						if (String.IsNullOrEmpty(dtXml))
						{
							break;
						}
						try
						{
							DataTableDef dtDef = new DataTableDef();
							dtDef.ReadXml(dtXml);
							return dtDef;
						}
						catch
						{
							break;
						}
					}
				}
			}
			return null;
		}

		//=========================================================
		// SetSelection
		//---------------------------------------------------------
		public int SetSelection(AlfaReference aRef)
		{
			// Stores the reference and raises the selection-committed notification; the method
			// always returns -1.
			selectedRef = aRef;
			OnSelectionCommited();

			return -1;
		}
		public override AlfaRefArray GetSelection()
		{
			AlfaRefArray rr = new AlfaRefArray();
			if (!selectedRef.IsEmpty)
			{
				rr.Add(selectedRef);
			}
			return rr;
		}
		protected override AlfaStrArray GetExportFormatTypes()
		{
			AlfaStrArray fe = new AlfaStrArray();
            fe.Add(Tr.Translate("XLSX") + "|.xlsx");
            return fe;
		}
		
		public void ClearScrollSettings()
		{
			settings.ScrollY = 0;
			settings.ScrollX = 0;
			SaveRunTimeSettings();
		}
		//=========================================================
		// IsTestMode
		//---------------------------------------------------------
		// Manager says this data table is a report in customization mode
		//---------------------------------------------------------
		private bool IsTestMode
		{
			get 
			{
				return (this.Application == null) ?
					false : (this.Application.TestMode == 
					AlfaViewTestMode.CustomizeReport);
			}
		}

		//=========================================================
		// SaveRunTimeSettings
		//---------------------------------------------------------
		public override void SaveRunTimeSettings()
		{
			// Requires a built table with a pivot. The row and column counts are stored so
			// RestoreRunTimeSettings and CreatePages can tell whether the saved state still fits
			// the data.
			settings.RowCount = dataTable.DsPivot.Count;
			settings.ColCount = dataTable.DsPivot.Columns.Count;
			settings.CurPage = pager.CurrentPage;
			ms.Solution.SetSettings(settings.Key, settings);

			// Outside customization mode, the current definition goes to the view context under
			// "DTDef", where ReadUserConfiguration reads it on the next load.
			if (!IsTestMode)
			{
				// 2. Set definition to routine
				string str = dataTable.DTDef.GetXml();
				View.PutCntxValue("DTDef", new AlfaStrValue(str));
                View.UpdateContextInstance();
			}
		}

		//=========================================================
		// RestoreRunTimeSettings
		//---------------------------------------------------------
		public override void RestoreRunTimeSettings()
		{
			DTWebSettings st = (DTWebSettings)ms.Solution.GetSettings(settings.Key);
			if (st != null)
			{
				settings = st;
				// If the pivot is missing or its shape has changed, cell expansion states, page
				// and scroll are reset. For example, 40 saved rows against 42 now discards them.
				if (dataTable.DsPivot == null
						|| st.RowCount != dataTable.DsPivot.Count
						|| st.ColCount != dataTable.DsPivot.Columns.Count)
				{
					st.Cells.Clear();
					st.CurPage = 0;
					st.ScrollX = 0;
					st.ScrollY = 0;
				}
				if (st.CurPage >= 0 && st.CurPage < pager.PageCount)
				{
					pager.CurrentPage = st.CurPage;
				}
			}
		}

		//=========================================================
		// CreatePages
		//---------------------------------------------------------
		public int CreatePages(int aCurRow)
		{
			Pages.Clear();
			if (dataTable == null || dataTable.DsPivot == null)
			{
				return 0;
			}
			int row_count = dataTable.DsPivot.Count;
			DTPage page = new DTPage(0, 0, 0, 0);
			int count = 0;
			// Each page holds up to PageSize visible pivot rows. For row r, each column c is
			// checked for an area keyed "r_c"; if the saved cell there is collapsed, r jumps to
			// the area's End and count rises only once. For example, with page size 2, rows 0 to 5
			// and area 1..3 collapsed, the first page ends at row 1 and the next covers 4 to 5.
			for (int r = 0; r < dataTable.DsPivot.Count; ++r)
			{
				page.EndRow = r;
				count++;
				for (int c = 0; c < dataTable.Rows.Count; ++c)
				{
					DTArea area = dataTable.Areas[r + "_" + c] as DTArea;
					if (area != null)
					{
						DTCell cell = new DTCell(DTFieldType.Row, r, c);
						cell = settings.Cells[cell.HashKey] as DTCell;
						if (cell != null && !cell.Expanded)
						{
							row_count -= area.End - area.Start;
							r = area.End;
							break;
						}
					}
				}
				// A page closes when it is full or at the last pivot row. The next page starts at
				// the row after r, which after a jump lies past the collapsed area.
				if ((count >= pager.PageSize) || r == dataTable.DsPivot.Count - 1)
				{
					Pages.Add(page);
					count = 0;
					page = new DTPage(r + 1, 0, r + 1, 0);
				}
			}
			pager.CurrentPage = 0;
			pager.PageCount = Pages.Count;
			// An aCurRow of -1 restores the saved page when the pivot shape matches the settings
			// and that page exists, and page 0 otherwise. Any other row selects the page whose
			// range holds it, staying on page 0 when none does.
			if (aCurRow == -1 && dataTable.DsPivot.Count == settings.RowCount
				&& dataTable.DsPivot.Columns.Count == settings.ColCount
				&& settings.CurPage < pager.PageCount)
			{
				pager.CurrentPage = settings.CurPage;
				return pager.PageCount;
			}
			else if (aCurRow == -1)
			{
				pager.CurrentPage = 0;
			}
			else
			{
				for (int i = 0; i < pager.PageCount; ++i)
				{
					if (pages[i].StartRow <= aCurRow && pages[i].EndRow >= aCurRow)
					{
						pager.CurrentPage = i;
						break;
					}
				}
			}
			return pager.PageCount;
		}
		/// <summary>
		/// Rewrites an AQL query so that configured AQL property fields are selected. A parse
		/// failure, an unknown class, a missing definition or any exception returns the input
		/// unchanged. alfaQuery keeps the parsed query once the root class resolves.
		/// </summary>
		private string AnalyzeAQL(string aStr)
		{
			try
			{
				AlfaSqlParser sp = AlfaSqlParser.GetParser(aStr, ms);
				AlfaSqlQuery q = sp.CreateQuery(aStr);
				if (q == null || q.SearchRoot == null)
				{
					return aStr;
				}
				AlfaClass cls = null;
				if (q.IsStandardQuery)
				{
					cls = ms.FindClassByName(q.SearchRoot.Name);
				}
				else
				{
					cls = ms.FindClassByName((string)q.ClassAliasList[q.SearchRoot.Name]);
				}
				if (cls == null)
				{
					return aStr;
				}
				q.PrepareSearchRoot(cls);
				alfaQuery = q;
				DataTableDef dtDef = null;
				if (IsTestMode)
				{
					dtDef = ReadReportConfiguration();
				}
				else
				{
					dtDef = ReadUserConfiguration();
					if (dtDef == null)
					{
						dtDef = ReadReportConfiguration();
					}
				}
				if (dtDef == null)
				{
					return aStr;
				}
				List<DTField> cFields = new List<DTField>();
				for (int i = 0; i < dtDef.RowFields.Count; i++)
				{
					if (dtDef.RowFields[i].FieldSubType == DTFieldSubType.AQLProperty)
					{
						cFields.Add(dtDef.RowFields[i]);
					}
				}
				for (int i = 0; i < dtDef.ColFields.Count; i++)
				{
					if (dtDef.ColFields[i].FieldSubType == DTFieldSubType.AQLProperty)
					{
						cFields.Add(dtDef.ColFields[i]);
					}
				}
				for (int i = 0; i < dtDef.DataFields.Count; i++)
				{
					if (dtDef.DataFields[i].FieldSubType == DTFieldSubType.AQLProperty)
					{
						cFields.Add(dtDef.DataFields[i]);
					}
				}
				bool changeFlaf = false;
				for (int i = 0; i < cFields.Count; i++)
				{
					// Only names of exactly two dot-separated parts are handled: the first part is
					// looked up in ClassAliasList, and the second is the property name.
					AlfaStrArray rr = new AlfaStrArray(cFields[i].ColName, '.');
					if (rr.Count == 2)
					{
						string className = rr[0];
						string classAlias = q.ClassAliasList[className] as string;
						if (!string.IsNullOrEmpty(classAlias))
						{
							cls = ms.FindClassByName(classAlias);
							if (cls != null)
							{
								AlfaProperty p = cls.GetProperty(rr[1]);
								if (p != null)
								{
									// Only non-reference properties that are sortable or text are
									// touched. A shown property that the solution excludes for the
									// class is removed, and an unshown, non-excluded one is added.
									// An added property carries the first part as ClassAlias when
									// that part differs from the class name.
									if (!p.IsReference())
									{
										if (p.IsSortable || p.IsText())
										{
											AlfaStrArray clsSet = ms.Solution.GetClassExcludedProperties(cls.Name);
											AlfaQueryProperty qp = q.ShowProperties.FindByClassAliasAndName(className, rr[1]);
											if (qp != null)
											{
												if (clsSet.Contains(p.Name))
												{
													q.ShowProperties.Remove(qp);
													changeFlaf = true;
												}
											}
											else if (!clsSet.Contains(p.Name))
											{
												qp = new AlfaQueryProperty(cls.Name, p.Name);
												if (!classAlias.Equals(className))
													qp.ClassAlias = className;
												q.ShowProperties.Add(qp);
												changeFlaf = true;
											}
										}
									}
								}
							}
						}
					}
				}
				if (changeFlaf)
				{
					return q.GetBriritorText();
				}
				return aStr;
			}
			catch
			{
			}
			return aStr;
		}
	}
}
