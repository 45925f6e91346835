using System;
using System.Collections;
using System.Linq;
using System.Drawing;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;
using ObdaLix;
using ZendeLin;
using AlfaCore.Design;
using ITPlanSolution;
namespace ITPlanSolution
{
	/// <summary>
	/// Custom report for the relationship definition of class artifacts
	/// </summary>
	[AlfaClass("ViewHandler")]
	public class Relationship_ReportView : CustomReport_ViewHandler, ITranslatableReportTemplate, IQueryOwner
	{
		/// <summary>
		/// Parsed once from the presentation control's XML, then kept for every later refresh and
		/// edit of this view.
		/// </summary>
		RelationshipReportDef reportDef = null;
		AlfaReference baseArtifact = AlfaReference.Empty;
		int rowDepth = 0;
		int colDepth = 0;
		int colOffset = 0;
		AlfaInstance tmpInst = null;
		byte[,] map = null;

		/// <summary>
		/// Constructor
		/// </summary>
		public Relationship_ReportView() : base()
		{
		}

		static AlfaControlDef GetGraphicControlDef(AlfaViewDef aViewDef)
		{
			if (aViewDef == null) return null;
			// Locates the DataSet presentation control whose XML holds the report definition.
			// Returns null when there is no view definition or no such control.
			return aViewDef.TraverseControlDefs().FirstOrDefault(c => c.Type == "Presentation" && c.SubType == "DataSet");
		}

		/// <summary>
		/// Get all translatable items
		/// </summary>
		/// <returns>Array of tranlatable strings</returns>
		public AlfaStrArray GetTranslatableStrings(AlfaReport aReport)
		{
			AlfaStrArray strArr = new AlfaStrArray();
			AlfaControlDef cdef = GetGraphicControlDef(aReport.ViewDef);
			// Without a definition there are no queries to scan, so an empty list is returned.
			if (cdef == null || cdef.XmlDef.IsEmptyOrNull()) return strArr;
			
			RelationshipReportDef reportDef = new RelationshipReportDef();
			reportDef.ReadXml(cdef.XmlDef);
			try
			{
				// add queries from mapping definition
				AlfaTranslationScanner.ScanReportQuery(this.CombineQueryTextAndInstructions(reportDef.HorzQuery, reportDef.HorzQueryInstructions), strArr, Cntx.ModelSource);
				AlfaTranslationScanner.ScanReportQuery(this.CombineQueryTextAndInstructions(reportDef.VertQuery, reportDef.VertQueryInstructions), strArr, Cntx.ModelSource);
			}
			catch (Exception e)
			{
				// do not crash if there are runtime errors
				LogHelper.WriteDebug(LogSubjects.Translation, e.Message, e);
			}

			return strArr;
		}

		/// <summary>
		/// Adds queries to scan
		/// </summary>
		/// <param name="aQueryInfoObj">Translation queries collection</param>
		public void ScanForQueries(QueryInfoObject aQueryInfoObj)
		{
			AlfaReport rep = (aQueryInfoObj.Owner as AlfaReport);
			if (rep == null) return;
			AlfaControlDef cdef = GetGraphicControlDef(rep.ViewDef);
			if (cdef == null || cdef.XmlDef.IsEmptyOrNull()) return;
			
			RelationshipReportDef reportDef = new RelationshipReportDef();
			reportDef.ReadXml(cdef.XmlDef);
			try
			{
				// add queries from mapping definition
				string qry = this.CombineQueryTextAndInstructions(reportDef.HorzQuery, reportDef.HorzQueryInstructions);
				aQueryInfoObj.AddQuery(qry, string.Format(SolTr.Translate("'{0}' - Horizontal Query Instructions"), cdef.Name));

				qry = this.CombineQueryTextAndInstructions(reportDef.VertQuery, reportDef.VertQueryInstructions);
				aQueryInfoObj.AddQuery(qry, string.Format(SolTr.Translate("'{0}' - Vertical Query Instructions"), cdef.Name));
			}
			catch (Exception e)
			{
				// do not crash if there are runtime errors
				LogHelper.WriteDebug(LogSubjects.Translation, e.Message, e);
			}
		}

