/*
 * Builds and runs an editable tree report of evaluation indicators. CreateView writes the view
 * definition, which holds a parameter panel, a Presentation/DataSet control and the Save and
 * Action buttons, and binds the view's events to the attribute-tagged handlers below. On the first
 * OnGetData call the report definition is read from the control's XML. Then CreateDataSet runs
 * each item's query through ProcessEvaluationItem and CreateReportTree, and CreateReportRow adds
 * one sub-row per indicator type that GetIndicatorDataSet returns. Edits go back through Save,
 * which writes changed indicator rows and can recompute aggregated indicators. SaveChangedRows and
 * UpdateChangedRows carry unsaved edits across a refresh in changedHash.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
	/// <summary>
	/// UC: Evaluation report implementation.
	/// </summary>
	[AlfaClass("ViewHandler")]
	public class CustomEvaluationReport : CustomReport_ViewHandler, ITranslatableReportTemplate, IQueryOwner
	{
		/// <summary>
		/// Read from the control XML on the first OnGetData call and kept from then on;
		/// CreateReportRow, Save and ComputeIndicators read its flags.
		/// </summary>
		protected EvaluationReportDef reportDef = null; //!< definition
		/// <summary>
		/// Created together with reportDef; resolves IndicatorType objects from references and runs
		/// the automatic indicator computation.
		/// </summary>
		protected EvaluationManager evMngr; //!< ev manager for refreshes
		/// <summary>
		/// The data set last handed to the presentation; Save, ComputeIndicators and Copy work on
		/// it and return early while it is null.
		/// </summary>
		protected AlfaDataSet        dataSet; //!< result

		/// <summary>
		/// Starts true, so Save and ComputeIndicators do nothing until OnGetData copies the
		/// definition's ReadOnly flag here.
		/// </summary>
		protected bool bReadOnly = true; //!< can write
		/// <summary>
		/// Maps keys of the form "indicatorTypeRef_objectRef" to edited rows; SaveChangedRows fills
		/// it before an edit and UpdateChangedRows uses it and clears it on the next fill.
		/// </summary>
		protected Hashtable changedHash = new Hashtable(); //!<Hash for remembering the changed rows between refreshes
		/// <summary>
		/// Reset at the start of each OnGetData and raised in CreateReportRow for every Value or
		/// Comments input cell.
		/// </summary>
		protected int iCreatedInputCells = 0; //!< created input cells
		/// <summary>
		/// Reset at the start of each OnGetData and raised in CreateReportRow for every object row
		/// and every indicator sub-row.
		/// </summary>
		protected int iCreatedRows       = 0; //!< created rows
		/// <summary>
		/// -1 means no limit; both limits are reloaded from the definition on every fill.
		/// </summary>
		protected int maxInputCells      = -1; //!< max # of input cells
		protected int maxRows            = -1; //!< max # of rows

		//---------------------------------------------------------------------
		/// <summary>
		/// UC: Constructor.
		/// </summary>
		//---------------------------------------------------------------------
		public CustomEvaluationReport()
		{
		}

		/// <summary>
		/// Gets the graphical report's data set control.
		/// </summary>
		private static AlfaControlDef GetGraphicControlDef(AlfaViewDef aViewDef)
		{
			// A null view has no controls to search.
			if (aViewDef == null)
			{
				return null;
			}

			// Returns the first control whose type is Presentation and subtype DataSet, which is
			// the "Evaluation" control that CreateView adds, or null when there is none.
			return aViewDef.TraverseControlDefs().FirstOrDefault(c => (c.Type == "Presentation") && (c.SubType == "DataSet"));
		}

		/// <summary>
		/// Returns the translatable strings of the report
		/// </summary>
		/// <param name="aReport">report object
		///</param>
		public AlfaStrArray GetTranslatableStrings(AlfaReport aReport)
		{
			AlfaStrArray strArray = new AlfaStrArray();

			AlfaControlDef dataSetCtrlDef = GetGraphicControlDef(aReport.ViewDef);

			// With no data set control, or no stored XML, there is nothing to scan, so an empty
			// array is returned.
			if ((dataSetCtrlDef == null) || dataSetCtrlDef.XmlDef.IsEmptyOrNull())
			{
				return strArray;
			}

			// A local definition is read here rather than the reportDef field, so this works even
			// if the view was never opened.
			EvaluationReportDef reportDef = new EvaluationReportDef();
			reportDef.ReadXml(dataSetCtrlDef.XmlDef);

			try
			{
				// Breadth-first walk without recursion: the top-level items are queued, and each
				// processed item appends its children to the same list, so the while loop reaches
				// every depth. Example: two roots, where the first has one child, give three
				// entries processed as root1, root2, child.
				List<EvaluationReportItem> itemList = new List<EvaluationReportItem>();

				for (int i = 0; i < reportDef.Items.Count; i++)
				{
					itemList.Add((EvaluationReportItem)reportDef.Items[i]);
				}

				int j = 0;
				while (j < itemList.Count)
				{
					EvaluationReportItem rptItem = (EvaluationReportItem)itemList[j];

					// Both the row query and the items query of each item are scanned, and any
					// strings found are added to strArray.
					AlfaTranslationScanner.ScanReportQuery(rptItem.Query.Trim(), strArray, this.Cntx.ModelSource);
					AlfaTranslationScanner.ScanReportQuery(rptItem.ItemsQuery.Trim(), strArray, this.Cntx.ModelSource);

					for (int i = 0; i < rptItem.Items.Count; i++)
					{
						itemList.Add((EvaluationReportItem)rptItem.Items[i]);
					}

					j++;
				}
			}
			catch (Exception ex)
			{
				// A failure is only logged, and the strings collected before it are still
				// returned.
				LogHelper.WriteDebug(LogSubjects.Settings, ex.Message, ex);
			}

			return strArray;
		}

		/// <summary>
		/// Scans the query of the report.
		/// </summary>
		/// <param name="aQueryInfoObj">
		/// Query information object provides information about queries needing
		/// check for wild card. Parsed instrument data is stored into this object.
		/// </param>
		public void ScanForQueries(QueryInfoObject aQueryInfoObj)
		{
			// Only report owners are handled; any other owner leaves the query info untouched.
			if ((aQueryInfoObj.Owner is AlfaReport rpt) == false)
			{
				return;
			}

			AlfaControlDef dataSetCtrlDef = GetGraphicControlDef(rpt.ViewDef);

			if ((dataSetCtrlDef == null) || dataSetCtrlDef.XmlDef.IsEmptyOrNull())
			{
				return;
			}

			EvaluationReportDef reportDef = new EvaluationReportDef();
			reportDef.ReadXml(dataSetCtrlDef.XmlDef);

			try
			{
				// OfType skips entries of another type, where the cast in GetTranslatableStrings
				// would throw.
				foreach (EvaluationReportItem item in reportDef.Items.OfType<EvaluationReportItem>())
				{
					ProcessItem(item);
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Settings, ex.Message, ex);
			}

			// Local recursive helper: registers the item's ItemsQuery under the item's name, then
			// does the same for each child, depth first.
			void ProcessItem(EvaluationReportItem anItem)
			{
				aQueryInfoObj.AddQuery(anItem.ItemsQuery, anItem.Name);

				foreach (EvaluationReportItem childItem in anItem.Items.OfType<EvaluationReportItem>())
				{
					ProcessItem(childItem);
				}
			}
		}


		#region Creation of the View

		/// <summary>
		/// UC: Create the "View" for the <c>anReport</c> <see cref="AlfaReport"></see>.
		/// </summary>
		/// <param name="ms">Model source</param>
		/// <param name="aReport"></param>
		//---------------------------------------------------------------------
		public static void CreateView( AlfaModelSource ms, AlfaReport aReport)
		{
			// Builds the view definition from scratch; it is stored on the report only at the end,
			// as an object and as XML.
			AlfaViewDef viewDef = new AlfaViewDef();

			viewDef.CanCreateBookmark = true;
			viewDef.OwnerTag          = aReport; //<! needed for shell
			viewDef.Name              = "Report_View";
			viewDef.Caption           = Tr.TranslateMM( aReport.Caption);
			viewDef.SaveContext       = true;
			viewDef.Type              = AlfaViewDef.Types.GraphicView;
			viewDef.DesignType        = AlfaViewDef.DesignTypes.Undefined;
			viewDef.Accessibility     = AlfaAccessibility.Public;
			
			// The assembly and class name point the view at this class, so the handler names
			// registered below belong to it.
			viewDef.AssemblyName      = "ITPlan";
			viewDef.AssemblyClass     = "ITPlanSolution.CustomEvaluationReport";

			// OnExitView, defined below, writes pending edits when the view is left.
			AlfaMethod method = new AlfaMethod("OnEnterView"    , "OnEnterView");
			viewDef.Methods.Add(method);
			method = new AlfaMethod("OnExitView"     , "OnExitView");
			viewDef.Methods.Add(method);

			AlfaControlDef parameterPanel = new AlfaControlDef();
			parameterPanel.Name         	= "ParametersPanel";
			parameterPanel.Collapsable    = true;
			parameterPanel.Type           = "Panel";
			parameterPanel.Dock           = "Top";
			parameterPanel.Height         = 87;
			parameterPanel.TabIndex       = 0;
			viewDef.Controls.Add(parameterPanel);

			AlfaControlDef buttonDef = new AlfaControlDef();
			buttonDef.Name           = "SubmitButton";
			buttonDef.Type           = "Button";
			buttonDef.DefaultButton  = true;
			buttonDef.Height         = 20;
			buttonDef.Width          = 100;
			buttonDef.Caption        = "Update";
			buttonDef.Submit         = true;
			buttonDef.Left           = 300;
			buttonDef.Top            = 20;
			buttonDef.TabIndex       = 0;
			buttonDef.Methods.Add(new AlfaMethod("OnClickSubmit", "OnButtonClick")); // The OnButtonClick handler is in ViewHandler class.
			parameterPanel.Controls.Add(buttonDef);

			//этот дата сет и будет основой для создания отображения
			AlfaControlDef dsCtrlDef = new AlfaControlDef();
			// GetGraphicControlDef finds this control later by its Presentation/DataSet type; its
			// Source "PO" matches the name of the presentation definition built below.
			dsCtrlDef.Name = "Evaluation";
			dsCtrlDef.Type = "Presentation";
			dsCtrlDef.SubType = "DataSet";
			dsCtrlDef.Dock = "Fill";
			dsCtrlDef.InlineEdit = true;

			// The control is set to refresh on submit, so the Update button leads back into the
			// data handler registered below.
			dsCtrlDef.RefreshOnSubmit = true;

			dsCtrlDef.TabIndex = 1;
			dsCtrlDef.Source = "PO";
			// The handlers named here match the attributes on OnGetData, OnExecuteAction and
			// OnBeforeEdit in this class.
			method = new AlfaMethod("OnGetData", "OnGetPresentationData");
			dsCtrlDef.Methods.Add(method);
			method = new AlfaMethod("OnExecuteAction", "OnExecuteAction");
			dsCtrlDef.Methods.Add(method);
			method = new AlfaMethod("OnBeforeEdit", "OnBeforeEdit");
			dsCtrlDef.Methods.Add(method);
			viewDef.Controls.Add(dsCtrlDef);

			//записываем в него флажки параметров
			EvaluationReportDef repDef = new EvaluationReportDef();
			// A fresh definition with ComputeAllIndicators off is stored as the control's initial
			// XML; OnGetData reads it back through ReadXml.
			repDef.ComputeAllIndicators = false;

			dsCtrlDef.XmlDef = repDef.WriteXmlContent();

			//Создание отображения

			AlfaPresentationDef presDef = new AlfaPresentationDef();

			presDef.AllowWizardOverload = false;
			presDef.Name = "PO";
			presDef.HasToolBar = true;
			presDef.HasEditButton = true;

			// The button names are matched elsewhere: EnableButtons hides Save and &Action for
			// read-only reports, and OnExecuteAction switches on Save, Compute and Copy.
			AlfaButton button = new AlfaButton();
			button.Name = "Save";
			button.Caption = "Save";
			button.Operation = ButtonOperation.Action;
			button.DisableInShowMode = true;
			button.ApplyTo = "BaseInstance";
			button.Picture = "Save";
			presDef.Buttons.Add(button);

			button = new AlfaButton();
			button.Name = "&Action";
			button.Caption = "Action";
			button.Operation = ButtonOperation.None;
			button.DisableInShowMode = true;
			button.Picture = "Action";
			presDef.Buttons.Add(button);

			// Copy applies to one selected Artifact row and runs without a transaction;
			// OnExecuteAction sends it to Copy, which reads the selected reference from the action
			// info.
			AlfaButton subButton = button.CreateChildButton();
			subButton.Name = "Copy";
			subButton.Caption = " Copy Indicators to All Child Objects";
			subButton.Hint = " Copy Indicators to All Child Objects";
			subButton.Operation = ButtonOperation.Action;
			subButton.ApplyTo = "SingleSelection";
			subButton.ApplyToClass = "Artifact";
			subButton.DisableInShowMode = false;
			subButton.Transaction = false;

			// Compute asks for confirmation and runs in a transaction; EnableButtons hides it when
			// the definition already computes indicators on every save.
			subButton = button.CreateChildButton();
			subButton.Name = "Compute";
			subButton.Caption = "Compute Indicators for All Objects in the Report";
			subButton.Hint = "Compute Indicators for All Objects in the Report";
			subButton.Operation = ButtonOperation.Action;
			subButton.ApplyTo = "System";
			subButton.DisableInShowMode = true;
			subButton.ConfirmMessage = SolTr.Translate("The computation of indicators can take some time. Would you like to perform the computation?");
			subButton.Transaction = true;

			AlfaPresentationItemDef itemDef;

			// Artifact rows can be navigated but not edited; IndicatorType rows are the editable
			// ones, and OnBeforeEdit accepts only those.
			itemDef = new AlfaPresentationItemDef();
			itemDef.ClassName = "Artifact";
			itemDef.CanDelete = false;
			itemDef.CanDetach = false;
			itemDef.CanEdit = false;
			itemDef.CanNavigate = true;
			itemDef.CanShow = false;
			presDef.Items.Add(itemDef);

			itemDef = new AlfaPresentationItemDef();
			itemDef.ClassName = "IndicatorType";
			itemDef.CanDelete = false;
			itemDef.CanDetach = false;
			itemDef.CanEdit = true;
			itemDef.CanNavigate = false;
			itemDef.CanShow = false;
			presDef.Items.Add(itemDef);

			viewDef.PresentationObjects.Add(presDef);

			// A publication control is inserted only when the report has publication definitions.
			if (aReport.PublicationDefs.Count > 0)
			{
				aReport.InsertPublicationControl( viewDef, dsCtrlDef);
			}

			//---------------------------------------------------------------------
			aReport.ViewDef = viewDef;
			// The report keeps both the definition object and its XML form.
			aReport.View = viewDef.WriteXml();
		}

		#endregion

		#region Event handlers
		/// <summary>
		/// Save the data on leaving of the view
		/// </summary>
		[AlfaMethod("ViewHandler", "OnExitView")]
		//---------------------------------------------------------------------
		public void OnExitView(IAlfaView aView, bool bRes)
		{
			// Leaving the view writes pending edits; a failure is reported through the view's
			// error state and not thrown.
			try
			{
				Save();
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}

		/// <summary>
		/// UC: First filling of the shown dataset.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnGetPresentationData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				// While bExecute is false nothing is filled, and the previous data set stays on
				// the control.
				if (bExecute == false)
				{
					return;
				}

				// The counters restart so the limits apply to this fill alone; the old data set is
				// dropped first, so an exception later leaves the control empty.
				iCreatedInputCells = 0;
				iCreatedRows = 0;
				anObject.DataSet = null;

				//если контрол доступен для записи то сбросим флаг readonly для него 
				if ((anObject.Control != null) && (anObject.Control.ControlDef.ReadOnly == false))
				{
					anObject.Control.ControlDef.InlineEdit = true;
				}

				// The base object comes from the view context, but a non-empty master reference
				// takes its place.
				AlfaReference baseRef = anObject.View.GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);

				AlfaReference masterReference = anObject.MasterReference;

				if (masterReference.IsEmpty == false)
				{
					baseRef = masterReference;
				}

				// A report bound to a class needs a base object; without one the fill stops and
				// the control stays empty.
				if (string.IsNullOrEmpty(((AlfaReport)anObject.View.ViewDef.OwnerTag).ApplyToClass) == false && baseRef.IsEmpty)
				{
					return;
				}

				// The definition and the evaluation manager are built only once; later fills reuse
				// them and only re-read the limits.
				if (reportDef == null)
				{
					reportDef = new EvaluationReportDef(Cntx);
					reportDef.ReadXml(anObject.Control.XmlDef);

					bReadOnly = reportDef.ReadOnly;

					evMngr = new EvaluationManager(Cntx);
					evMngr.Aspect = AlfaReference.Empty;
				}

				maxInputCells = reportDef.InputCellsLimit;
				maxRows = reportDef.RowsLimit;

				EnableButtons(anObject);

				AlfaDataSet ds = CreateDataSet(anObject, baseRef);

				// Limits are checked only for editable reports, and only after the whole data set
				// is built. Example: with RowsLimit 500 and 501 rows created, the exception ends
				// in the caption bar and the data set is not shown.
				if (bReadOnly == false)
				{
					if ((maxInputCells != -1) && (iCreatedInputCells > maxInputCells))
					{
						throw new AlfaSolutionException(string.Format(SolTr.Translate("The dataset is too large. The maximum number of input controls may be {0}. Refine your search."), maxInputCells));
					}
					if ((maxRows != -1) && (iCreatedRows > maxRows))
					{
						throw new AlfaSolutionException(string.Format(SolTr.Translate("The dataset is too large. The maximum number of rows may be {0}. Refine your search."), maxRows));
					}
				}

				// Puts back edits stashed by SaveChangedRows before the re-query, so values typed
				// before an edit action survive the refresh.
				UpdateChangedRows(ds);

				anObject.DataSet = ds;
				// Kept in the field so Save, ComputeIndicators and Copy act on the rows the user
				// sees.
				dataSet          = anObject.DataSet;
			}
			catch (Exception ex)
			{
				// Errors are shown in the caption bar and do not propagate.
				anObject.CaptionBarException = ex;
			}
		}

		/// <summary>
		/// UC: Handler for edit event
		/// Saves the changes on Edit, copy all formulas to submits and save these values too
		/// </summary>
		[AlfaMethod("ViewHandler", "OnBeforeEdit")]
		//---------------------------------------------------------------------
		public void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Pending edits are written first, whatever the action name.
				Save();

				if (anInfo.Name.Equals("Edit") == true)
				{
					if (anObject.DataSet == null)
					{
						return;
					}

					// Only the first selected row is used, and only when it is an indicator-type
					// row; in any other case the handler returns without a message.
					AlfaIntArray selectedIndexes = anObject.DataSet.SelectedIndexes;

					if (selectedIndexes.Count == 0)
					{
						return;
					}

					int index = selectedIndexes[0];

					AlfaReference reference = anObject.DataSet[index].Reference;

					AlfaClass cls = Cntx.FindClassById(reference.ClassId);

					if (cls == null || !cls.Name.Equals("IndicatorType"))
					{
						return;
					}

					// CreateReportRow filled INDREF with the stored indicator, which is empty when
					// none has been saved yet, and INDOBJ with the object that owns it.
					AlfaReference existRef = anObject.DataSet.GetReference(index, "INDREF");

					AlfaReference objRef = anObject.DataSet.GetReference(index, "INDOBJ");

					IndicatorType indType = evMngr.GetIndicatorType(reference);

					if (indType == null)
					{
						throw new AlfaSolutionException(SolTr.Translate("The indicator type does not exist."));
					}

					// External and aggregated indicator types are refused; the message reaches the
					// user through ErrorState.
					if (indType.ExternComputed == true)
					{
						throw new AlfaSolutionException(SolTr.Translate("This is an externally computed indicator type and therefore cannot be edited."));
					}

					if (indType.IsComputable == true)
					{
						throw new AlfaSolutionException(SolTr.Translate("This is an aggregated indicator type and therefore cannot be edited."));
					}

					// The instance name joins the row's Evaluation and Indicator columns with ":".
					string name = anObject.DataSet.GetCombinedString(index, "Evaluation,Indicator", ":");

					// With no stored indicator, a temporary Indicator instance gets its name,
					// object, evaluation type and indicator type; otherwise the stored one is
					// loaded and renamed. Either instance goes back to the framework through
					// anInfo.Instance.
					if (existRef.IsEmpty == true)
					{
						cls = Cntx.ModelSource.FindClassByName("Indicator");

						AlfaInstance tmpInstance = Cntx.ModelSource.CreateTmpInstance(cls);

						if (tmpInstance == null)
						{
							throw new AlfaSolutionException(SolTr.Translate("Cannot create the indicator."));
						}

						anInfo.Instance = tmpInstance;

						tmpInstance.PutValue("Name", name);

						tmpInstance.PutValue("Object", objRef);

						tmpInstance.PutValue("EvaluationType", indType.EvaluationType.Reference);

						tmpInstance.PutValue("IndicatorType", reference);
					}
					else
					{
						AlfaInstance modInstance = Cntx.GetInstance(existRef);

						if (modInstance == null)
						{
							throw new AlfaSolutionException(SolTr.Translate("The indicator does not exist."));
						}

						modInstance.PutValue("Name", name);

						anInfo.Instance = modInstance;
					}

					// Edits still in the grid are stashed so UpdateChangedRows can restore them
					// after the refresh; the same hash is passed on through Globals.
					SaveChangedRows(anObject.DataSet);

					// These Globals entries pass a direct-update flag, the stash and an empty
					// aspect to whatever processes the edit.
					anObject.Globals["DirectUpdate"] = true;

					anObject.Globals["ChangedHash"] = changedHash;

					anObject.Globals["Aspect"] = AlfaReference.Empty;
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		/// <summary>
		/// UC: Handler for action events
		/// </summary>
		//---------------------------------------------------------------------
		[AlfaMethod("ViewHandler", "OnExecuteAction")]
		public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				switch (anInfo.Name)
				{
					case "Save":

						// Save returns false for read-only reports, a missing data set, or a
						// missing indicator type or object; the stash is then kept and no message
						// is set.
						if (Save() == false)
						{
							break;
						}

						// After a successful save the stashed edits are obsolete, so they are
						// discarded before the refresh.
						changedHash.Clear();

						anInfo.Message = SolTr.Translate("The data has been saved.");

						anInfo.NextOperation = ButtonOperation.Refresh;
						break;

					case "Compute":

						// Compute runs whatever the ComputeIndicators flag says; ComputeIndicators
						// itself still returns early when the report is read-only or no data set
						// exists.
						ComputeIndicators();

						anInfo.Message = SolTr.Translate("Indicators have been computed.");

						anInfo.NextOperation = ButtonOperation.Refresh;
						break;

					case "Copy":
						// Copy saves both before and after copying; no refresh is requested for
						// this action.
						Copy(anInfo);
						changedHash.Clear();

						break;
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		/// <summary>
		/// UC: To enable and disable buttons
		/// </summary>
		//---------------------------------------------------------------------
		protected override void EnableButtons(AlfaPresentationObject anObject)
		{
			AlfaButton button;

			button = anObject.FindButtonByName("Save");

			if (button != null)
			{
				// This method only hides buttons and never makes one visible.
				if (bReadOnly == true)
				{
					button.Visible = false;
				}
			}

			button = anObject.FindButtonByName("Edit");

			if (button != null)
			{
				if (bReadOnly == true)
				{
					button.Visible = false;
				}
			}

			button = anObject.FindButtonByName("&Action");

			if (button != null)
			{
				if (bReadOnly == true)
				{
					button.Visible = false;
				}
			}

			// When the definition recomputes indicators on every save, the manual Compute entry is
			// hidden.
			if ((reportDef != null) && (reportDef.ComputeIndicators == true))
			{
				button = anObject.FindButtonByName("Compute");

				if (button != null)
				{
					button.Visible = false;
				}
			}
		}
		#endregion

		/// <summary>
		/// UC: Creates data set from indicator sheet.
		/// </summary>
		//---------------------------------------------------------------------
		protected AlfaDataSet CreateDataSet(AlfaPresentationDataSet anObject, AlfaReference aBaseRef)
		{
			// Save, OnBeforeEdit, Copy and UpdateChangedRows read the Value, Comments and
			// reference columns back by name, so the column names must stay in step with them.
			AlfaDataSet ds = Cntx.CreateDataSet();

			ds.AddColumn("Object", AlfaValueType.Text, false);
			ds.AddColumn("Evaluation", AlfaValueType.Text, false);
			ds.AddColumn("Indicator", AlfaValueType.Text, false);
			ds.AddColumn("Value", AlfaValueType.Text, false);
			ds.AddColumn("Comments", AlfaValueType.Memo, false);         //баг 6133, подпись к показателю должна быть без ограничений по длине
			ds.AddColumn("LastUpdate", AlfaValueType.Text, false);
			ds.AddColumn("INDTYPREF", AlfaValueType.Text, false);
			ds.AddColumn("INDOBJ", AlfaValueType.Text, false);
			ds.AddColumn("INDREF", AlfaValueType.Text, false);
			ds.AddColumn("Icon", AlfaValueType.Text, false);

			//проходимся по всей логической модели запроса и выполняем все подзапросы для каждого элемента запроса
			for (int i = 0; i < reportDef.Items.Count; i++)
			{
				EvaluationReportItem item = (EvaluationReportItem)reportDef.Items[i];
				// Each top-level item starts with no parent row and the caller's base reference.
				ProcessEvaluationItem(anObject, ds, null, item, aBaseRef);
			}

			// The finished rows form a tree whose rows all start expanded, with indicator sub-rows
			// under the object rows that CreateReportRow made.
			ds.IsTree = true;
			ds.ExpandAllRows();

			ds.Info = new AlfaDataSetInfo();
			// Object, Evaluation and Indicator always get column info; Value, Comments, Last
			// Update and Icon depend on the definition's Show flags.
			ds.Info.CreateColInfo(SolTr.Translate("Object"), ds.GetColIndex("Object"), 60);
			ds.Info.CreateColInfo(SolTr.Translate("Evaluation"), ds.GetColIndex("Evaluation"), 30);
			ds.Info.CreateColInfo(SolTr.Translate("Indicator"), ds.GetColIndex("Indicator"), 30);

			if (reportDef.ShowValue == true)
			{
				ds.Info.CreateColInfo(SolTr.Translate("Value"), ds.GetColIndex("Value"), 30);
			}

			if (reportDef.ShowComments == true)
			{
				ds.Info.CreateColInfo(SolTr.Translate("Comments"), ds.GetColIndex("Comments"), 60);
			}

			if (reportDef.ShowUpdateTime == true)
			{
				ds.Info.CreateColInfo(SolTr.Translate("Last Update"), ds.GetColIndex("LastUpdate"), 30);
			}

			if (reportDef.ShowIcon == true)
			{
				ds.Info.CreateColInfo(SolTr.Translate("Icon"), ds.GetColIndex("Icon"), 10).SubType = AlfaDataSetColSubType.Picture;
			}
			
			ds.SetTreeColumns("Object");

			ds.Info.TreeLevel = ds.TreeDepth() + 1;

			ds.TreeInfoType = DSTreeInfoType.RowId;

			return ds;
		}

		/// <summary>
		/// Processes the evaluation item.
		/// </summary>
		//---------------------------------------------------------------------
		protected void ProcessEvaluationItem(AlfaPresentationDataSet anObject, AlfaDataSet ds, AlfaDataSetRow aParentRow, EvaluationReportItem anItem, AlfaReference aBaseRef)
		{
			// An item with a blank items query adds nothing, and its child items are skipped too.
			string itemsQuery = anItem.ItemsQuery.Trim();

			if (string.IsNullOrEmpty(itemsQuery))
			{
				return;
			}

			var report = GetReport(anObject);

			// The executor runs the query in report mode against the base reference and uses the
			// search manager's wildcard setting.
			var exec = new CustomReportExecutor(Cntx.ModelSource, AlfaDbRestrictedUserType.Report, report)
			{
				AutoWildCard = Cntx.ModelSource.SearchManager.AutoWildCard
			};

			AlfaDataSet dstmp = exec.ExecuteQuery(anObject, itemsQuery, string.Empty, aBaseRef, AlfaReference.Empty);
			 
			if (AlfaDataSet.IsNullOrEmpty(dstmp) == true)
			{
				return;
			}

			// A tree result is handed to CreateReportTree, which maps nesting levels to child
			// items; child items are not run as separate queries in that case.
			if (dstmp.IsTree == true)
			{
				dstmp.ExpandAllRows();

				CreateReportTree(aParentRow, ds, anItem, dstmp, 0, 0);

				return;
			}

			// For a flat result each row gets a report row, then every child item runs with that
			// row as parent and the row's reference as its base. Example: item A returns objects X
			// and Y and has child B, so B's query runs twice, once with X and once with Y.
			for (int i = 0; i < dstmp.Count; i++)
			{
				AlfaDataSetRow currentReportRow = null;

				AlfaRefImage refImage = dstmp.GetRefImage(i, " ");

				currentReportRow = CreateReportRow(aParentRow, ds, anItem, refImage);

				// Invisible items return the parent row, so the category is copied only for
				// visible ones.
				if (anItem.Visible == true)
				{
					currentReportRow.Category = dstmp[i].Category;
				}

				//проходимся по всем внутренним подзапросам для каждого элемента выполняем его и в качестве данных берем ссылки из этого запроса
				for (int j = 0; j < anItem.Items.Count; j++)
				{
					EvaluationReportItem subItem = (EvaluationReportItem)anItem.Items[j];
					ProcessEvaluationItem(anObject, ds, currentReportRow, subItem, dstmp[i].Reference);
				}                
			}
		}

		/// <summary>
		/// Create report row, adds information about indicator type to it
		/// </summary>
		private AlfaDataSetRow CreateReportRow(AlfaDataSetRow aParentRow, AlfaDataSet ds, EvaluationReportItem anItem, AlfaRefImage aRefImage)
		{
			// An invisible item creates nothing and hands back the parent row, so its children
			// attach one level up; at top level that parent is null.
			AlfaDataSetRow row = null;

			if (anItem.Visible == true)
			{
				if (aParentRow == null)
				{
					row = ds.AddEmptyRow();
				}
				else
				{
					row = aParentRow.CreateSubRow();
				}

				// Every object row and every indicator sub-row counts toward the row limit that
				// OnGetData checks.
				iCreatedRows++;

				row.Reference = aRefImage.Reference;

				row[ds.GetColIndex("Object")].Set(aRefImage.Image);

				// Indicator sub-rows are added only when the item lists evaluation types, one for
				// each result row whose indicator type the manager can resolve.
				if (anItem.EvaluationTypes.Count > 0)
				{
					AlfaDataSet dsTmp = GetIndicatorDataSet(aRefImage.Reference, anItem.EvaluationTypes);

					if (AlfaDataSet.IsNullOrEmpty(dsTmp) == false)
					{
						for (int i = 0; i < dsTmp.Count; i++)
						{
							AlfaReference reference = new AlfaReference(dsTmp.GetString(i, "INDTYPREF"));
							
							// Result rows whose indicator type cannot be resolved are skipped and
							// add no sub-row.
							IndicatorType indType = evMngr.GetIndicatorType(reference);

							if (indType == null)
							{
								continue;
							}

							AlfaDataSetRow indicatorRow = row.CreateSubRow();

							indicatorRow.Reference = reference;

							iCreatedRows++;

							double numValue = dsTmp.GetReal(i, "VAL");

							AlfaStrValue strValue = new AlfaStrValue();
							
							// double.MinValue is treated as no value, and Value then stays empty.
							// Without a range table the number uses the "N2" format, so 1234.5
							// shows as "1,234.50" under an English culture; with a range table the
							// translated semantic text is shown.
							if (numValue != double.MinValue)
							{
								if (indType.RangeDataSet == null)
								{
									strValue.Set(numValue.ToString("N2"));
								}
								else
								{
									strValue = indType.GetSemanticValueTr(numValue);
								}
							}

							indicatorRow[ds.GetColIndex("Evaluation")].Set(dsTmp.GetString(i, "EVTYPNAME"));

							indicatorRow[ds.GetColIndex("Indicator")].Set(dsTmp.GetString(i, "INDTYPNAME"));

							indicatorRow[ds.GetColIndex("Value")].Set(strValue);

							indicatorRow[ds.GetColIndex("Comments")].Set(dsTmp.GetString(i, "COMMENTS"));

							indicatorRow[ds.GetColIndex("LastUpdate")].Set(dsTmp.GetString(i, "UTIME"));

							indicatorRow[ds.GetColIndex("INDTYPREF")].Set(dsTmp.GetString(i, "INDTYPREF"));

							// INDOBJ records the owning object, which Save and OnBeforeEdit need
							// to write or create the indicator.
							indicatorRow[ds.GetColIndex("INDOBJ")].Set(aRefImage.Reference);

							indicatorRow[ds.GetColIndex("INDREF")].Set(dsTmp.GetString(i, "INDREF"));

							// Non-editable types are tinted. Editable ones get input cells only
							// when the report is writable and shows values: with a range table the
							// Value cell gets a new data set filled from it, otherwise it gets
							// cell info without one.
							if (indType.IsEditable == false)
							{
								indicatorRow.RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.Bisque);
							}
							else
							{
								if ((reportDef.ReadOnly == false) && (reportDef.ShowValue == true))
								{
									AlfaDataSet rangeDs = GetDataSetCopy( indType.RangeDataSet);

									if (rangeDs != null)
									{
										indicatorRow.CreateCellInfo(ds.GetColIndex("Value"), rangeDs);
									}
									else
									{
										indicatorRow.CreateCellInfo(ds.GetColIndex("Value"), false);
									}

									// Each Value input cell counts toward the limit, and so does
									// each Comments input cell when comments are shown; 40
									// editable indicator rows with comments shown give 80.
									iCreatedInputCells++;

									if (reportDef.ShowComments == true)
									{
										indicatorRow.CreateCellInfo(ds.GetColIndex("Comments"), false);
										iCreatedInputCells++;
									}
								}
							}

							// The icon is the indicator type's picture for the value, prefixed
							// with "Icon:"; an empty picture name leaves the cell blank.
							if (reportDef.ShowIcon == true)
							{
								double value = dsTmp.GetReal(i, "VAL");

								if (value != double.MinValue)
								{
									var icon = indType.GetIndicatorPicture(value);

									if (icon != "")
									{
										icon = "Icon:" + icon;

										indicatorRow[ds.GetColIndex("Icon")].Set(icon);
									}
								}
							}
						}
					}
				}
			}
			else
			{
				row = aParentRow;
			}

			return row;
		}

		/// <summary>
		/// Creates copy for a given data set
		/// </summary>
		public static AlfaDataSet GetDataSetCopy(AlfaDataSet ds)
		{
			// Null gives null; otherwise a new data set is filled with CopyFrom and returned, a
			// separate object from the source.
			if (ds == null)
			{
				return null;
			}

			AlfaDataSet dsTmp = new AlfaDataSet();
			dsTmp.CopyFrom(ds);

			return dsTmp;
		}

		/// <summary>
		/// UC: Creates the report tree.
		/// </summary>
		//---------------------------------------------------------------------
		private int CreateReportTree(AlfaDataSetRow aParent, AlfaDataSet ds, EvaluationReportItem anItem, AlfaDataSet dsTmp, int aStartPos, int aLevel)
		{
			// Holds the last row created at this level, so the deeper rows that follow are
			// attached under it.
			AlfaDataSetRow row = null;

			// Walks dsTmp from aStartPos and returns the index of the first row it did not take,
			// and the caller goes on from there.
			int i = aStartPos;

			while (i < dsTmp.Count)
			{
				AlfaDataSetRow parentRow = dsTmp[i];

				// A shallower row ends this level and is left for the caller.
				if (parentRow.Level < aLevel)
				{
					break;
				}

				// A row of this level becomes a report row under aParent.
				if (parentRow.Level == aLevel)
				{
					//строка текущего уровня, добавляем её

					AlfaRefImage refImage = dsTmp.GetRefImage(i, " ");

					row = CreateReportRow(aParent, ds, anItem, refImage);

					if (anItem.Visible == true)
					{
						row.Category = parentRow.Category;
					}
				}
				else if (parentRow.Level == aLevel + 1)
				{
					// возвращает индекс последнего обработанного элемента
					EvaluationReportItem nextReportItem = anItem;

					// A row one level deeper starts a recursive call that uses the item's first
					// child item, or the same item when it has none. Example: levels 0,1,1,0 — row
					// 0 is created, the level-1 call takes rows 1 and 2 and returns 3, then row 3
					// is created at level 0.
					if (anItem.Items.Count > 0)
					{
						nextReportItem = (EvaluationReportItem)anItem.Items[0];
					}

					i = CreateReportTree(row, ds, nextReportItem, dsTmp, i, aLevel + 1);
					continue;
				}

				// A row more than one level deeper than aLevel matches neither branch and is
				// passed over.
				i++;
			}

			return i;
		}

		/// <summary>
		/// Исполнение запроса на получение xts фрагмента запроса indicator sheet.
		/// </summary>
		//---------------------------------------------------------------------
		private AlfaDataSet GetIndicatorDataSet(AlfaReference aSemRef, AlfaStrArray anEvTypes)
		{
			int dataCulture = this.Cntx.ModelSource.DataCulture;
			
			// culture stays 0 for the invariant or -1 data culture, and then the plain NAME
			// columns are read; otherwise NAME_n is preferred with NAME as fallback, so culture 7
			// reads ISNULL(EVTYP.NAME_7, EVTYP.NAME).
			int culture = 0;
			if (dataCulture != AlfaMultiCultureManager.Invariant && dataCulture != -1)
			{
				culture = dataCulture;
			}

			//запрос подразумевает получение следующего набора данных:

			string sql = "SELECT EVTYP.NAME EVTYPNAME, INDTYP.NAME INDTYPNAME, ";

			// Prepare query for getting culture related names of objects
			if (culture != 0)
			{
				sql = $"SELECT ISNULL(EVTYP.NAME_{culture}, EVTYP.NAME) EVTYPNAME, ISNULL(INDTYP.NAME_{culture}, INDTYP.NAME) INDTYPNAME, ";
			}

			// The left joins keep every indicator type of each listed evaluation type even when
			// the object has no indicator yet; the IND columns are then null.
			sql += "INDTYP.REFSTR INDTYPREF, IND.REFSTR INDREF, IND.OBJECT INDOBJ, IND.VALUE VAL, IND.SEMANTICVALUE SEMVAL, IND.COMMENTS COMMENTS, IND.UPDATETIME UTIME FROM EVALUATIONTYPE EVTYP\r\n";
			sql += "LEFT JOIN INDICATORTYPE INDTYP ON EVTYP.REFSTR = INDTYP.EVALUATIONTYPE\r\n";
			// Only indicators with no aspect that belong to aSemRef are joined; each embedded
			// value has its single quotes doubled by EscapeSqlLiteral.
			sql += "LEFT JOIN INDICATOR IND ON (INDTYP.REFSTR = IND.INDICATORTYPE AND IND.ASPECT IS NULL AND IND.OBJECT = '" + EscapeSqlLiteral(aSemRef?.ToString()) + "')\r\n";
			// CreateReportRow calls this only when the item has at least one evaluation type, so
			// the IN list is not empty.
			sql += "WHERE EVTYP.NAME IN (";
			for (int i = 0; i < anEvTypes.Count; i++)
			{
				if (i > 0)
				{
					sql += ",";
				}

				sql += "'" + EscapeSqlLiteral(anEvTypes[i]) + "'";
			}

			// Sorting by evaluation name first puts rows of the same evaluation next to each
			// other, which the loop below relies on.
			sql += ") ORDER BY EVTYPNAME,INDTYPNAME";

			AlfaDataSet ds = this.Cntx.ModelSource.GetDataSetSql(sql);

			// Repeated evaluation names after the first row of each group are blanked, so the grid
			// shows each name once. Example: E1, E1, E2 becomes E1, "", E2.
			string currEvName = "";
			for (int i = 0; i < ds.Count; i++)
			{
				string evName = ds.GetString(i, "EVTYPNAME");

				if (currEvName.Equals(evName))
				{
					ds.PutValue(i, "EVTYPNAME", "");
				}
				else
				{
					currEvName = evName;
				}
			}

			return ds;
		}

		/// <summary>
		/// Doubles single quotes so that a value can be placed inside an SQL string literal.
		/// </summary>
		private static string EscapeSqlLiteral(string aValue)
		{
			// "it's" becomes "it''s"; null returns null, which string concatenation in the caller
			// treats as an empty string.
			return aValue?.Replace("'", "''");
		}

		/// <summary>
		/// Сохранение показателей после редактирования.
		/// </summary>
		//---------------------------------------------------------------------
		private bool Save()
		{
			// Read-only reports and a missing data set return false and write nothing.
			if (bReadOnly == true)
			{
				return false;
			}

			if (dataSet == null)
			{
				return false;
			}

			int itypClassId = Cntx.GetClassId("IndicatorType");

			for (int i = 0; i < dataSet.Count; i++)
			{
				// Only rows marked Changed whose reference is an indicator type are written;
				// object rows are passed over.
				if (dataSet[i].Changed == true)
				{
					if (dataSet[i].Reference.ClassId == itypClassId)
					{
						//Пришлось получить объект еще раз - иначе менялся только тот экземпляр объекта, который first и назвать в обновлении нужного индикатора по objref он не мог.
						IndicatorType indType = evMngr.GetIndicatorType( dataSet[i].Reference);

						if (indType == null)
						{
							// A missing indicator type or an empty object ends the save with
							// false; the rows after it are not written, and the automatic
							// computation does not run.
							return false;
						}

						AlfaReference objRef = dataSet.GetReference(i, "INDOBJ");

						if ( objRef.IsEmpty == true)
						{
							return false;
						}

						// With a range table, GetNumericValue maps the chosen text to a number.
						// Without one, the text is parsed as a double and turned back into its
						// semantic text, and a parse failure keeps the GetNumericValue result.
						string value = dataSet.GetString(i, "Value", false);
						double num = indType.GetNumericValue(value);
						if (indType.RangeDataSet == null)
						{
							try
							{
								num = double.Parse(value);
							}
							catch { }
							value = indType.GetSemanticValue(num);
						}

						string comments = dataSet.GetString(i, "Comments");

						// The indicator is written with an empty aspect and the current time; the
						// returned reference goes into INDREF, so a later edit opens the stored
						// indicator and does not create a new one.
						AlfaReference outRef = Cntx.ModelSource.UpdateIndicator("Indicator", indType.EvaluationType.Reference, indType.Reference, AlfaReference.Empty,
																									 objRef, num, value, comments, DateTime.Now);

						if (outRef.IsEmpty == false)
						{
							//для внесения в Dataset редактируемого показателя.
							dataSet.PutValue(i, "INDREF", outRef);
						}
					}
				}
			}

			// With ComputeIndicators set, every save that reaches this point also recomputes the
			// aggregated indicators.
			if (reportDef.ComputeIndicators == true)
			{
				ComputeIndicators();
			}

			return true;
		}

		/// <summary>
		/// Обновление вычисляемых показателей.
		/// </summary>
		//---------------------------------------------------------------------
		private void ComputeIndicators()
		{
			if (bReadOnly == true)
			{
				return;
			}

			if (dataSet == null)
			{
				return;
			}

			int itypClassId = Cntx.GetClassId("IndicatorType");

			for (int i = 0; i < dataSet.Count; i++)
			{
				AlfaReference reference = dataSet[i].Reference;

				// Only object rows are computation targets; indicator rows are passed over.
				if (reference.ClassId != itypClassId)
				{
					// ComputeAllIndicators computes every automatic indicator of the object.
					// Otherwise only the computable types found among its direct sub-rows are
					// passed, so an object with sub-rows for T1 (computable) and T2 (not
					// computable) computes T1 only.
					if (reportDef.ComputeAllIndicators == true)
					{
						// Failures are ignored per object, so one failing object does not stop the
						// others.
						try
						{
							evMngr.ComputeAutoIndicatorDirect(reference);
						}
						catch { }
					}
					else
					{
						AlfaDataSetRowArray rows = dataSet[i].Rows;

						if ((rows != null) && (rows.Count > 0))
						{
							IndicatorTypeArray indTypes = new IndicatorTypeArray();

							for (int j = 0; j < rows.Count; j++)
							{
								AlfaReference subReference = rows[j].Reference;

								if (subReference.ClassId == itypClassId)
								{
									IndicatorType indType = evMngr.GetIndicatorType(subReference);
	
									if ((indType != null) && (indType.IsComputable == true))
									{
										indTypes.Add(indType);
									}
								}
							}

							if (indTypes.Count > 0)
							{
								try
								{
									evMngr.ComputeAutoIndicatorDirect(reference, indTypes);
								}
								catch { }
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Copies the values down the tree.
		/// </summary>
		private void Copy(AlfaActionInfo anInfo)
		{
			if (dataSet == null)
			{
				return;
			}

			// Saves first, so edits already in the grid are stored before any values are copied.
			Save();

			int itypClassId = Cntx.GetClassId("IndicatorType");

			Hashtable hash = new Hashtable();

			// Finds the selected object's row; its direct indicator rows that have a non-empty
			// Value become templates, keyed by indicator type reference.
			for (int i = 0; i < dataSet.Count; i++)
			{
				if (dataSet[i].Reference.Equals(anInfo.Reference))
				{
					if (dataSet[i].Rows == null)
					{
						return;
					}

					for (int j = 0; j < dataSet[i].Rows.Count; j++)
					{
						AlfaDataSetRow row = dataSet[i].Rows[j];

						if (row.Reference.ClassId == itypClassId && !string.IsNullOrEmpty(row.GetString(dataSet.GetColIndex("Value"))))
						{
							hash[row.Reference] = row;
						}
					}

					for (int j = 0; j < dataSet[i].Rows.Count; j++)
					{
						AlfaDataSetRow row = dataSet[i].Rows[j];

						// Each direct child object row gets Value and Comments from the template
						// of the same indicator type and is marked Changed for the final save.
						// Only children one level down are visited; deeper descendants keep their
						// values.
						if (row.Reference.ClassId != itypClassId && row.Rows != null)
						{
							for (int k = 0; k < row.Rows.Count; k++)
							{
								AlfaDataSetRow ir = row.Rows[k];

								if (ir.Reference.ClassId == itypClassId)
								{
									AlfaDataSetRow tr = (AlfaDataSetRow)hash[ir.Reference];

									if (tr != null)
									{
										string val = tr.GetString( dataSet.GetColIndex("Value"));
										string comments = tr.GetString( dataSet.GetColIndex("Comments"));

										ir[dataSet.GetColIndex("Value")].Set(val);
										ir[dataSet.GetColIndex("Comments")].Set(comments);
										ir.Changed = true;
									}
								}
							}
						}
					}
				}
			}
			// The second save writes the copied values.
			Save();
		}

		/// <summary>
		/// After query execution, update changed values
		/// </summary>
		/// <param name="ds">dataset to update changed valyes</param>
		protected void UpdateChangedRows(AlfaDataSet ds)
		{
			// With nothing stashed there is nothing to restore.
			if (changedHash.Count == 0)
			{
				return;
			}

			int valIndex = ds.GetColIndex("Value");

			int comIndex = ds.GetColIndex("Comments");

			int refIndex = ds.GetColIndex("INDREF");

			// If a needed column is missing the method returns early, and the stash is not
			// cleared.
			if (valIndex == -1 || comIndex == -1 || refIndex == -1)
			{
				return;
			}

			int itypClassId = Cntx.GetClassId("IndicatorType");

			for (int i = 0; i < ds.Count; i++)
			{
				if (ds[i].Reference.ClassId == itypClassId)
				{
					IndicatorType indType = evMngr.GetIndicatorType(ds[i].Reference);

					if (indType != null)
					{
						AlfaReference indObjRef = ds.GetReference(i, "INDOBJ");

						if ( indObjRef.IsEmpty == false)
						{
							AlfaReference indRef = ds.GetReference(i, "INDREF");

							// Same key as in SaveChangedRows: the indicator type's reference
							// string, an underscore, then the object's reference string.
							string key = indType.Reference.ToRefString() + "_" + indObjRef.ToRefString();

							AlfaDataSetRow modRow = changedHash[key] as AlfaDataSetRow;

							if (modRow != null)
							{
								AlfaReference modIndRef = modRow.GetReference(refIndex);

								// The stashed value is used only if its INDREF matches the new
								// row. An indicator stored in the meantime gives the new row a
								// non-empty INDREF that differs from the empty stashed one, so the
								// fresh value is kept.
								if (indRef.Equals(modIndRef) == true)
								{
									ds[i][valIndex].Set(modRow[valIndex]);
									ds[i][comIndex].Set(modRow[comIndex]);
									// Restored rows are marked Changed, so the next Save writes
									// them.
									ds[i].Changed = true;
								}
							}
						}
					}
				}
			}

			// The stash is used for one refresh only.
			changedHash.Clear();
		}

		/// <summary>
		/// before update, save changed values for the next repetition of the query
		/// </summary>
		/// <param name="ds">dataset with changed values</param>
		protected void SaveChangedRows(AlfaDataSet ds)
		{
			// Replaces any previous stash; only Changed indicator rows whose type resolves and
			// whose object is set are stored.
			changedHash.Clear();

			int itypClassId = Cntx.GetClassId("IndicatorType");

			for (int i = 0; i < ds.Count; i++)
			{
				if (ds[i].Changed == true && ds[i].Reference.ClassId == itypClassId)
				{
					IndicatorType indType = evMngr.GetIndicatorType(ds[i].Reference);

					if (indType != null)
					{
						AlfaReference indObjRef = ds.GetReference(i, "INDOBJ");

						if ( indObjRef.IsEmpty == false)
						{
							string key = indType.Reference.ToRefString() + "_" + indObjRef.ToRefString();

							// The row object itself is stored; when two rows give the same key,
							// the later one wins.
							changedHash[key] = ds[i];
						}
					}
				}
			}
		}
	}
}
