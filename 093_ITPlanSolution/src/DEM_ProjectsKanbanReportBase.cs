/*
 * Builds a kanban matrix: row 0 holds one header for demands and one for projects, row 1 holds one
 * column per visible status, and row 2 holds the demand and project cards. OnEnterView creates the
 * project manager and puts default stereotypes into the view context. OnGetData then calls
 * ReadBasicInforamtion, which sets the stereotype fields and matrixView that the later handlers
 * read. Move and add handlers either link a demand to a project or change a demand's status; when
 * EnableAction is set they only check, throwing ActionEnableException with confirmation text.
 * Hiding a status writes its qualified name into matrixView, and pseudo references on header rows
 * are blocked from navigation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	public partial class DEM_ProjectsKanbanReportBase
	{
		#region Constants

		/// <summary>
		/// Last pseudo instance id handed out by GetNextPseudoRef; it is not reset between data
		/// loads.
		/// </summary>
		private int pseudoInstId;
		/// <summary>
		/// Marks status header rows; OnBeforeNavigate compares reference class ids against this
		/// value.
		/// </summary>
		private const int pseudoClassId = -19998;
		#endregion // Constants

		/// <summary>
		/// Created in OnEnterView; ReadBasicInforamtion, CreateConfirmationMessage and
		/// GetProjectStereotypes call it, so they depend on that handler running first.
		/// </summary>
		ProjectManager pm;
		/// <summary>
		/// Reloaded on each OnGetData and then used by OnExecuteAction and OnBeforeEdit for hidden
		/// statuses and the view instance.
		/// </summary>
		MatrixView matrixView;
		/// <summary>
		/// Combined status set assigned in OnGetData only when both classes have statuses;
		/// OnBeforeEdit passes it on as XStrings.
		/// </summary>
		AlfaDataSet dsDSPS;
		IAlfaContext cntx;
		
		public DEM_ProjectsKanbanReportBase(IAlfaContext aCntx)
		{
			cntx = aCntx;
		}

		public IAlfaContext Cntx { get { return cntx; } }
		
		public void OnEnterView(IAlfaView aView)
		{
			try
			{
				pm = new ProjectManager(Cntx);
				pm.Init();

				string className = Cntx.GetClassAndStereotypeName(aView.BaseReference);
				string stereotypeName = "";
				// When the view opens on a demand, that demand's stereotype is forced into the
				// context and the selector is locked.
				if (AlfaClass.ParseClassName(className, ref stereotypeName) == "Demand")
				{
					Cntx.PutValue(aView.ContextReference, "DemandStereotype", stereotypeName);

					// Действия разработчика - запрет перевыбора запроса для которого создаётся проект.
					IAlfaControl ctrl = aView.FindControlByProperty("DemandStereotype");
					if (ctrl != null)
					{
						ctrl.Enabled = false;
					}
				}

				// Otherwise an empty context value falls back to the Demand class's first
				// stereotype, if it has one.
				string dsStereotype = Cntx.GetStrValue(aView.ContextReference, "DemandStereotype");
				if (string.IsNullOrEmpty(dsStereotype))
				{
					AlfaClass cl = Cntx.ModelSource.FindClassByName("Demand");
					if (cl != null)
					{
						AlfaStrArray stereotypes = cl.Stereotypes.GetNames();
						if (stereotypes.Count > 0)
						{
							dsStereotype = stereotypes[0];
							Cntx.PutValue(aView.ContextReference, "DemandStereotype", dsStereotype);
						}
					}
				}

				string projectStereotype = Cntx.GetStrValue(aView.ContextReference, "ProjectStereotype");
				if (string.IsNullOrEmpty(projectStereotype))
				{
					// An empty project stereotype is filled with the project manager's default for
					// demands and stored back into the context.
					projectStereotype = pm.GetDefaultDemandProjectStereotype();
					Cntx.PutValue(aView.ContextReference, "ProjectStereotype", projectStereotype);
				}
			}
			catch (Exception ex)
			{
				// Failures are recorded on the view's ErrorState rather than rethrown.
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		private void ReadBasicInforamtion(AlfaMatrix anObject)
		{
			// Определение активного стерестотипа.
			demandStereotype = Cntx.GetStrValue(anObject.ContextReference, "DemandStereotype");
			// Same first-stereotype fallback as OnEnterView, but the value is only kept in the
			// field, not written to the context.
			if (string.IsNullOrEmpty(demandStereotype))
			{
				AlfaClass cl = Cntx.ModelSource.FindClassByName("Demand");
				if (cl != null)
				{
					AlfaStrArray stereotypes = cl.Stereotypes.GetNames();
					if (stereotypes.Count > 0)
					{
						demandStereotype = stereotypes[0];
					}
				}
			}
			// For example, stereotype "X" gives "Demand:X", and an empty stereotype gives plain
			// "Demand".
			demandClassName = "Demand" + (!string.IsNullOrEmpty(demandStereotype) ? ":" + demandStereotype : "");

			projectStereotype = Cntx.GetStrValue(anObject.ContextReference, "ProjectStereotype");
			if (string.IsNullOrEmpty(projectStereotype))
			{
				projectStereotype = pm.GetDefaultDemandProjectStereotype();
			}
			projectClassName = "Project" + (!string.IsNullOrEmpty(projectStereotype) ? ":" + projectStereotype : "");

			// вспомогательный объект мониторинга видимости элементов.
			matrixView = new MatrixView(Cntx);
			// Loads the stored view settings, including hidden statuses, for this base object
			// under the "DEM_ProjectsKanban" key.
			matrixView.Load(anObject.BaseReference, "DEM_ProjectsKanban");
		}

		public void OnGetData(AlfaMatrix anObject)
		{
			try
			{
				ReadBasicInforamtion(anObject);
				// The status sets need the class names that ReadBasicInforamtion has just set.
				AlfaDataSet dsDS = GetStatusDataSet(demandClassName);
				AlfaDataSet dsPS = GetStatusDataSet(projectClassName);
				// If either class has no statuses, the matrix is left unbuilt.
				if (AlfaDataSet.IsNullOrEmpty(dsPS) || AlfaDataSet.IsNullOrEmpty(dsDS))
				{
					return;
				}

				// Заплатка, чтобы использовать метод rowObjNameImageTooltip в стандартном построителе 
				// диалога скрытых элементов.
				dsDSPS = PrepareCombinedStatusSet(dsDS, dsPS);

				string classIcon1 = Cntx.GetClassIcon(demandClassName);
				string classIcon2 = Cntx.GetClassIcon(projectClassName);

				Color ddColor = Cntx.ModelSource.Solution.GetClassBackgroundColor(demandClassName);
				Color dpColor = Cntx.ModelSource.Solution.GetClassBackgroundColor(projectClassName);

				(AlfaRefArray demandRefs, Dictionary<string, List<AlfaRefImage>> demandStatusDict) = GetDemands(anObject.BaseReference);
				Dictionary<AlfaReference, AlfaRefImageEx> assignedProject = GetAssignedProjects(demandRefs);

				(Dictionary<AlfaReference, List<AlfaRefImage>> projectDemands,
					Dictionary<string, List<AlfaRefImage>> projectStatusDict) = GetProjects(anObject.BaseReference);

				// Так как в матрице не допускаются строки или столбцы без инфы, то необходимо скорректировать размер
				// смежного заголовка.
				int hiddenDSCount = matrixView.SelectHiddenXStrings(dsDS, "QValue");
				int hiddenPSCount = matrixView.SelectHiddenXStrings(dsPS, "QValue");
				// If every status of either class is hidden, one class header would span no
				// columns, so only a caption message is shown.
				if (hiddenDSCount == dsDS.Count || hiddenPSCount == dsPS.Count)
				{
					anObject.CaptionBarString = SolTr.Translate("All release statuses are hidden at least for one class");
					return;
				}

				// Column count is the visible statuses; for example, 5 demand statuses with 1
				// hidden and 4 project statuses with none give 8 columns.
				anObject.MatrixSize = new Size(dsDS.Count + dsPS.Count - (hiddenDSCount + hiddenPSCount), 3);
				anObject.FixedColCount = 0;
				anObject.FixedRowCount = 2;
				anObject.IndicatorsAlwaysBottom = true;

				// 4.1. Смежные заголовки.
				AlfaMatrixItem matrixItem = null;
				matrixItem = anObject.CreateItem(0, 0, CommonUtil.GetClassTrCaption(Cntx, demandClassName));
				matrixItem.StartCol = 0;
				// With 4 visible demand statuses the demand header spans columns 0 to 3, and the
				// project header below then starts at 4.
				matrixItem.EndCol = dsDS.Count - 1 - hiddenDSCount;
				matrixItem.Category = "DemandRoot";

				AlfaMatrixItem psItem = anObject.CreateItem(0, matrixItem.EndCol + 1, CommonUtil.GetClassTrCaption(Cntx, projectClassName));
				psItem.StartCol = matrixItem.EndCol + 1;
				psItem.EndCol = matrixItem.EndCol + 1 + dsPS.Count - hiddenPSCount - 1;
				psItem.Category = "ProjectRoot";

				Dictionary<string, int> statusesDS = new Dictionary<string, int>();
				Dictionary<string, int> statusesPS = new Dictionary<string, int>();

				// 4.2. Заголовки по столбцам.
				int iCol = 0;
				// Rows that SelectHiddenXStrings counted are skipped by their IsSelected flag, so
				// columns stay consecutive; demand statuses come first, then project statuses.
				for (int i = 0; i < dsDS.Count; i++)
				{
					if (dsDS[i].IsSelected)
					{
						continue;
					}

					string value = dsDS.GetString(i, "Value");
					string image = dsDS.GetString(i, "Image");
					string tooltip = dsDS.GetString(i, "Tooltip");
					AlfaRefImage rImage = new AlfaRefImage(dsDS[i].Reference, image);

					matrixItem = anObject.CreateItem(1, iCol++, rImage);
					matrixItem.Hint = tooltip;
					// The Tag keeps the raw status, which GetStatusQualifiedName and the status
					// change in OnMoveItem both read.
					matrixItem.Tag = value;
					matrixItem.Category = "DemandStatus";
					matrixItem.BColor = ddColor;

					// Maps raw status to column; cards whose status is hidden have no entry here
					// and are therefore not placed.
					statusesDS[value] = matrixItem.Column;
				}

				for (int i = 0; i < dsPS.Count; i++)
				{
					if(dsPS[i].IsSelected)
					{
						continue;
					}

					string value = dsPS.GetString(i, "Value");
					string image = dsPS.GetString(i, "Image");
					string tooltip = dsPS.GetString(i, "Tooltip");
					AlfaRefImage rImage = new AlfaRefImage(dsPS[i].Reference, image);

					matrixItem = anObject.CreateItem(1, iCol++, rImage);
					matrixItem.Hint = tooltip;
					matrixItem.Tag = value;
					matrixItem.Category = "ProjectStatus";
					matrixItem.BColor = dpColor;

					statusesPS[value] = matrixItem.Column;
				}

				// Row 2 cells can hold many cards; only demand cards are draggable and can run
				// actions.
				foreach (string status in statusesDS.Keys)
				{
					int column = statusesDS[status];
					List<AlfaRefImage> lstRef;
					if (demandStatusDict.TryGetValue(status, out lstRef))
					{
						foreach (AlfaRefImage rImage in lstRef)
						{
							matrixItem = anObject.CreateItem(2, column, rImage);
							matrixItem.Picture = classIcon1;
							matrixItem.CanDrag = true;
							matrixItem.ExecuteEnableAction = true;
							matrixItem.Category = "Demand";
							matrixItem.BColor = ddColor;

							AlfaRefImageEx refProject;
							// An assigned demand gets one indicator with its project's icon whose
							// active area points at the project.
							if (assignedProject.TryGetValue(rImage.Reference, out refProject))
							{
								string ico = Cntx.GetClassIcon(refProject.Reference, refProject.Stereotype);
								IndicatorInfo ii = new IndicatorInfo();
								ii.IndicatorIndex = 0;
								ii.IndicatorName = ico;
								ii.Area = new AlfaItemActiveArea();
								ii.Area.Reference = refProject.Reference;
								ii.Area.Image = refProject.Image;
								matrixItem.Indicators.Add(ii);
							}
						}
					}
				}

				foreach (string status in statusesPS.Keys)
				{
					int column = statusesPS[status];
					List<AlfaRefImage> lstRef;
					if (projectStatusDict.TryGetValue(status, out lstRef))
					{
						foreach (AlfaRefImage rImage in lstRef)
						{
							matrixItem = anObject.CreateItem(2, column, rImage);
							matrixItem.Picture = classIcon2;
							matrixItem.Category = "Project";
							matrixItem.BColor = dpColor;

							List<AlfaRefImage> refDs;
							// A project card gets one indicator per linked demand, numbered by
							// position, each pointing at that demand.
							if (projectDemands.TryGetValue(rImage.Reference, out refDs))
							{
								for (int i = 0; i < refDs.Count; i++)
								{
									AlfaRefImage rDS = refDs[i];
									IndicatorInfo ii = new IndicatorInfo();
									ii.IndicatorIndex = i;
									ii.IndicatorName = classIcon1;
									ii.Area = new AlfaItemActiveArea();
									ii.Area.Reference = rDS.Reference;
									ii.Area.Image = rDS.Image;
									matrixItem.Indicators.Add(ii);
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		public void GetDemandStereotypes(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				AlfaClass cl = Cntx.ModelSource.FindClassByName("Demand");
				if (cl == null)
				{
					return;
				}

				// Fills the control with the Demand class's stereotypes and preselects the one
				// stored in the context, if any.
				AlfaDataSet ds = CommonUtil.CreateClassStereotypesDataSet(Cntx, cl.Name);
				string activeStereotype = Cntx.GetStrValue(aView.ContextReference, "DemandStereotype", false);
				if (ds != null && !string.IsNullOrEmpty(activeStereotype))
				{
					ds.Select(activeStereotype, true);
				}

				aCtrl.DataSet = ds;
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		public void GetProjectStereotypes(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				AlfaClass cl = Cntx.ModelSource.FindClassByName("Project");
				if (cl == null)
				{
					return;
				}

				string activeStereotype = Cntx.GetStrValue(aView.ContextReference, "ProjectStereotype");

				AlfaDataSet ds = Cntx.CreateDataSet("", "");
				ds.AddColumn("Name", AlfaValueType.String, false);

				bool haveSelected = false;
				// defstIndex 0 doubles as "not set", so the first stereotype flagged
				// DefaultForDemand is taken; for example, defaults at 2 and 4 give 2.
				int defstIndex = 0;
				ProjectStereotypeArray stereotypes = pm.GetAllStereotypes();
				for (int i = 0; i < stereotypes.Count; i++)
				{
					ProjectStereotype st = stereotypes[i];
					ds.AddEmptyRow();
					ds.PutValue(ds.Count - 1, "Name", st.Name);
					ds[ds.Count - 1][0].TranslatedDatum = Tr.TranslateMM(st.Caption);

					if (st.DefaultForDemand && defstIndex == 0)
					{
						defstIndex = ds.Count - 1;
					}

					if (activeStereotype == st.Name)
					{
						ds[ds.Count - 1].IsSelected = true;
						haveSelected = true;
					}
				}
				
				// With no stereotypes the control keeps its previous dataset.
				if (ds.Count == 0)
				{
					return;
				}

				// When the stored value matches none of them, the default's name is written to the
				// context and that row is selected.
				if (!haveSelected)
				{
					Cntx.PutValue(aView.ContextReference, "ProjectStereotype", ds[defstIndex].GetString(0, false));
					ds.Select(defstIndex, true);
				}

				aCtrl.DataSet = ds;
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		public void OnMoveItem(AlfaMatrix anObject, AlfaActionInfo anInfo)
		{
			// In the enable pass, dropping on the project header while the demand is already
			// assigned raises the confirmation text as an exception.
			if (anInfo.EnableAction && anObject.SelectedItem != null && anObject.SelectedItem.Category == "ProjectRoot")
			{
				AlfaReference rTo = Cntx.GetRefValue(anInfo.Reference, "AssignedToProject");
				if (!rTo.IsEmpty)
				{
					string msg = CreateConfirmationMessage(rTo);
					if (!string.IsNullOrEmpty(msg))
					{
						throw new ActionEnableException(msg);
					}
				}
				return;
			}

			// Every other enable check passes without further work.
			if (anInfo.EnableAction)
			{
				return;
			}

			try
			{
				AlfaActionDropInfo nfo = (AlfaActionDropInfo)anInfo.Argument;
				if (anObject.SelectedItem != null)
				{
					// Dropping on the project header opens the project-creation editor with the
					// current project stereotype, after a confirmation.
					if (anObject.SelectedItem.Category == "ProjectRoot")
					{
						anInfo.NextOperation = ButtonOperation.ShowEditor;
						anInfo.View = "DEM_CreateProject_Editor";
						anObject.Globals["ProjectStereotype"] = projectStereotype;
						anInfo.ShowConfirmation = true;
						anInfo.Message = "Are you sure?";
						return;
					}

					// Dropping on a project card links the dragged demand to that project.
					if (anObject.SelectedItem.Category == "Project")
					{
						Cntx.AddRelation(anInfo.Reference, "AssignedToProject", anObject.SelectedItem.Reference);
						return;
					}
				}

				// Изменение состояния.
				AlfaMatrixItem item = GetStatusItem(anObject, nfo.Column);
				if (item != null && item.Category == "DemandStatus")
				{
					bool needCommit = false;
					// needCommit becomes true only if the write raises no exception, so
					// EndTransaction commits on success; a missing instance still commits with no
					// change.
					Cntx.StartTransaction();
					try
					{
						AlfaInstance inst = Cntx.GetInstanceForUpdate(anInfo.Reference);
						if (inst != null)
						{
							Cntx.PutValue(inst, "Status", item.Tag as string);
						}
						needCommit = true;
					}
					finally
					{
						Cntx.EndTransaction(needCommit);
					}
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		public void OnAddInstance(AlfaMatrix anObject, AlfaActionInfo anInfo)
		{
			// In the enable pass, the selected item's own project assignment triggers the
			// confirmation.
			if (anInfo.EnableAction && anObject.SelectedItem != null)
			{
				AlfaReference rTo = Cntx.GetRefValue(anObject.SelectedItem.Reference, "AssignedToProject");
				if (!rTo.IsEmpty)
				{
					string msg = CreateConfirmationMessage(rTo);
					if (!string.IsNullOrEmpty(msg))
					{
						throw new ActionEnableException(msg);
					}
				}
				return;
			}

			try
			{
				// Drops into the two fixed header rows, or into fixed columns, are refused with an
				// error.
				if (anInfo.Row < anObject.FixedRowCount || anInfo.Column < anObject.FixedColCount)
				{
					anObject.ErrorState.SetError(SolTr.Translate("The operation is not allowed."));
					return;
				}

				// Создание связи Запрос на Проект.
				if (anObject.SelectedItem != null)
				{
					// The selected item's AssignedToProject is set to the reference passed with
					// the action.
					Cntx.AddRelation(anObject.SelectedItem.Reference, "AssignedToProject", anInfo.Reference);
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		public void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (anInfo.Name == "AddProject")
				{
					// The selector for AddProject receives the current project stereotype.
					anObject.Globals["SelectorStereotype"] = projectStereotype;
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		public void OnExecuteAction(AlfaMatrix anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (anInfo.Name == "HideAxisElement")
				{
					if (anObject.SelectedItem == null)
					{
						return;
					}

					// The header's qualified name, such as "Demand.New", is added to the hidden
					// list and saved, so the next OnGetData leaves that column out.
					string qName = GetStatusQualifiedName(anObject.SelectedItem);
					matrixView.HiddenXStrings.Adjoin(qName);
					matrixView.Save();
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		public void OnBeforeEdit(AlfaMatrix anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (anInfo.Name == "AxesQuickEdit")
				{
					// The view settings instance is handed to the editor, together with its
					// caption and the combined status set.
					AlfaInstance inst = matrixView.GetViewInstance(true);
					if (inst != null)
					{
						anInfo.Instance = inst;
						string editorCaption = GetEditorCaption(anObject);
						if (!string.IsNullOrEmpty(editorCaption))
						{
							anObject.Globals["ViewCaption"] = editorCaption;
						}

						// Заплатка для использования подготовленного набора в виде PreviewDataSet.
						anObject.Globals["XStrings"] = dsDSPS;
					}
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		public void OnBeforeNavigate(AlfaMatrix anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Status header rows carry pseudo references, so navigating to one is turned into
				// navigating to an empty reference.
				if (anInfo.Reference.ClassId == pseudoClassId)
				{
					anInfo.Reference = AlfaReference.Empty;
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
	}
}