		/// <summary>
		/// Create the report view
		/// </summary>
		/// <param name="ms">Model Source</param>
		/// <param name="aReport">The report</param>
		public static void CreateView(AlfaModelSource ms, AlfaReport aReport)
		{
			ITMapDef begMap = ITMapDef.CreateMapDef(ms.Context);
			AlfaStrArray acsDim = new AlfaStrArray();
			if (begMap.AspectGroups.Count > 0)
			{
				ITMapAspectGroup grp = begMap.AspectGroups[0];
				if (grp.Aspects.Count > 0)
				{

					ITMapAspect asp = grp.Aspects[0];
					for (int j=0; j < asp.Values.Count; j++)
					{
						acsDim.Adjoin(grp.Name + ":" + asp.Name + ":" + asp.Values[j]);
					}
				}
			}

			AlfaViewDef viewDef = new AlfaViewDef();

			//Save AlfaReport in the ViewDef.OwnerTag property.
			viewDef.CanCreateBookmark = true;
			// OnGetRelationsTable reads the report back from OwnerTag, so it must be set here.
			viewDef.OwnerTag = aReport;
			viewDef.Name = "Report_" + aReport.InstanceId;

			viewDef.Caption = aReport.Caption;
			viewDef.SaveContext = true;
			viewDef.Type = AlfaViewDef.Types.GraphicView;
			viewDef.DesignType = AlfaViewDef.DesignTypes.Undefined;
			viewDef.Accessibility = AlfaAccessibility.Public;
			viewDef.AssemblyName = "ITPlan";
			viewDef.AssemblyClass = "ITPlanSolution.Relationship_ReportView";

			AlfaMethod meth;

			meth = new AlfaMethod("OnEnterView", "OnEnterView");
			viewDef.Methods.Add(meth);

			//Panel
			AlfaControlDef ctrl = new AlfaControlDef();
			ctrl.Name = "ParametersPanel";
			ctrl.Collapsable = true;
			ctrl.Type = "Panel";
			ctrl.Dock = "Top";
			ctrl.Height = 87;
			ctrl.TabIndex = 0;
			viewDef.Controls.Add(ctrl);

			//Submit button
			int startLeft = 0;
			int startTop = 14;

			int tabIdx = 0;
			AlfaControlDef subCtrl = null;

			subCtrl = new AlfaControlDef();
			subCtrl.Name = "SubmitButton";
			subCtrl.Type = "Button";
			subCtrl.DefaultButton = true;
			subCtrl.Height = 20;
			subCtrl.Width = 100;
			subCtrl.Caption = "Update";
			subCtrl.Submit = true;
			subCtrl.Left = startLeft;
			subCtrl.Top = startTop;
			subCtrl.TabIndex = tabIdx++;

			subCtrl.Methods.Add(new AlfaMethod("OnClickSubmit", "OnButtonClick"));
			ctrl.Controls.Add(subCtrl);

			//DataSet Presentation Control
			subCtrl = new AlfaControlDef();
			subCtrl.Name = "DataSet";
			subCtrl.Type = "Presentation";
			subCtrl.SubType = "DataSet";
			subCtrl.Dock = "Fill";
			subCtrl.RefreshOnSubmit = true;
			// "PO" must match the presentation definition name given below.
			subCtrl.Source = "PO";
			subCtrl.TabIndex = 1;
			meth = new AlfaMethod("OnBeforeEdit", "OnBeforeEdit");
			subCtrl.Methods.Add(meth);
			meth = new AlfaMethod("OnAfterEdit", "OnAfterEdit");
			subCtrl.Methods.Add(meth);

			meth = new AlfaMethod("OnGetRelationsTable", "OnGetPresentationData");
			subCtrl.Methods.Add(meth);
			viewDef.Controls.Add(subCtrl);

			//Presentation Objects section
			AlfaPresentationDef subPO = new AlfaPresentationDef();
			subPO.Name = "PO";
			subPO.HasToolBar = true;
			subPO.HasEditButton = false;
			AlfaButton but = new AlfaButton();
			but.Name = "Edit";
			but.Caption = "Edit";
			but.ApplyTo = "System";
			but.Operation = ButtonOperation.Custom;
			but.Transaction = false;
			but.View = "SYS_DataSetEditor";
			but.DisableInShowMode = true;
			subPO.Buttons.Add(but);
			viewDef.PresentationObjects.Add(subPO);

			if (aReport.PublicationDefs.Count > 0)
				aReport.InsertPublicationControl(viewDef, subCtrl);

			aReport.ViewDef = viewDef;
		}

		void CreateReportDef(IAlfaView aView)
		{
			AlfaControlArray cntrls = ((AlfaView)aView).GetAllControls();
			for (int i = 0; i < cntrls.Count; i++)
			{
				AlfaControlDef ctrlDef = cntrls[i].ControlDef;
				// If several presentation controls carry XML, the last one found wins.
				if ((ctrlDef.Type == "Presentation") && ctrlDef.XmlDef.Trim() != "")
				{
					reportDef = new RelationshipReportDef();
					reportDef.ReadXml(ctrlDef.XmlDef);
				}
			}
		}

		/// <summary>
		/// This method is called when the relation data for a DimElements 
		/// artifact is requested
		/// </summary>
		/// <param name="anObject">AlfaPresentationDataSet</param>
		[AlfaMethod("ViewHandler", "OnGetPresentationData")]
		public virtual void OnGetRelationsTable(AlfaPresentationDataSet anObject)
		{
			try
			{
				// Check if report is not run manually
				if (!bExecute)
					return;

				anObject.DataSet = null;
				// CreateReportDef also runs when the view is first displayed, after a refresh.
				if (reportDef == null)
					CreateReportDef(anObject.View);

				if (reportDef == null)
					throw new AlfaSolutionException(SolTr.Translate("No table definition has been found."));

				reportDef.Check(this.Cntx);

				baseArtifact = anObject.View.GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);

				AlfaReport report = (AlfaReport) anObject.View.ViewDef.OwnerTag;
				// A report bound to a class needs a selected base artifact. Without one, nothing
				// is shown.
				if (!string.IsNullOrEmpty(report.ApplyToClass) && baseArtifact.IsEmpty)
				{
					return;
				}

				//Execute horizontal and vertical queries
				CustomReportExecutor queryExecutor = new CustomReportExecutor(this.Cntx.ModelSource, AlfaDbRestrictedUserType.Report, GetReport(anObject));
				queryExecutor.AutoWildCard = this.Cntx.ModelSource.SearchManager.AutoWildCard;

				string sqlVert = reportDef.VertQuery;
				var vertDataSet = queryExecutor.ExecuteQuery(anObject, sqlVert, reportDef.VertQueryInstructions, baseArtifact, AlfaReference.Empty);

				string sqlHorz = reportDef.HorzQuery;
				var horzDataSet = queryExecutor.ExecuteQuery(anObject, sqlHorz, reportDef.HorzQueryInstructions, baseArtifact, AlfaReference.Empty);

				// With no horizontal items there are no relationship columns, so only the vertical
				// rows are shown.
				if (horzDataSet.Count == 0)
				{
					//show the empty dataset
					anObject.DataSet = vertDataSet;
					return;
				}

				// Every column the vertical query returns is a row-label column, so indexes from
				// colOffset upward are the relationship cells. For example, with 2 label columns,
				// index 2 is the first cell column.
				colOffset = vertDataSet.Columns.Count;

				rowDepth = vertDataSet.TreeDepth();
				colDepth = horzDataSet.TreeDepth();

				//Expand all rows of the dataset, store rows values.
				vertDataSet.ExpandAllRows();

				//colDepth = 0, there's nothing to create
				if (colDepth > 0)
				{
					//get the last columns
					AlfaDataSetColInfoArray oldEndColArr = vertDataSet.Info.GetEndColumns();

					//clear the columns
					vertDataSet.Info.Columns.Clear();

					//create the columns
					AlfaDataSetColInfo currCol = (AlfaDataSetColInfo)vertDataSet.Info.CreateColInfo("", -1);
					// Builds one chain of header levels, as deep as the horizontal tree. For
					// example, colDepth 3 gives a root plus 2 nested levels. The old label columns
					// are then hung under the deepest level, so they line up with the leaf
					// relationship columns.
					for (int i = 0; i < colDepth - 1; i++)
						currCol = (AlfaDataSetColInfo)currCol.CreateColInfo("", -1);

					//get the old last columns values, add them on the new end columns
					for (int i = 0; i < oldEndColArr.Count; i++)
						currCol.CreateColInfo(oldEndColArr[i].ShowName, oldEndColArr[i].ColIndex);
				}

				//Create columns from horzDataSet
				for (int i = 0; i < horzDataSet.Count; i++)
					CreateColumn(vertDataSet, null, horzDataSet[i]);

				if (vertDataSet.IsTree)
					vertDataSet.Info.TreeLevel = rowDepth + 1;

				vertDataSet.Info.SetColInfoLevel();
				vertDataSet.Info.BooleanColor = Color.FromArgb(128, 0, 0);
				vertDataSet.SelectionMode = DataSetSelMode.Multiple;

				//Prepare reserved cells for the remaining artifacts
				CreateCellInfo(vertDataSet);

				//get all relations and mark them on the table
				GetRelations(anObject, vertDataSet);

				//set fixed columns (can't scroll left with the selected counts)
				vertDataSet.Info.FixedColCount = colOffset;

				//set the dataset back to the PO
				anObject.DataSet = vertDataSet;
			}
			catch (Exception ex)
			{
				((AlfaPresentationObject)anObject).CaptionBarException = ex;
			}
			finally
			{
				// This catches every path that leaves no dataset: the early returns, an empty
				// configuration, or an exception.
				if (anObject.DataSet == null) ((AlfaPresentationObject)anObject).EnableAllButtons(false);
			}
		}

		/// <summary>
		/// This method is called before the relation table is added to the edit mode
		/// </summary>
		/// <param name="anObject">AlfaPresentationDataSet</param>
		/// <param name="anInfo">Information about the current state of an operation</param>
		[AlfaMethod("ViewHandler", "OnBeforeEdit")]
		public virtual void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				//Expand all rows and save their values
				anObject.DataSet.ExpandAllRows();
				// The map must be taken after expanding all rows. Otherwise its row indexes would
				// not match those used when the edit ends.
				InitMap(anObject.DataSet);

				string name = "ContextClassTmp";
				AlfaClass cls = Cntx.FindClassByName(name);
				if (cls == null)
					throw new AlfaSolutionException(string.Format(Tr.Translate("Cannot find the class {0}."), name));

				// One temporary instance is created per handler and reused for every later edit
				// session.
				if (tmpInst == null)
					tmpInst = Cntx.ModelSource.CreateTmpInstance(cls);

				anInfo.Instance = tmpInst;

				//Enable editable columns
				MakeDataSetEditable(anObject.DataSet, true);

				// The dataset is published in the view globals under this key so other code in the
				// view can reach the dataset being edited.
				anObject.View.Globals["SYS_DataSet"] = anObject.DataSet;
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		/// <summary>
		/// This method is called when leaving the edit mode
		/// </summary>
		/// <param name="anObject">AlfaPresentationDataSet</param>
		/// <param name="anInfo">Information about the current state of an operation</param>
		/// <param name="bRes">If the save operations has succeded</param>
		[AlfaMethod("ViewHandler", "OnAfterEdit")]
		public virtual void OnAfterEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo, bool bRes)
		{
			AlfaDataSet ds = anObject.DataSet;
			try
			{
				//Update the relations
				PutRelationshipData(ds, bRes);
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
			finally
			{
				//Disable edit mode
				MakeDataSetEditable(ds, false);
			}
		}

		/// <summary>
		/// Set the CanEdit property of every cell
		/// <param name="ds">DataSet</param>
		/// <param name="aFlag">Enable editing the DataSet</param>
		/// </summary>
		protected void MakeDataSetEditable(AlfaDataSet ds, bool aFlag)
		{
			if (ds == null)
				return;
			AlfaDataSetColInfoArray endColumns = ds.Info.GetEndColumns();

			// The column-level copy and paste settings apply only to the relationship columns,
			// never to the label columns.
			for (int colIndex = colOffset; colIndex < endColumns.Count; colIndex++)
			{
				if (aFlag && reportDef.AllowCopyCols)
				{
					endColumns[colIndex].CanCopy = true;
					endColumns[colIndex].CanPaste = true;
					endColumns[colIndex].Hint = SolTr.Translate("Right-click for Copy/Paste operations.");
				}
				else
				{
					endColumns[colIndex].CanCopy = false;
					endColumns[colIndex].CanPaste = false;
					endColumns[colIndex].Hint = "";
				}
			}

			for (int rowIndex = 0; rowIndex < ds.Count; rowIndex++)
			{
				if (ds[rowIndex].Level == 0)
				{
					AlfaDataSetRowArray temp = new AlfaDataSetRowArray();
					ds[rowIndex].GetAllChildRows(temp);

					for (int t = 0; t < temp.Count; t++)
					{
						AlfaDataSetRow iRow = temp[t];

						for (int colIndex = 0; colIndex < iRow.Values.Count; colIndex++)
						{
							AlfaDataSetCellInfo iCell = iRow.Cells[colIndex];
							if (iCell == null)
								continue;

							// Every cell is reset to read-only first. Only leaf rows in edit mode
							// are then reopened, so cells of grouping rows can never be edited.
							iCell.ReadOnly = true;
							iCell.Hint = "";
							iCell.CanCopy = false;
							iCell.CanPaste = false;

							if (!aFlag || iRow.HasChildren)
								continue;

							//set editable
							if (iCell.Col >= colOffset)
							{
								iCell.ReadOnly = false;
								iCell.EditColExclusive = reportDef.ColExclusive;
								iCell.EditRowExclusive = reportDef.RowExclusive;
							}
							else if (reportDef.AllowCopyRows)
							{
								iCell.Hint = SolTr.Translate("Right-click for Copy/Paste operations.");
								iCell.CanCopy = true;
								iCell.CanPaste = true;
							}
						}
					}
				}
			}
		}

		/// <summary>       
		/// Update the relation table
		/// </summary>
		/// <param name="aDataSet">AlfaDataSet</param>
		/// <param name="bSaveChanges">Save changes</param>
		protected void PutRelationshipData(AlfaDataSet aDataSet, bool bSaveChanges)
		{
			aDataSet.ExpandAllRows();

			Cntx.StartTransaction();
			bool bCommitTransaction = false;
			try
			{
				AlfaDataSetColInfoArray endColumns = aDataSet.Info.GetEndColumns();

				for (int rowIndex = 0; rowIndex < aDataSet.Count; rowIndex++)
				{
					for (int colIndex = colOffset; colIndex < endColumns.Count; colIndex++)
					{
						AlfaDataSetCellInfo iCell = aDataSet[rowIndex].GetCellInfo(colIndex);
						// Cells that are null or read-only belong to grouping rows or label
						// columns and are skipped.
						if (iCell == null || iCell.ReadOnly)
							continue;

						bool currVal = aDataSet[rowIndex].GetBool(colIndex);
						// get the old map value
						byte oldMap = map[colIndex, rowIndex];
						if (currVal == true && oldMap == 1) continue;
						if (currVal == false && oldMap == 0) continue;
						// Only cells whose value differs from the snapshot are acted on. If the
						// edit is not being saved, the cell is set back to its snapshot value
						// instead.
						if (currVal == false && oldMap == 1)
						{
							if (bSaveChanges)
								DeleteRelation(aDataSet, endColumns, rowIndex, colIndex);
							else
								aDataSet[rowIndex][colIndex].Set(true);
						}
						else if (currVal == true && oldMap == 0)
						{
							// Exceptions from creating a single relation are passed on, so the
							// transaction ends without commit.
							try
							{
								if (bSaveChanges)
									CreateRelation(aDataSet, endColumns, rowIndex, colIndex);
								else
									aDataSet[rowIndex][colIndex].Set(false);
							}
							catch
							{
								throw;
							}
						}
					}
				}
				// The transaction is committed only when saving. On cancel, or when an exception
				// leaves this method, it ends without commit.
				if (bSaveChanges)
					bCommitTransaction = true;
			}
			finally
			{
				// Transaction ending ...
				Cntx.EndTransaction(bCommitTransaction);
			}

		}

		/// <summary>
		/// Create reserved cells, cells that don't have artifacts as associated
		/// </summary>
		/// <param name="dsRows">DataSet</param>
		private void CreateCellInfo(AlfaDataSet dsRows)
		{
			for (int i = 0; i < dsRows.Count; i++)
			{
				//just the top level rows
				if (dsRows[i].Level == 0)
				{
					AlfaDataSetRowArray temp = new AlfaDataSetRowArray();
					dsRows[i].GetAllChildRows(temp);

					for (int t = 0; t < temp.Count; t++)
					{
						AlfaDataSetRow iRow = temp[t];

						//disable the artifact columns cells
						//create cellInfos for the rest of the columns, skip the last rows (they have cells)
						for (int j = 0; j < colOffset; j++)
							iRow.CreateCellInfo(j, true).DrawAsHeader = true;
						
						if (!iRow.HasChildren)
						{
							for (int j = colOffset; j < dsRows.Columns.Count; j++)
								iRow.CreateCellInfo(j, true);
						}
					}
				}
			}
		}

		/// <summary>
		/// Create columns based on a dump column
		/// </summary>
		/// <param name="dsRows">DataSet</param>
		/// <param name="aColInfo">Column info</param>
		/// <param name="aColRow">Column row</param>
		private void CreateColumn(AlfaDataSet dsRows, AlfaDataSetColInfo aColInfo, AlfaDataSetRow aColRow)
		{
			// Only leaf rows of the horizontal result get a real dataset column. Group headers
			// keep colNum -1 and just group their children.
			int colNum = -1;
			if (!aColRow.HasChildren)
			{
				//if it has no children, it's an end column (the last one on a branch)
				colNum = dsRows.Columns.Count;
				dsRows.AddColumn(colNum.ToString(), AlfaValueType.Boolean, false);

				//after adding columns, add values for the rows
				for (int i = 0; i < dsRows.Count; i++)
					AddRowValue(dsRows[i]);
			}

			AlfaReference col = aColRow.Reference;

			//as this is the horizontal query (from vertical point of view), cached references are no problem
			string show = aColRow.GetImage(" ");
			
			AlfaDataSetColInfo currChildCol = null;
			//null for the first pass only
			if (aColInfo == null)
			{
				currChildCol = (AlfaDataSetColInfo)dsRows.Info.CreateColInfo(show, colNum);
				currChildCol.CanHide = true;
				currChildCol.Hint = SolTr.Translate("Right-click for Hide/Unhide operations.");
			}
			else //all the rest
				currChildCol = (AlfaDataSetColInfo)aColInfo.CreateColInfo(show, colNum);

			currChildCol.Reference = col;

			//if it's the end last column set the elements orientation
			//and the columns length if it's set from the report definition
			if (colNum != -1)
			{
				currChildCol.CaptionOrientation = TextOrientation.RotatedByAngle90;
				// MaxColLength -1 means no limit. Otherwise the caption is cut, for example to 10
				// characters when it is longer. Names shorter than the limit are kept whole.
				if (reportDef.MaxColLength != -1)
					currChildCol.ShowName = currChildCol.ShowName.Substring(0, Math.Min(currChildCol.ShowName.Length, reportDef.MaxColLength));
			}

			if (aColRow.HasChildren)
			{
				for (int i = 0; i < aColRow.Rows.Count; i++)
					CreateColumn(dsRows, currChildCol, aColRow.Rows[i]);
			}
		}

		/// <summary>
		/// Add one value on all end rows
		/// </summary>
		/// <param name="aRow">DataSetRow</param>
		private void AddRowValue(AlfaDataSetRow aRow)
		{
			aRow.Values.Add(AlfaValue.MakeValue(AlfaValueType.Boolean));
			if (aRow.HasChildren)
			{
				for (int i = 0; i < aRow.Rows.Count; i++)
					AddRowValue(aRow.Rows[i]);
			}
		}

		/// <summary>
		/// Get relations and put them in the DataSet
		/// </summary>
		private void GetRelations(AlfaPresentationDataSet anObject, AlfaDataSet dsRows)
		{
			AlfaRefArray classInstances = new AlfaRefArray();

			//relation type is simple
			if (reportDef.RelType.Equals("Simple", StringComparison.InvariantCultureIgnoreCase))
			{
				//Read the rows/column values
				for (int i = 0; i < dsRows.Count; i++)
				{
					//only reference rows
					if (dsRows[i].Level != rowDepth)
						continue;

					AlfaReference rowRef = dsRows[i].Reference;
					if (!rowRef.IsEmpty)
						classInstances.Adjoin(rowRef);
				}

				//read the instances
				AlfaInstRefArray instances = new AlfaInstRefArray(classInstances);
				Cntx.ModelSource.GetInstances(instances);
				instances.RemoveNullInstances();

				//put the instances in a hash table
				Hashtable rowInstances = new Hashtable();
				for (int i = 0; i < instances.Count; i++)
				{
					// When a reference occurs more than once, the first instance read is the one
					// kept.
					if (!rowInstances.ContainsKey(instances[i].Instance.Reference))
						rowInstances[instances[i].Instance.Reference] = instances[i].Instance;
				}

				//i'm getting the column references from the dataset columns
				AlfaDataSetColInfoArray endColumns = dsRows.Info.GetEndColumns();

				classInstances.Clear();
				for (int i = colOffset; i < endColumns.Count; i++)
				{
					AlfaReference colRef = endColumns[i].Reference;
					if (!colRef.IsEmpty)
						classInstances.Adjoin(colRef);
				}

				//read the instances
				instances = new AlfaInstRefArray(classInstances);
				Cntx.ModelSource.GetInstances(instances);
				instances.RemoveNullInstances();

				//put the instances in a hash table
				Hashtable colInstances = new Hashtable();
				for (int i = 0; i < instances.Count; i++)
				{
					if (!colInstances.ContainsKey(instances[i].Instance.Reference))
						colInstances[instances[i].Instance.Reference] = instances[i].Instance;
				}

				for (int i = 0; i < dsRows.Count; i++)
				{
					//only reference rows
					if (dsRows[i].Level != rowDepth)
						continue;

					AlfaReference rowRef = dsRows[i].Reference;


					// With ROW, the row instance's property lists the column artifacts it points
					// to. Otherwise each column instance's property lists the rows. Only instances
					// of RelClass are read, and cells of other classes keep their default value.
					if (reportDef.FromLocation.Equals("ROW")) // rows to columns
					{
						if (reportDef.RelClass.Id == rowRef.ClassId)
						{
							AlfaInstance currInst = (AlfaInstance)rowInstances[rowRef];

							if (currInst != null)
							{
								AlfaValue val = currInst.GetValue(reportDef.Property.Name);
								if (!AlfaValue.IsNullOrEmpty(val))
								{
									classInstances = val.GetReferences();
									// If the property holds no references, the row's cells are
									// left untouched rather than set to false.
									if (classInstances.Count != 0)
									{
										for (int j = colOffset; j < endColumns.Count; j++)
										{
											AlfaReference colRef = endColumns[j].Reference;
											if (!colRef.IsEmpty)
												dsRows[i][j].Set(classInstances.Contains(colRef) ? true : false);
										}
									}
								}
							}
						}
					}
					else //columns to rows 
					{
						//foreach column
						for (int j = colOffset; j < endColumns.Count; j++)
						{
							AlfaReference colRef = endColumns[j].Reference;
							if (reportDef.RelClass.Id == colRef.ClassId)
							{
								AlfaInstance currInst = (AlfaInstance)colInstances[colRef];

								if (currInst != null)
								{
									AlfaValue val = currInst.GetValue(reportDef.Property.Name);
									if (!AlfaValue.IsNullOrEmpty(val))
									{
										classInstances = val.GetReferences();
										if (classInstances.Count != 0)
											dsRows[i][j].Set(classInstances.Contains(rowRef) ? true : false);
									}
								}
							}
						}
					}
				}
				return;
			}

			//if 2 artifacts Ids are refer by them from other artifacts (like a class artifact)
			//read the references from rows and columns
			for (int i = 0; i < dsRows.Count; i++)
			{
				if (dsRows[i].Level != rowDepth)
					continue;

				AlfaReference rowRef = dsRows[i].Reference;
				if (!rowRef.IsEmpty)
					classInstances.Adjoin(rowRef);
			}

			AlfaDataSetColInfoArray endArr = dsRows.Info.GetEndColumns();
			AlfaRefArray classList = new AlfaRefArray();
			for (int i = colOffset; i < endArr.Count; i++)
			{
				AlfaReference colRef = endArr[i].Reference;
				if (!colRef.IsEmpty)
					classList.Adjoin(colRef);
			}

			// Without both row and column references there is nothing to look up, and the IN lists
			// would be empty.
			if (classInstances.Count == 0 || classList.Count == 0)
				return;

			if (reportDef.RelClass == null)
				return;

			AlfaClass itmve = reportDef.RelClass;
			AlfaProperty relationRow = itmve.GetProperty(reportDef.RowProperty);
			AlfaProperty relationCol = itmve.GetProperty((reportDef.ColProperty));
			if (relationRow == null || relationCol == null)
				return;
			if (relationRow.Type != AlfaValueType.Reference ||
				relationCol.Type != AlfaValueType.Reference )
				return;

			//read the link instance references from database
			string sql = "SELECT {0} PROP1, {1} PROP2 FROM {2} " +
				"WHERE {0} IN {3} AND {1} IN {4}";
			// Both properties must be instance references, so the link table stores one row
			// reference and one column reference per link record.
			sql = string.Format(sql, itmve.DBFieldName(relationRow), itmve.DBFieldName(relationCol),
				itmve.DBTableName, classInstances.ToString_NativeSql (), classList.ToString_NativeSql());
			// ITPolicyArch link records are further split by their Type value. The report variant
			// named with Type=IsAffected reads only "Is Affected" records, and every other variant
			// reads only "Implements" records.
			if (itmve.Name == "ITPolicyArch")
			{
				string clause = " AND {0} = '{1}'";
				string val = "Implements";
				if (reportDef.RelClassName == "ITPolicyArch (Type=IsAffected)")
				{
					val = "Is Affected";
				}
				sql += string.Format(clause, itmve.DBFieldName("Type"), val);
			}
			AlfaDataSet relations = Cntx.ModelSource.GetDataSetSql(sql);

			//convert the values into a Hashtable for easy search
			Hashtable refs = new Hashtable();
			for (int i = 0; i < relations.Count; i++)
			{
				AlfaReference val1 = relations.GetReference(i, "PROP1");
				AlfaReference val2 = relations.GetReference(i, "PROP2");
				// The key is "row col" built from the two references. Line 831 builds it in the
				// same order, so both must keep the same format.
				refs[val1 + " " + val2] = true;
			}

			for (int i = 0; i < dsRows.Count; i++)
			{
				//only reference rows
				if (dsRows[i].Level != rowDepth)
					continue;

				AlfaReference rowRef = dsRows[i].Reference;
				if (rowRef.IsEmpty)
					continue;
				for (int j = colOffset; j < endArr.Count; j++)
				{
					AlfaReference colRef = endArr[j].Reference;
					if (colRef.IsEmpty)
						continue;

					string val = rowRef + " " + colRef;
					dsRows[i][j].Set(refs.Contains(val) ? true : false);
				}
			}
		}

		/// <summary>
		/// Put all matrix cells values in a cache Map
		/// </summary>
		/// <param name="ds">AlfaDataSet whith the expanded rows</param>
		protected void InitMap(AlfaDataSet ds)
		{
			AlfaDataSetColInfoArray endColumns = ds.Info.GetEndColumns();
			// This snapshot covers every end column, including the label columns below colOffset.
			// A cell counts as 1 only if it holds a true bool value, so label or null values count
			// as 0.
			map = new byte[endColumns.Count, ds.Count];
			for (int colIndex = 0; colIndex < endColumns.Count; colIndex++)
			{
				for (int rowIndex = 0; rowIndex < ds.Count; rowIndex++)
				{
					AlfaValue val = ds[rowIndex][colIndex];
					if ((val is AlfaBoolValue) && ((AlfaBoolValue)val).Datum == true)
						map[colIndex, rowIndex] = 1;
					else
						map[colIndex, rowIndex] = 0;
				}
			}
		}

		/// <summary>
		/// Create one relation
		/// </summary>
		/// <param name="ds">The DataSet</param>
		/// <param name="endColumns">The last entity columns</param>
		/// <param name="iRow">Row index</param>
		/// <param name="iCol">Col index</param>
		private void CreateRelation(AlfaDataSet ds, AlfaDataSetColInfoArray endColumns, int iRow, int iCol)
		{
			AlfaReference rowRef = ds[iRow].Reference;
			AlfaReference colRef = endColumns[iCol].Reference;

			// A row or column without a reference cannot be linked, so the cell is ignored.
			if (rowRef.IsEmpty || colRef.IsEmpty)
				return;

			//relation type is simple
			if (reportDef.RelType.Equals("Simple", StringComparison.InvariantCultureIgnoreCase))
			{
				//FromLocation = ROW: write from the rows towards columns, else write from the columns towards rows
				if (reportDef.FromLocation.Equals("ROW"))
					Cntx.AddRelation(rowRef, reportDef.Property.Name, colRef);
				else
					Cntx.AddRelation(colRef, reportDef.Property.Name, rowRef);

				return;
			}

			//if 2 artifacts Ids are refer by them from other artifacts (like a class artifact)
			if (reportDef.RelClass == null)
				return;

			AlfaClass itmve = reportDef.RelClass;

			AlfaProperty relationRow = itmve.GetProperty(reportDef.RowProperty);
			AlfaProperty relationCol = itmve.GetProperty(reportDef.ColProperty);

			if (relationRow == null || relationCol == null)
				return;
			if (relationRow.Type != AlfaValueType.Reference ||
				relationCol.Type != AlfaValueType.Reference)
				return;

			AlfaInstance inst = Cntx.CreateInstance(reportDef.RelClass.Name);
			inst.PutValue(relationRow.Name, rowRef);
			inst.PutValue(relationCol.Name, colRef);

			// Only the IsAffected variant writes a Type value when a new link record is created.
			if (reportDef.RelClassName == "ITPolicyArch (Type=IsAffected)")
				inst.PutValue("Type", "Is Affected");
		}

		/// <summary>
		/// Delete one relation
		/// </summary>
		/// <param name="ds">The DataSet</param>
		/// <param name="endColumns">The last entity columns</param>
		/// <param name="iRow">Row index</param>
		/// <param name="iCol">Col index</param>
		private void DeleteRelation(AlfaDataSet ds, AlfaDataSetColInfoArray endColumns, int iRow, int iCol)
		{
			AlfaReference rowRef = ds[iRow].Reference;
			AlfaReference colRef = endColumns[iCol].Reference;

			// As when creating, a cell whose row or column has no reference is ignored.
			if (rowRef.IsEmpty || colRef.IsEmpty) return;

			if (reportDef.RelType.Equals("Simple", StringComparison.InvariantCultureIgnoreCase))
			{
				//FromLocation = ROW: delete from the rows towards columns, else delete from the columns towards rows
				if (reportDef.FromLocation.Equals("ROW"))
					Cntx.RemoveRelation(rowRef, reportDef.Property.Name, colRef);
				else
					Cntx.RemoveRelation(colRef, reportDef.Property.Name, rowRef);

				return;
			}

			if (reportDef.RelClass == null)
				return;

			AlfaClass itmve = reportDef.RelClass;

			AlfaProperty relationRow = itmve.GetProperty(reportDef.RowProperty);
			AlfaProperty relationCol = itmve.GetProperty(reportDef.ColProperty);

			if (relationRow == null || relationCol == null)
				return;

			if (relationRow.Type != AlfaValueType.Reference ||
				relationCol.Type != AlfaValueType.Reference)
				return;

			string sql = "DELETE FROM {0} WHERE {1} = '{2}' AND {3} = '{4}'";
			sql = string.Format(sql, itmve.DBTableName, itmve.DBFieldName(relationRow), rowRef,
							itmve.DBFieldName(relationCol), colRef);
			// The same Type filter as when reading limits the delete to the variant shown in this
			// report.
			if (itmve.Name == "ITPolicyArch")
			{
				string clause = " AND {0} = '{1}'";
				string val = "Implements";
				if (reportDef.RelClassName == "ITPolicyArch (Type=IsAffected)")
				{
					val = "Is Affected";
				}
				sql += string.Format(clause, itmve.DBFieldName("Type"), val);
			}
			AlfaNativeSql cmd = new AlfaNativeSql(sql);
			cmd.ExecutionType = AQLExecutionType.DBMS;
			Cntx.ModelSource.ExecuteCommandSql(cmd);
		}
	}
}
