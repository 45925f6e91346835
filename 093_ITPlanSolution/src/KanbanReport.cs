/*
 * Runs a Kanban-style matrix report as a view handler, from building the view definition to
 * editing objects by dragging them between cells. CreateView assembles a view with an Update
 * button and an AffinityMatrix presentation control bound to presentation object PO1, and stores
 * it on the report both as an object and as XML. When data is requested, OnGetData reads a
 * KanbanReportDef from the control's XmlDef once, renders a fresh report into the matrix, then
 * computes each class entry's lane rectangle and tags cells and items with category ids. The
 * create, add, detach and move handlers map a cell back to its lane entry through those rectangles
 * and turn the row and column header under it into relation changes or property updates. They
 * therefore depend on OnGetData having run first and filled reportDef, report and the lane
 * dictionary.
 */
using QuanoLix;
using PrideRen;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using QuanoLix.Utilities;
using AlfaCore;

namespace ITPlanSolution
{
	/// <summary>
	/// Instance fields carry state from one handler call to the next: OnGetData fills reportDef,
	/// report and entryRangeDict, and every action handler further down reads them to resolve
	/// cells, lanes and header items.
	/// </summary>
	[AlfaClass("ViewHandler")]
	public class KanbanReport : CustomReport_ViewHandler, ITranslatableReportTemplate, IQueryOwner
	{
		/// <summary>
		/// Parsed from the control's XmlDef in Init and kept for the life of this handler, because
		/// initialized stays true afterwards.
		/// </summary>
		protected KanbanReportDef reportDef;
		/// <summary>
		/// Replaced with a new KanbanReportImpl on each OnGetData call; the action handlers ask it
		/// for the header items that belong to a cell.
		/// </summary>
		protected MatrixDiagramReport report;
		/// <summary>
		/// Set by Init so that the definition is read only once; later renders reuse the same
		/// reportDef.
		/// </summary>
		protected bool initialized = false;
		
		private AlfaReference selectedObject = AlfaReference.Empty;
		private AlfaRefArray selectedObjects = new AlfaRefArray();
		protected List<string> themeColors;
		protected int themeColorsCounter;
		
		/// <summary>
		/// When false, CheckEditRights returns at once and every rights check in the relation and
		/// property updates is skipped.
		/// </summary>
		protected bool bCheckRights = true;
		/// <summary>
		/// Maps a class entry's ClassName to its lane in matrix coordinates, with X as the column
		/// and Y as the row; it is cleared and rebuilt by SetEntryRanges after each render. Entries
		/// that share a ClassName overwrite each other, and the last one wins.
		/// </summary>
		private Dictionary<string, Rectangle> entryRangeDict = new Dictionary<string, Rectangle>();
		
		public KanbanReport()
		{
		}

		/// <summary>
		/// Builds the view definition for a report: a collapsible parameter panel with a submit
		/// button, the matrix presentation control with its event bindings, and presentation object
		/// PO1 with its toolbar buttons. The finished definition is stored on aReport both as
		/// ViewDef and as serialized XML in View.
		/// </summary>
		public static void CreateView(AlfaModelSource ms, AlfaReport aReport)
		{
			AlfaViewDef viewDef = new AlfaViewDef();
			viewDef.CanCreateBookmark = true;
			// OnGetData casts OwnerTag back to AlfaReport to read ApplyToClass, so it must stay
			// the report instance.
			viewDef.OwnerTag = aReport;
			viewDef.Name = "Report_View";
			viewDef.Caption = Tr.TranslateMM(aReport.Caption);
			viewDef.SaveContext = true;
			viewDef.Type = AlfaViewDef.Types.GraphicView;
			viewDef.DesignType = AlfaViewDef.DesignTypes.Undefined;
			viewDef.Accessibility = AlfaAccessibility.Public;
			viewDef.AssemblyName = "ITPlan";
			// The runtime dispatches this view's events to this class through the assembly and
			// class name.
			viewDef.AssemblyClass = "ITPlanSolution.KanbanReport";
			viewDef.Methods.Add(new AlfaMethod("OnEnterView", "OnEnterView"));
			
			// Parameters panel
			// ----------------
			AlfaControlDef panelControl = new AlfaControlDef();
			panelControl.Name = "ParametersPanel";
			panelControl.Collapsable = true;
			panelControl.Type = "Panel";
			panelControl.Dock = "Top";
			panelControl.Height = 87;
			panelControl.TabIndex = 0;
			viewDef.Controls.Add(panelControl);
			
			AlfaControlDef submitBtn = new AlfaControlDef();
			submitBtn.Name = "SubmitButton";
			submitBtn.Type = "Button";
			submitBtn.DefaultButton = true;
			submitBtn.Height = 20;
			submitBtn.Width = 100;
			submitBtn.Caption = "Update";
			// Submit together with RefreshOnSubmit on the matrix control makes the Update button
			// reload the matrix data.
			submitBtn.Submit = true;
			submitBtn.Left = 300;
			submitBtn.Top = 20;
			submitBtn.TabIndex = 0;
			submitBtn.Methods.Add(new AlfaMethod("OnClickSubmit", "OnButtonClick"));
			
			panelControl.Controls.Add(submitBtn);

			// Matrix map
			// -----------
			AlfaControlDef graphicCtrl = new AlfaControlDef();
			graphicCtrl.Name = "MatrixMap";
			graphicCtrl.Type = "Presentation";
			// GetGraphicControlDef finds the matrix control by Type "Presentation" and SubType
			// "AffinityMatrix", so changing either string hides the report definition from
			// translation and query scanning.
			graphicCtrl.SubType = "AffinityMatrix";
			graphicCtrl.Dock = "Fill";
			graphicCtrl.RefreshOnSubmit = true;
			// Must equal the presentation object's Name set below ("PO1") for the control to be
			// bound to it.
			graphicCtrl.Source = "PO1";
			graphicCtrl.TabIndex = 1;
			viewDef.Controls.Add(graphicCtrl);
			// In each binding the second string matches the name in an [AlfaMethod] attribute of
			// this class, for example OnGetPresentationData on OnGetData, so renaming an attribute
			// requires changing the binding here.
			graphicCtrl.Methods.Add(new AlfaMethod("OnGetData", "OnGetPresentationData"));
			graphicCtrl.Methods.Add(new AlfaMethod("OnExecuteAction", "OnExecuteAction"));
			graphicCtrl.Methods.Add(new AlfaMethod("OnCanDropItem", "OnCanDropItem"));
			graphicCtrl.Methods.Add(new AlfaMethod("OnMoveItem", "OnMoveItem"));
			graphicCtrl.Methods.Add(new AlfaMethod("OnCreateInstance", "OnCreateInstance"));
			graphicCtrl.Methods.Add(new AlfaMethod("OnAddInstance", "OnAddInstance"));
			graphicCtrl.Methods.Add(new AlfaMethod("OnDetachInstance", "OnDetachInstance"));
			graphicCtrl.Methods.Add(new AlfaMethod("OnBeforeNavigate", "OnBeforeNavigate"));

			// Presentation object
			// -------------------------
			AlfaPresentationDef presDef = new AlfaPresentationDef();
			viewDef.PresentationObjects.Add(presDef);
			presDef.Name = "PO1";
			presDef.AssemblyName = "";
			presDef.AssemblyClass = "";
			presDef.HasActionButton = false;
			presDef.HasDeleteButton = false;
			presDef.HasDetachButton = false;
			presDef.HasEditButton = false;
			presDef.HasShowButton = false;
			presDef.HasExportButton = true;
			presDef.HasNavigateButton = true;
			presDef.HasToolBar = true;
			presDef.HasCaptionBar = true;
			presDef.HasZoomButton = false;
			
			AlfaButton presButton = null;
			
			// add create button
			presButton = new AlfaButton();
			presDef.Buttons.Add(presButton);
			presButton.Name = "&CreateObject";
			presButton.Caption = Tr.Translate("Create");
			presButton.Type = AlfaButtonType.Action;
			presButton.ClassName = "";
			presButton.Picture = "New";
			presButton.Hint = "Create Object...";
			presButton.Visible = true;
			presButton.DisableInShowMode = true;
			presButton.ApplyTo = "BaseInstance";
			presButton.ViewMode = AppViewMode.Both;
			presButton.Operation = ButtonOperation.Create;
			presButton.EditAfterCreate = true;
			
			// add 'add object' button
			presButton = new AlfaButton();
			presDef.Buttons.Add(presButton);
			presButton.Name = "&AddObject";
			presButton.Caption = Tr.Translate("Add");
			presButton.Type = AlfaButtonType.Action;
			presButton.ClassName = "";
			presButton.Picture = "AddObject";
			presButton.Hint = "Add Object...";
			presButton.Visible = true;
			presButton.DisableInShowMode = true;
			presButton.ApplyTo = "BaseInstance";
			presButton.ViewMode = AppViewMode.Both;
			presButton.Operation = ButtonOperation.Add;
			presButton.MultiSelect = true;
			
			// add delete button
			presButton = new AlfaButton();
			presDef.Buttons.Add(presButton);
			presButton.Name = "&DeleteObject";
			presButton.Caption = Tr.Translate("Delete");
			presButton.Type = AlfaButtonType.Action;
			presButton.ClassName = "";
			presButton.Picture = "Delete";
			presButton.Hint = "Delete Object...";
			presButton.Visible = true;
			presButton.DisableInShowMode = true;
			presButton.ApplyTo = "SingleSelection";
			presButton.ApplyToCategory = "SEMOBJ";
			presButton.ViewMode = AppViewMode.Both;
			presButton.Operation = ButtonOperation.Delete;
			presButton.MultiSelect = true;
			
			// add 'detach' button
			presButton = new AlfaButton();
			presDef.Buttons.Add(presButton);
			presButton.Name = "&DetachObject";
			presButton.Caption = Tr.Translate("Detach");
			presButton.Type = AlfaButtonType.Action;
			presButton.ClassName = "";
			presButton.Picture = "Detach";
			presButton.Hint = "Detach Object...";
			presButton.Visible = true;
			presButton.DisableInShowMode = true;
			presButton.ApplyTo = "SingleSelection";
			presButton.ApplyToCategory = "SEMOBJ";
			presButton.ViewMode = AppViewMode.Both;
			presButton.Operation = ButtonOperation.Detach;
			presButton.MultiSelect = true;
			
			// Artifact items in the matrix can only be navigated; editing, showing, deleting and
			// detaching through the item are turned off.
			AlfaPresentationItemDef presItem = new AlfaPresentationItemDef("Artifact");
			presItem.CanDelete = false;
			presItem.CanDetach = false;
			presItem.CanEdit = false;
			presItem.CanShow = false;
			presItem.CanNavigate = true;
			presDef.Items.Add(presItem);

			// The publication control is inserted only when the report has at least one
			// publication definition.
			if (aReport.PublicationDefs.Count > 0)
			{
				aReport.InsertPublicationControl(viewDef, graphicCtrl);
			}

 			// ViewDef and its XML form are both assigned so that the object and the serialized
 			// view describe the same definition.
 			aReport.ViewDef = viewDef;
			aReport.View = XmlSerializableUtils.WriteXml(viewDef);
		}
		
		/// <summary>
		/// Walks the whole control tree and returns the first Presentation control of subtype
		/// AffinityMatrix, or null when the view definition is null or has no such control.
		/// </summary>
		protected static AlfaControlDef GetGraphicControlDef(AlfaViewDef aViewDef)
		{
			if (aViewDef == null)
				return null;
			return aViewDef.TraverseControlDefs().FirstOrDefault(c => c.Type == "Presentation" && c.SubType == "AffinityMatrix");
		}
		
		/// <summary>
		/// Collects strings for translation from the stored report definition: non-empty color rule
		/// names first, then whatever AlfaTranslationScanner finds in each query. Returns an empty
		/// array when there is no matrix control or it has no XmlDef.
		/// </summary>
		public virtual AlfaStrArray GetTranslatableStrings( AlfaReport aReport )
		{
			AlfaStrArray trStrings = new AlfaStrArray();
			
			AlfaControlDef graphCtrlDef = GetGraphicControlDef(aReport.ViewDef);
			if(graphCtrlDef == null || graphCtrlDef.XmlDef.IsEmptyOrNull())
				return trStrings;
			KanbanReportDef repDef = new KanbanReportDef(Cntx.ModelSource);
			repDef.ReadXml(graphCtrlDef.XmlDef);
			
			// Color rule names are added before any query is scanned, so they are kept even when a
			// scan later fails.
			foreach (string n in repDef.ColorRules.Cast<INameable>().Select(no => no.Name).Where(n => !n.IsEmptyOrNull()))
			{
				trStrings.Add(n);
			}
			
			try
			{
				// Cell, row and column queries are trimmed and scanned in that order; an exception
				// in any of them skips all remaining scans, including the rule groups, and is only
				// written to the debug log.
				for(int i = 0; i < repDef.CellQueries.Count; i++)
				{
					AlfaTranslationScanner.ScanReportQuery(((ReportQueryDef)repDef.CellQueries[i]).Query.Trim(), trStrings, Cntx.ModelSource);
				}
				for(int i = 0; i < repDef.RowQueries.Count; i++)
				{
					AlfaTranslationScanner.ScanReportQuery(((ReportQueryDef)repDef.RowQueries[i]).Query.Trim(), trStrings, Cntx.ModelSource);
				}
				for(int i = 0; i < repDef.ColumnQueries.Count; i++)
				{
					AlfaTranslationScanner.ScanReportQuery(((ReportQueryDef)repDef.ColumnQueries[i]).Query.Trim(), trStrings, Cntx.ModelSource);
				}
				
				try
				{
					// Each rule group has its own try with an empty catch, so a failure while
					// scanning indicator rules is ignored and color and connection rules are still
					// scanned.
					for (int i = 0; i < repDef.IndicatorRules.Count; i++)
						AlfaTranslationScanner.ScanReportQuery(((ReportIndicatorRule)repDef.IndicatorRules[i]).Query, trStrings, Cntx.ModelSource);
				}
				catch (Exception) { }
				
				try
				{
					for (int i = 0; i < repDef.ColorRules.Count; i++)
						AlfaTranslationScanner.ScanReportQuery(((ReportColorRule)repDef.ColorRules[i]).Query, trStrings, Cntx.ModelSource);
				}
				catch (Exception) { }
				
				try
				{
					for (int i = 0; i < repDef.ConnectionRules.Count; i++)
						AlfaTranslationScanner.ScanReportQuery(((ReportConnectionRule)repDef.ConnectionRules[i]).Query, trStrings, Cntx.ModelSource);
				}
				catch (Exception) { }
			}
			catch(Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
			}
			
			return trStrings;
		}
		
		/// <summary>
		/// Registers every query of the stored definition with aQueryInfoObj under a translated
		/// label naming its role. It returns without adding anything when the owner is not an
		/// AlfaReport or the matrix control has no XmlDef. OfType skips list entries that do not
		/// implement IReportQuery.
		/// </summary>
		public void ScanForQueries(QueryInfoObject aQueryInfoObj)
		{
			AlfaReport report = aQueryInfoObj.Owner as AlfaReport;
			if(report == null)
				return;

			AlfaControlDef graphCtrlDef = GetGraphicControlDef(report.ViewDef);
			if(graphCtrlDef == null || graphCtrlDef.XmlDef.IsEmptyOrNull())
				return;
			KanbanReportDef repDef = new KanbanReportDef(Cntx.ModelSource);
			repDef.ReadXml(graphCtrlDef.XmlDef);
			
			// All six groups share one try, so an exception while adding one query stops the
			// groups that follow and is only logged.
			try
			{
				foreach(IReportQuery repQuery in repDef.CellQueries.OfType<IReportQuery>())
				{
					aQueryInfoObj.AddQuery(repQuery, SolTr.Translate("Cell Query"));
				}
				foreach(IReportQuery repQuery in repDef.RowQueries.OfType<IReportQuery>())
				{
					aQueryInfoObj.AddQuery(repQuery, SolTr.Translate("Row Query"));
				}
				foreach(IReportQuery repQuery in repDef.ColumnQueries.OfType<IReportQuery>())
				{
					aQueryInfoObj.AddQuery(repQuery, SolTr.Translate("Column Query"));
				}
				foreach(IReportQuery repQuery in repDef.ConnectionRules.OfType<IReportQuery>())
				{
					aQueryInfoObj.AddQuery(repQuery, SolTr.Translate("Connection Rule Query"));
				}
				foreach(IReportQuery repQuery in repDef.ColorRules.OfType<IReportQuery>())
				{
					aQueryInfoObj.AddQuery(repQuery, SolTr.Translate("Color Rule Query"));
				}
				foreach(IReportQuery repQuery in repDef.IndicatorRules.OfType<IReportQuery>())
				{
					aQueryInfoObj.AddQuery(repQuery, SolTr.Translate("Indicator Rule Query"));
				}
			}
			catch(Exception ex)
			{
				LogHelper.WriteDebug(QuanoLix.LogSubjects.System, ex.Message, ex);
			}
		}
		
		/// <summary>
		/// Reads the report definition from the bound control's XML and prepares its structures
		/// against the current context. Because initialized is then set, XML changes made after the
		/// first render are not seen by this handler instance.
		/// </summary>
		protected virtual void Init(AlfaPresentationObject anObject, AlfaReference aBaseRef)
		{
			reportDef = new KanbanReportDef(Cntx.ModelSource);
			reportDef.ReadXml(anObject.Control.XmlDef);
			reportDef.InitStructures(Cntx);
			initialized = true;
		}
		
		/// <summary>
		/// Renders the report into the matrix. The base reference comes from the view's base
		/// artifact selector, and a non-empty master reference replaces it. Buttons are updated
		/// before the ApplyToClass check, so they are set even when there is nothing to show. The
		/// steps after that must keep their order: header data sets and pseudo class settings are
		/// set on the new report before CreateReport; lane ranges are computed from the rendered
		/// matrix and then used by MarkCellAndItems. Any exception goes to the caption bar.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnGetPresentationData")]
		public virtual void OnGetData(AlfaPresentationObject anObject)
		{
			try
			{
				// When bExecute is false nothing is rendered, and the previous report object and
				// lane ranges stay as they were.
				if(!bExecute)
					return;
				
				AlfaReference baseRef = anObject.View.GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);
				AlfaReference masterRef = anObject.MasterReference;
				if(!masterRef.IsEmpty)
					baseRef = masterRef;
					
				if(!initialized)
				{
					Init(anObject, baseRef);
				}
				
				UpdateButtons(anObject);
				
				AlfaReport owner = (AlfaReport)anObject.View.ViewDef.OwnerTag;				
				// A report tied to a class shows nothing until a base object is chosen or supplied
				// by a master view.
				if(owner != null && !string.IsNullOrEmpty(owner.ApplyToClass) && baseRef.IsEmpty)
					return;
				
				report = new KanbanReportImpl(Cntx, reportDef);
				
				report.PartialDefinitionEnabled = true;
				// Dragging content items is allowed as soon as any one lane entry permits moving
				// items.
				report.CanDragContentItem = reportDef.Entries.Any(ce => ce.CanMoveItem);
				
				SetHeaderDataSets();
				SetPseudoClassSettings();
				
				report.CreateReport(baseRef, anObject.ContextReference, anObject);
				report.LayoutReport();

				// The presentation object is expected to be an AlfaMatrix; SetEntryRanges and
				// MarkCellAndItems read its size and fixed row and column counts.
				AlfaMatrix matrix = anObject as AlfaMatrix;
				report.RenderToMatrix(matrix);
				// Must run before MarkCellAndItems and before any action handler, since both read
				// entryRangeDict.
				SetEntryRanges(matrix);
				MarkCellAndItems(matrix);

				if (reportDef.ShowLegend)
					report.CreateLegend(anObject);
				
				return;
			}
			catch(Exception ex)
			{
				anObject.CaptionBarException = ex;
			}
		}

		/// <summary>
		/// Handles only the action named GenerateSLXML, which saves the presentation as Silverlight
		/// XML; other action names do nothing. The cast to AlfaPresentationDiagram throws if the
		/// object is of another kind, and the exception is reported through ErrorState.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnExecuteAction")]
		public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if(anInfo.Name == "GenerateSLXML")
				{
					DiagramViewManager.SaveSilverlightXML((AlfaPresentationDiagram)anObject);
					return;
				}
			}
			catch(Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		/// <summary>
		/// Writes the axis values of the target cell into a newly created object. Header cells are
		/// refused, for example column 3 of row 0 when there is one fixed row. The object's class
		/// and stereotype must have an entry whose lane contains the cell. Errors are reported
		/// through ErrorState rather than thrown.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnCreateInstance")]
		public void OnCreateInstance(AlfaMatrix anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (anInfo.Row < anObject.FixedRowCount || anInfo.Column < anObject.FixedColCount)
					throw new AlfaSolutionException(SolTr.Translate("The operation is not allowed."));
	
				var entry = GetClassEntry(anInfo.Reference, anInfo.Row, anInfo.Column);
				if (entry == null)
					throw new AlfaSolutionException(SolTr.Translate("The operation is not allowed."));
				
				AddRelations(anObject, entry, anInfo.Reference, anInfo.Row, anInfo.Column);
			}
			catch(Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		/// <summary>
		/// Follows the same path as OnCreateInstance: header cells and cells outside the object's
		/// lane are refused, then AddRelations sets the row and column values of the target cell on
		/// the added object.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnAddInstance")]
		public void OnAddInstance(AlfaMatrix anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (anInfo.Row < anObject.FixedRowCount || anInfo.Column < anObject.FixedColCount)
					throw new AlfaSolutionException(SolTr.Translate("The operation is not allowed."));
	
				var entry = GetClassEntry(anInfo.Reference, anInfo.Row, anInfo.Column);
				if (entry == null)
					throw new AlfaSolutionException(SolTr.Translate("The operation is not allowed."));

				AddRelations(anObject, entry, anInfo.Reference, anInfo.Row, anInfo.Column);
			}
			catch(Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		/// <summary>
		/// Removes the cell's axis values from the object. Because bPreAdd is false, non-reference
		/// axis properties are overwritten with a new AlfaBoolValue, while reference axes lose only
		/// the relation to the header object. Indicators are then rescanned for that object.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnDetachInstance")]
		public void OnDetachInstance(AlfaMatrix anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (anInfo.Row < anObject.FixedRowCount || anInfo.Column < anObject.FixedColCount)
					throw new AlfaSolutionException(SolTr.Translate("The operation is not allowed."));
	
				var entry = GetClassEntry(anInfo.Reference, anInfo.Row, anInfo.Column);
				if (entry == null)
					throw new AlfaSolutionException(SolTr.Translate("The operation is not allowed."));

				RemoveRelations(anObject, entry, anInfo.Reference, anInfo.Row, anInfo.Column, false);
				anInfo.RescanIndicators = true;
				anInfo.RescanIndicatorsForObjects.Add(anInfo.Reference);
			}
			catch(Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		
		/// <summary>
		/// Checks only that the drop target is not a header cell, and reports the refusal through
		/// ErrorState instead of throwing. Lane membership is checked later, in OnMoveItem.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnCanDropItem")]
		public void OnCanDropItem(AlfaMatrix anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (anInfo.Row < anObject.FixedRowCount || anInfo.Column < anObject.FixedColCount)
					anObject.ErrorState.SetError(SolTr.Translate("The operation is not allowed."));
			}
			catch(Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		[AlfaMethod("ViewHandler", "OnBeforeNavigate")]
		public void OnBeforeNavigate(AlfaMatrix anObject, AlfaActionInfo anInfo)
		{
		}

		/// <summary>
		/// Moves or copies an item between cells. The source cell comes from anInfo and the target
		/// cell from the AlfaActionDropInfo in its Argument. A drop on a header cell returns
		/// without an error. Both cells must resolve to the same entry instance, so an item stays
		/// in its lane. A move removes the source cell's relations (bPreAdd true keeps scalar
		/// values, which AddRelations overwrites) and then adds the target's. A copy keeps the
		/// source relations and, when the entry enables object creation, gives the target relations
		/// to a new copy instead.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnMoveItem")]
		public void OnMoveItem(AlfaMatrix anObject, AlfaActionInfo anInfo)
		{
			try
			{
				AlfaActionDropInfo dropInfo = (AlfaActionDropInfo)anInfo.Argument;
				if (dropInfo.Row < anObject.FixedRowCount || dropInfo.Column < anObject.FixedColCount)
					return;

				var origRef = anInfo.Reference;
				var origEntry = GetClassEntry(origRef, anInfo.Row, anInfo.Column);
				var destEntry = GetClassEntry(origRef, dropInfo.Row, dropInfo.Column);
				
				if (origEntry == null || destEntry == null)
					throw new AlfaSolutionException(SolTr.Translate("The operation is not allowed."));
	
				// same lane
				if (origEntry != destEntry)
					throw new AlfaSolutionException(SolTr.Translate("Cannot drag object to another lane."));
					
				// Edit rights on the dragged object are checked up front only for
				// KanbanReportDataWorkbench_ReportView; the other path relies on the rights checks
				// inside AddRelations and RemoveRelations.
				if (this is KanbanReportDataWorkbench_ReportView)
				{
					CheckEditRights(origRef);
				}

				// KanbanReportDataWorkbench_ReportView provides overloads that also receive the
				// other cell's row and column, so the move is routed to them when this handler is
				// of that type.
				KanbanReportDataWorkbench_ReportView wben = this as KanbanReportDataWorkbench_ReportView;
				if (wben != null)
				{
					if (dropInfo.Copy)
					{
						// When the entry does not enable object creation, CheckForCopyOperation
						// only validates and returns null, and the same object then receives the
						// target relations on top of its existing ones.
						var excluded = CheckForCopyOperation(anObject, origEntry, anInfo.Reference, anInfo.Row, anInfo.Column);
						if (origEntry.EnableObjectCreation)
							origRef = CreateObjectCopy(anObject, origEntry, origRef, excluded);
					}
					
					if (!dropInfo.Copy)
						wben.RemoveRelations(anObject, origEntry, origRef, anInfo.Row, anInfo.Column, true, dropInfo.Row, dropInfo.Column);

					wben.AddRelations(anObject, destEntry, origRef, dropInfo.Row, dropInfo.Column, anInfo.Row, anInfo.Column);
				}
				else
				{
					if (dropInfo.Copy)
					{
						AlfaStrArray excluded = CheckForCopyOperation(anObject, origEntry, anInfo.Reference, anInfo.Row, anInfo.Column);
						if (origEntry.EnableObjectCreation)
							origRef = CreateObjectCopy(anObject, origEntry, origRef, excluded);
					}
					
					if (!dropInfo.Copy)
						RemoveRelations(anObject, origEntry, origRef, anInfo.Row, anInfo.Column, true);

					AddRelations(anObject, destEntry, origRef, dropInfo.Row, dropInfo.Column);
				}
				
				// origRef refers to the new copy when one was created, so indicators are rescanned
				// for the object that received the target values.
				anInfo.RescanIndicators = true;
				anInfo.RescanIndicatorsForObjects.Add(origRef);
			}
			catch(Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		/// <summary>
		/// Finds the lane entry for an object at a cell. The entry is looked up by the object's
		/// class-and-stereotype name and returned only if its class resolved and its lane rectangle
		/// contains the cell. Rectangle.Contains includes the left and top edges and excludes the
		/// right and bottom, so a lane at X=2, Y=1, 3 wide and 4 high covers columns 2 to 4 and
		/// rows 1 to 4; column 5 gives null.
		/// </summary>
		private KanbanReportDef.ClassEntry GetClassEntry(AlfaReference aReference, int iRow, int iColumn)
		{
			string clsName = Cntx.GetClassAndStereotypeName(aReference);
			KanbanReportDef.ClassEntry reportDefEntry = reportDef.GetEntry(clsName);
			
			Rectangle r;
			if (reportDefEntry != null
				&& reportDefEntry.Class != null
				&& entryRangeDict.TryGetValue(reportDefEntry.ClassName, out r)
				&& r.Contains(iColumn, iRow)
			)
				return reportDefEntry;
				
			return null;
		}
		
		/// <summary>
		/// Creates a new instance of the original's class and copies every global property whose
		/// name is not in excluded, passing the names joined with commas. Descendants of Artifact
		/// also get their roles and attachments copied, and the life cycle is copied when the class
		/// has one. Throws when the original instance cannot be found. Returns the new reference.
		/// </summary>
		private AlfaReference CreateObjectCopy(AlfaMatrix anObject, KanbanReportDef.ClassEntry anEntry, AlfaReference aReference, AlfaStrArray excluded)
		{
			var fromInst = Cntx.GetInstance(aReference);
			if (fromInst == null)
				throw new AlfaSolutionException(string.Format(SolTr.Translate("Original object not found ('{0}')."), aReference));
				
			var cls = fromInst.Class;
			var toInst = Cntx.CreateInstance(cls.Name);
			var propList = new AlfaStrArray();
			foreach (var p in cls.GlobalProperties)
				if (!excluded.Contains(p.Name))
					propList.Add(p.Name);
					
			Cntx.ModelSource.CopyInstance(fromInst, toInst, propList.ToCommaString());
			
			if (cls.HasParent("Artifact"))
			{
				var artMan = new ArtifactManager(Cntx);
				artMan.CopyRoles(fromInst, toInst);
				artMan.CopyAttachments(fromInst, toInst);
			}
			
			if (ObjectLifeCycleManager.GetClassLifeCycle(Cntx, fromInst.Class.Name) != null)
				ObjectLifeCycleManager.CopyLifeCycle(Cntx, fromInst.Reference, toInst.Reference);
				
			return toInst.Reference;
		}

		/// <summary>
		/// Checks whether a copy drop is allowed and decides which properties a copy must leave
		/// out. With object creation enabled, the class must be listed in ClassesForCopy, and the
		/// result names the axis properties (or their back references) so the copy does not carry
		/// the source cell's values. Without object creation, each axis property, or its back
		/// reference on the entry class, must be a ReferenceArray, because the same object will
		/// hold both the source and the target values; the result is then null.
		/// </summary>
		protected virtual AlfaStrArray CheckForCopyOperation(AlfaMatrix anObject, KanbanReportDef.ClassEntry anEntry, AlfaReference aReference, int iRow, int iColumn)
		{
			var properties = report.GetAxisItems(anObject, iRow, iColumn);
			Tuple<AlfaClass, AlfaProperty, AlfaClass, AlfaProperty> axisProps = GetAxisProperties(anEntry, properties.Item1, properties.Item2);
			
			if (anEntry.EnableObjectCreation)
			{
				if (!ClassesForCopy().Contains(anEntry.Class.Name))
					throw new AlfaSolutionException(string.Format(SolTr.Translate("Copy operation is not allowed for class '{0}'"),
						anEntry.Class.Name));
						
				AlfaStrArray props = new AlfaStrArray();
				// A row axis exists only when the matrix has fixed columns holding row headers;
				// the same rule holds in AddRelations and RemoveRelations.
				if (anEntry.RowProperty != "" && anObject.FixedColCount > 0)
				{
					AlfaProperty rowProp = axisProps.Item2;
					if (rowProp != null)
					{
						if (!anEntry.RowBackRelation)
							props.Add(rowProp.Name);
						else if (rowProp.BackReference != "")
							props.Add(rowProp.BackReference);
					}
				}
				if (anEntry.ColumnProperty != "" && anObject.FixedRowCount > 0)
				{
					AlfaProperty colProp = axisProps.Item4;
					if (colProp != null)
					{
						if (!anEntry.ColumnBackRelation)
							props.Add(colProp.Name);
						else if (colProp.BackReference != "")
							props.Add(colProp.BackReference);
					}
					// In the column branch the ColumnProperty name itself is always excluded, in
					// addition to whatever name was chosen just above.
					props.Add(anEntry.ColumnProperty);
				}
				return props;
			}
			
			// check row property value type
			if (anEntry.RowProperty != "" && anObject.FixedColCount > 0)
			{
				AlfaClass rowCls = axisProps.Item1;
				AlfaProperty rowProp = axisProps.Item2;
				
				// Without a back relation, the class here is the entry's own class; with one, it
				// is the class of the header object, which is null when the header cell holds no
				// object.
				if (rowCls == null)
					throw new AlfaSolutionException(string.Format(SolTr.Translate("Copy operation is not allowed for property '{0}' of unknown class"), anEntry.RowProperty));
				if (rowProp == null)
					throw new AlfaSolutionException(string.Format(SolTr.Translate("Copy operation is not allowed for property '{0}' of class '{1}'"),
						anEntry.RowProperty, rowCls.Name));
					
				if (!anEntry.RowBackRelation)
				{
					if (rowProp.Type != AlfaValueType.ReferenceArray)
						throw new AlfaSolutionException(string.Format(SolTr.Translate("Copy operation is not allowed for property '{0}' of class '{1}'"),
							anEntry.RowProperty, rowCls.Name));
				}
				else
				{
					if (rowProp.BackReference != "")
					{
						AlfaProperty rowBackProp = anEntry.Class.GetProperty(rowProp.BackReference);
						if (rowBackProp != null && rowBackProp.Type != AlfaValueType.ReferenceArray)
							throw new AlfaSolutionException(string.Format(SolTr.Translate("Copy operation is not allowed for property '{0}' of class '{1}'"),
								anEntry.RowProperty, rowCls.Name));
					}
				}
			}
			
			// check column property value type
			if (anEntry.ColumnProperty != "" && anObject.FixedRowCount > 0)
			{
				AlfaClass colCls = axisProps.Item3;
				AlfaProperty colProp = axisProps.Item4;
				
				if (colCls == null)
					throw new AlfaSolutionException(string.Format(SolTr.Translate("Copy operation is not allowed for property '{0}' of unknown class"), anEntry.ColumnProperty));
				if (colProp == null)
					throw new AlfaSolutionException(string.Format(SolTr.Translate("Copy operation is not allowed for property '{0}' of class '{1}'"),
						anEntry.ColumnProperty, colCls.Name));
						
				if (!anEntry.ColumnBackRelation)
				{
					if (colProp.Type != AlfaValueType.ReferenceArray)
						throw new AlfaSolutionException(string.Format(SolTr.Translate("Copy operation is not allowed for property '{0}' of class '{1}'"),
							anEntry.ColumnProperty, anEntry.Class.Name));
				}
				else
				{
					if (colProp.BackReference != "")
					{
						AlfaProperty colBackProp = anEntry.Class.GetProperty(colProp.BackReference);
						if (colBackProp != null && colBackProp.Type != AlfaValueType.ReferenceArray)
							throw new AlfaSolutionException(string.Format(SolTr.Translate("Copy operation is not allowed for property '{0}' of class '{1}'"),
								anEntry.ColumnProperty, colCls.Name));
					}
				}
			}
			
			return null;
		}
		
		
		/// <summary>
		/// Returns the fixed list of class names for which copying creates a new object: four names
		/// from the first string and seven from the second, eleven in all. CheckForCopyOperation
		/// compares it with the entry's class name, so stereotypes play no part.
		/// </summary>
		public static AlfaStrArray ClassesForCopy()
		{
			AlfaStrArray arr = new AlfaStrArray("BusinessSupport,TacticalBusinessSupport,StrategicBusinessSupport,BusinessAppraisal");
			AlfaStrArray org = new AlfaStrArray("AffectedArch,DemandArch,ITPolicyArch,ProjectArch,ValueNodeArch,BusinessDataUsage,Role");
			arr.AddRange(org);
			return arr;
		}

		/// <summary>
		/// Gives items that have no class of their own a background color taken from ItemBackColor.
		/// It must run after the report object has been created in OnGetData.
		/// </summary>
		protected void SetPseudoClassSettings()
		{
			AlfaClassSettings classSettings = new AlfaClassSettings();
			classSettings.BackColor = reportDef.ItemBackColor;
			report.PseudoClassSettings = classSettings;
		}

		/// <summary>
		/// Fills row and column headers from property values, and only for the Simple report type.
		/// It stops at once when both headers come from queries. The item class is parsed from
		/// ItemClass with its stereotype removed, and its report-level axis properties decide which
		/// headers get data sets. Sorting uses the first column, which holds the translated
		/// caption.
		/// </summary>
		protected virtual void SetHeaderDataSets()
		{
			if (reportDef.Type != KanbanReportDef.ReportType.Simple)
				return;

			if (reportDef.RowHeaderSource == KanbanReportDef.HeaderSourceType.Query &&
			    reportDef.ColHeaderSource == KanbanReportDef.HeaderSourceType.Query)
				return;
				
			string stereotype = "";
			string clsName = AlfaClass.ParseClassName(reportDef.ItemClass, ref stereotype);
			AlfaClass cls = Cntx.FindClassByName(clsName);
			
			Tuple<AlfaProperty, AlfaProperty> axisProps = GetAxisProperties(cls);
			if (reportDef.RowHeaderSource == KanbanReportDef.HeaderSourceType.Property && axisProps.Item1 != null)
			{
				AlfaDataSet headerDef = GetPropertyDataSet(cls, axisProps.Item1);
				report.RowHeaders = headerDef;
				if (!AlfaDataSet.IsNullOrEmpty(headerDef) && reportDef.RowHeaderSorting)
					headerDef.SortByColumn(headerDef.Columns[0]);
			}
			
			if (reportDef.ColHeaderSource == KanbanReportDef.HeaderSourceType.Property && axisProps.Item2 != null)
			{
				AlfaDataSet headerDef = GetPropertyDataSet(cls, axisProps.Item2);
				report.ColHeaders = headerDef;
				if (!AlfaDataSet.IsNullOrEmpty(headerDef) && reportDef.ColHeaderSorting)
					headerDef.SortByColumn(headerDef.Columns[0]);
			}
		}
		
		/// <summary>
		/// Builds a header data set listing the possible values of a property. The data set is
		/// empty when the class or property is null, when the property is a reference, or when no
		/// values are found. Status on Artifact descendants takes its values from the release
		/// status definition, or from all known statuses when there is none. String properties with
		/// enum info take the enum items. Each value becomes one row with a pseudo reference,
		/// holding the translated caption, the raw value and the translated hint.
		/// </summary>
		protected virtual AlfaDataSet GetPropertyDataSet(AlfaClass aClass, AlfaProperty aProp)
		{
			AlfaDataSet dataSet = Cntx.CreateDataSet();
			
			if (aClass == null || aProp == null)
				return dataSet;
			if (aProp.IsReference())
				return dataSet;
	
			AlfaStrArray names = new AlfaStrArray();
			AlfaStrArray hints = new AlfaStrArray();
		
			// is shared by lifecycle objects
			if (aClass.HasParent("Artifact") && aProp.Name == "Status")
			{
				// This result is replaced when a release status definition exists; otherwise the
				// status names also serve as hints.
				names = Cntx.ReleaseStatusManager.GetObjectAllStatuses(reportDef.ItemClass);
				AlfaReleaseStatusDef def = Cntx.ReleaseStatusManager.GetReleaseStatusDef(reportDef.ItemClass);
				if (def != null)
				{
					names = new AlfaStrArray(def.StatusSet);
					foreach (string itemName in names)
					{
						AlfaReleaseStatus rel = def.Statuses.FindByName(itemName);
						if (rel != null && !string.IsNullOrEmpty(rel.Hint))
						{
							hints.Add(rel.Hint);
						}
						else
						{
							// Use status name
							hints.Add(itemName);
						}
					}
				}
				else
				{
					// Without a release status definition the status names double as hints,
					// keeping the two lists index-aligned.
					hints.AddRange(names);
				}
			}
			// is enum property
			else if (aProp.Type == AlfaValueType.String && aProp.EnumInfo != "")
			{
				AlfaEnum en = Cntx.ModelSource.EnumManager.FindEnum(aProp.EnumInfo);
				if (en != null)
				{
					foreach(AlfaEnumItem eni in en.Items)
					{
						names.Add(eni.NativeValue);

						if (!string.IsNullOrEmpty(eni.Hint))
						{
							hints.Add(eni.Hint);
						}
						else
						{
							// Use enum value
							hints.Add(eni.NativeValue);
						}
					}
				}
			}
			
			if (names.Count == 0)
				return dataSet;
			
			// When the definition names no image or value column, default names are used and
			// written back into reportDef, so later renders reuse them.
			string imageColumn = reportDef.HeaderImageColumn;
			if (String.IsNullOrEmpty(imageColumn))
			{
				imageColumn = "__HeaderImage__";
				reportDef.HeaderImageColumn = imageColumn;
			}

			string valueColumn = reportDef.HeaderValueColumn;
			if (String.IsNullOrEmpty(valueColumn))
			{
				valueColumn = "__HeaderValue__";
				reportDef.HeaderValueColumn = valueColumn;
			}

			bool bResetTooltipColumn = false;
			string tooltipColumn = reportDef.TooltipColumn;
			// The default tooltip column name is stored only until SetColumnInfoToDataSet has read
			// it, and is cleared again afterwards.
			if (String.IsNullOrEmpty(tooltipColumn))
			{
				tooltipColumn = "__Tooltip__";
					reportDef.TooltipColumn = tooltipColumn;
				bResetTooltipColumn = true;
			}
			
			// A new data set replaces the one created at the start; that first one was returned
			// only on the early exits.
			dataSet = Cntx.CreateDataSet();
			dataSet.AddColumn(imageColumn, AlfaValueType.String, false);
			dataSet.AddColumn(valueColumn, AlfaValueType.String, false);
			dataSet.AddColumn(tooltipColumn, AlfaValueType.String, false);

			// Example: enum items "Open" with hint "Not started" and "Done" with no hint give the
			// rows (Open, Open, Not started) and (Done, Done, Done), with the first and third
			// values passed through translation.
			for (int i = 0; i < names.Count; i++ )
			{
				string s = names[i];
				AlfaDataSetRow tmpRow = dataSet.AddEmptyRow();
				tmpRow.Reference = report.GetNextPseudoRef();
				tmpRow[0].Set(Tr.TranslateMM(s));
				tmpRow[1].Set(s);
				tmpRow[2].Set(Tr.TranslateMM(hints[i]));
			}
			
			report.SetColumnInfoToDataSet(dataSet);

			// Clearing the tooltip column after SetColumnInfoToDataSet keeps the default name from
			// staying in the definition.
			if (bResetTooltipColumn)
				reportDef.TooltipColumn = "";
				
			return dataSet;
		}
		
		/// <summary>
		/// Throws an AlfaSolutionException carrying the accessor's error text when the current user
		/// may not edit the instance; it does nothing when bCheckRights is false.
		/// </summary>
		protected void CheckEditRights(AlfaReference aRef)
		{
			if(!bCheckRights)
				return;
				
			AlfaInstanceAccessor accessor = new AlfaInstanceAccessor(Cntx.ModelSource);
			if (!accessor.CanEditInstance(aRef))
				throw new AlfaSolutionException(accessor.Error);
		}
		
		/// <summary>
		/// Writes the values of a cell's row and column headers into an object. Each axis is
		/// handled separately and only when the entry names its property and the matrix has headers
		/// on that side. A header whose report tag holds no value is an object: a relation is added
		/// from the object to it through the axis property, or from the header object to the
		/// dragged object when the axis is a back relation. A header tagged with an AlfaValue is a
		/// plain value, which is written into the object's property. Missing classes or properties,
		/// and mismatched targets, raise AlfaSolutionException.
		/// </summary>
		protected virtual void AddRelations(AlfaMatrix anObject, KanbanReportDef.ClassEntry anEntry, AlfaReference aReference, int iRow, int iColumn)
		{
			var properties = report.GetAxisItems(anObject, iRow, iColumn);
			Tuple<AlfaClass, AlfaProperty, AlfaClass, AlfaProperty> axisProps = GetAxisProperties(anEntry, properties.Item1, properties.Item2);
			
			AlfaReference origRef = aReference;
			AlfaReference destRef = AlfaReference.Empty;

			// set row property value
			if (anEntry.RowProperty != "" && anObject.FixedColCount > 0) // RowProperty: found -> change value; not found -> do nothing
			{
				AlfaClass rowCls = axisProps.Item1;
				if (rowCls == null)
					throw new AlfaSolutionException(string.Format(
						SolTr.Translate("Class has not been found for back relation property '{0}'"), anEntry.RowProperty));

				AlfaProperty rowProp = axisProps.Item2;
				AlfaMatrixItem rowItem = properties.Item1;
				
				if (rowProp == null)
					throw new AlfaSolutionException(string.Format(
						SolTr.Translate("Class '{0}' does not contain property '{1}'"), rowCls.Name, anEntry.RowProperty));

				if (rowItem != null && rowItem.Tag != null)
				{
					MatrixDiagramReport.MatrixReportItem reportTag = rowItem.Tag as MatrixDiagramReport.MatrixReportItem;
					// A null inner tag marks a header row that stands for an object, which is why
					// the property must be a reference.
					if (reportTag.Tag == null) // Property is relation
					{
						if (!rowProp.IsReference())
							throw new AlfaSolutionException(string.Format(SolTr.Translate("Class '{0}' does not contain reference property '{1}'"),
								rowCls.Name, anEntry.RowProperty));
							
						if (!rowItem.Reference.IsEmpty)
						{
							destRef = rowItem.Reference;
							// Example: with RowProperty "Owner" and header object P, dropping
							// object O adds O.Owner → P; with RowBackRelation the roles swap and
							// P.Owner → O is added instead.
							if (anEntry.RowBackRelation)
							{
								origRef = destRef;
								destRef = aReference;
							}

							// The target's class must satisfy the property's type info (see
							// HasMatchingClass) before any relation is written.
							if (!HasMatchingClass(rowProp, destRef))
							{
								string destRefClassName = Cntx.GetClassName(destRef);
								throw new AlfaSolutionException(string.Format(SolTr.Translate("Reference property '{0}' of class '{0}' does not contain type info class'{2}'"),
									anEntry.RowProperty, rowCls.Name, destRefClassName));
							}
							
							CheckEditRights(origRef);
							Cntx.AddRelation(origRef, anEntry.RowProperty, destRef);
						}
					}
					else if (reportTag.Tag is AlfaValue)
					{
						// A value header can only be written into the dragged object itself, so a
						// back relation is refused here.
						if (anEntry.RowBackRelation)
							throw new AlfaSolutionException(string.Format(SolTr.Translate("Row back relation property '{0}' not allowed in context of the class '{1}'"),
								anEntry.RowProperty, rowCls.Name));
								
						CheckEditRights(aReference);
						UpdateObjectProperty(anEntry.Class.Name, rowProp, aReference, reportTag.Tag as AlfaValue);
					}
				}
			}

			// set column property value
			origRef = aReference;
			destRef = AlfaReference.Empty;
			if (anEntry.ColumnProperty != "" && anObject.FixedRowCount > 0) // ColumnProperty: found -> change value; not found -> do nothing
			{
				AlfaClass colCls = axisProps.Item3;
				if (colCls == null)
					throw new AlfaSolutionException(string.Format(SolTr.Translate("Class has not been found for back relation property '{0}'"), anEntry.ColumnProperty));

				AlfaProperty colProp = axisProps.Item4;
				AlfaMatrixItem colItem = properties.Item2;
				
				if (colProp == null)
					throw new AlfaSolutionException(string.Format(SolTr.Translate("Class '{0}' does not contain property '{1}'"), colCls.Name, anEntry.ColumnProperty));

				if (colItem != null && colItem.Tag != null)
				{
					MatrixDiagramReport.MatrixReportItem reportTag = colItem.Tag as MatrixDiagramReport.MatrixReportItem;
					if (reportTag.Tag == null) // Property is relation
					{
						if (!colProp.IsReference())
							throw new AlfaSolutionException(string.Format(SolTr.Translate("Class '{0}' does not contain reference property '{1}'"),
								colCls.Name, anEntry.ColumnProperty));
						
						if (!colItem.Reference.IsEmpty)
						{
							destRef = colItem.Reference;
							if (anEntry.ColumnBackRelation)
							{
								origRef = destRef;
								destRef = aReference;
							}
							
							if (!HasMatchingClass(colProp, destRef))
							{
								string destRefClassName = Cntx.GetClassName(destRef);
								throw new AlfaSolutionException(string.Format(SolTr.Translate("Reference property '{0}' of class '{0}' does not contain type info class'{2}'"),
									anEntry.ColumnProperty, colCls.Name, destRefClassName));
							}
							
							CheckEditRights(origRef);
							Cntx.AddRelation(origRef, anEntry.ColumnProperty, destRef);
						}
					}
					else if (reportTag.Tag is AlfaValue)
					{
						if (anEntry.ColumnBackRelation)
							throw new AlfaSolutionException(string.Format(SolTr.Translate("Column back relation property '{0}' not allowed in context of the class '{1}'"),
								anEntry.ColumnProperty, colCls.Name));
								
						CheckEditRights(aReference);
						UpdateObjectProperty(anEntry.Class.Name, colProp, aReference, reportTag.Tag as AlfaValue);
					}
				}
			}
		}
		
		/// <summary>
		/// Undoes a cell's axis values on an object, using the same object-header and value-header
		/// split as AddRelations. A relation is removed only when the origin's current value
		/// actually contains the target, so removing one that is absent does nothing. Value headers
		/// are reset with a new AlfaBoolValue only when bPreAdd is false; during a move,
		/// AddRelations overwrites them. A missing axis property or header item is skipped here,
		/// while AddRelations throws for a missing property.
		/// </summary>
		protected virtual void RemoveRelations(AlfaMatrix anObject, KanbanReportDef.ClassEntry anEntry, AlfaReference aReference, int iRow, int iColumn, bool bPreAdd)
		{
			var properties = report.GetAxisItems(anObject, iRow, iColumn);
			Tuple<AlfaClass, AlfaProperty, AlfaClass, AlfaProperty> axisProps = GetAxisProperties(anEntry, properties.Item1, properties.Item2);
			
			AlfaReference origRef = aReference;
			AlfaReference destRef = AlfaReference.Empty;

			// set row property value
			if (anEntry.RowProperty != "" && anObject.FixedColCount > 0) // RowProperty: found -> change value; not found -> do nothing
			{
				AlfaClass rowCls = axisProps.Item1;
				if (rowCls == null)
					throw new AlfaSolutionException(string.Format(
						SolTr.Translate("Class has not been found for back relation property '{0}'"), anEntry.RowProperty));

				if (axisProps.Item2 != null && properties.Item1 != null)
				{
					AlfaProperty rowProp = axisProps.Item2;
					AlfaMatrixItem rowItem = properties.Item1;

					if (rowProp.IsReference())
					{
						if (!rowItem.Reference.IsEmpty)
						{
							destRef = rowItem.Reference;
							if (anEntry.RowBackRelation)
							{
								origRef = destRef;
								destRef = aReference;
							}
							
							// Reading the current value first means a relation is removed, and
							// rights are checked, only when the link exists.
							AlfaValue v = Cntx.GetValue(origRef, anEntry.RowProperty);
							if (v != null && v.GetReferences().Contains(destRef))
							{
								CheckEditRights(origRef);
								Cntx.RemoveRelation(origRef, anEntry.RowProperty, destRef);
							}
						}
					}
					else if (!bPreAdd)
					{
						if (anEntry.RowBackRelation)
							throw new AlfaSolutionException(string.Format(SolTr.Translate("Row back relation property '{0}' not allowed in context of the class '{1}'"),
								anEntry.RowProperty, rowCls.Name));
						
						CheckEditRights(aReference);
						UpdateObjectProperty(anEntry.Class.Name, rowProp, aReference, new AlfaBoolValue());
					}
				}
			}
			
			// set column property value
			origRef = aReference;
			destRef = AlfaReference.Empty;
			if (anEntry.ColumnProperty != "" && anObject.FixedRowCount > 0) // ColumnProperty: found -> change value; not found -> do nothing
			{
				AlfaClass colCls = axisProps.Item3;
				if (colCls == null)
					throw new AlfaSolutionException(string.Format(
						SolTr.Translate("Class has not been found for back relation property '{0}'"), anEntry.ColumnProperty));

				if (axisProps.Item4 != null && properties.Item2 != null)
				{
					AlfaProperty colProp = axisProps.Item4;
					AlfaMatrixItem colItem = properties.Item2;

					if (colProp.IsReference())
					{
						if (!colItem.Reference.IsEmpty)
						{
							destRef = colItem.Reference;
							if (anEntry.ColumnBackRelation)
							{
								origRef = destRef;
								destRef = aReference;
							}
							
							AlfaValue v = Cntx.GetValue(origRef, anEntry.ColumnProperty);
							if (v != null && v.GetReferences().Contains(destRef))
							{
								CheckEditRights(origRef);
								Cntx.RemoveRelation(origRef, anEntry.ColumnProperty, destRef);
							}
						}
					}
					else if (!bPreAdd)
					{
						if (anEntry.ColumnBackRelation)
							throw new AlfaSolutionException(string.Format(SolTr.Translate("Column back relation property '{0}' not allowed in context of the class '{1}'"),
								anEntry.ColumnProperty, colCls.Name));
						
						CheckEditRights(aReference);
						UpdateObjectProperty(anEntry.Class.Name, colProp, aReference, new AlfaBoolValue());
					}
				}
			}
		}
		
		/// <summary>
		/// Writes one property value. An instance that is still new is changed in the model source
		/// with PutValue. Otherwise an UPDATE statement is run on the class's table, matching the
		/// row by REFSTR. Example: Status set to "Done" gives "Status = N'Done'" in the update
		/// clause.
		/// </summary>
		protected void UpdateObjectProperty(string aClassName, AlfaProperty aProp, AlfaReference aReference, AlfaValue aValue)
		{
			if (Cntx.IsInstanceNew(aReference))
			{
				Cntx.ModelSource.PutValue(aReference, aProp.Name, aValue);
				return;
			}
			
			AlfaUpdateSql us = new AlfaUpdateSql(aClassName);
			us.Update = aProp.Name + " = " + GetSqlValue(aValue);
			us.Where = "REFSTR = " + aReference.ToSqlString();
			Cntx.ModelSource.ExecuteCommandSql(us);
		}
		
		/// <summary>
		/// Turns a value into a SQL literal. Null or undefined values give NULL, booleans 1 or 0,
		/// and integers use the invariant culture. Dates and reals go through the AlfaSql helpers
		/// for the current driver. String and Text values become N'...' with single quotes doubled,
		/// so O'Neil becomes N'O''Neil'. Any other type uses ToString in plain quotes.
		/// </summary>
		protected string GetSqlValue(AlfaValue aValue)
		{
			if (aValue == null || !aValue.Defined())
				return "NULL";
		
			string result = "";
			switch (aValue.Type)
			{
				case AlfaValueType.Boolean:
					result = (aValue as AlfaBoolValue).Datum ? "1" : "0";
					break;
				case AlfaValueType.Date:
					result = AlfaSql.GetDateSql((aValue as AlfaDateTimeValue).Datum, Cntx.ModelSource.DatabaseDriver);
					break;
				case AlfaValueType.DateTime:
					result = AlfaSql.GetDateTimeSql((aValue as AlfaDateTimeValue).Datum, Cntx.ModelSource.DatabaseDriver);
					break;
				case AlfaValueType.Integer:
					result = (aValue as AlfaIntValue).Datum.ToString(CultureInfo.InvariantCulture);
					break;
				case AlfaValueType.Real:
					result = AlfaSql.GetRealNumberSql((aValue as AlfaRealValue).Datum);
					break;
				case AlfaValueType.String:
					result = "N'" + ((aValue as AlfaStrValue).Datum ?? "").Replace("'", "''") + "'";
					break;
				case AlfaValueType.Text:
					result = "N'" + ((aValue as AlfaTextValue).Datum ?? "").Replace("'", "''") + "'";
					break;
				default:
					result = "'" + (aValue.ToString() ?? "").Replace("'", "''") + "'";
					break;
			}
			return result;
		}
		
		/// <summary>
		/// Sets up the toolbar for each render. The generic Detach and Delete buttons are hidden,
		/// and Navigate and Delete move to the main toolbar when they have no preferred location.
		/// For a Simple report, the first lane entry decides the class, hint and visibility of the
		/// create, add, detach and delete buttons from CreateView. Other report types hide those
		/// buttons here and build per-entry buttons in UpdateMultilaneButtons.
		/// </summary>
		protected virtual void UpdateButtons(AlfaPresentationObject anObject)
		{
			bool bSimpleType = reportDef.Type == KanbanReportDef.ReportType.Simple;
			KanbanReportDef.ClassEntry entry = null;
			string TrClassName = "";
			if (bSimpleType)
			{
				// A Simple report needs at least one entry, since the first one defines the class
				// for every button.
				entry = reportDef.Entries[0];
				TrClassName = CommonUtil.GetClassTrCaption(Cntx, entry.ClassName);
			}
			
			AlfaButton presButton = null;
			
			// do not show detach button
			presButton = anObject.FindButtonByName("Detach");
			if (presButton != null && presButton.Operation == ButtonOperation.Detach)
			{
				presButton.Visible = false;
			}

			// do not show delete button
			presButton = anObject.FindButtonByName("Delete");
			if (presButton != null && presButton.Operation == ButtonOperation.Delete)
			{
				presButton.Visible = false;
				presButton.Location = presButton.Location == ButtonLocation.NoPreference ? ButtonLocation.MainToolbar : presButton.Location;
			}
			
			// navigate
			presButton = anObject.FindButtonByName("Navigate");
			if (presButton != null && presButton.Operation == ButtonOperation.Navigate)
			{
				presButton.Location = presButton.Location == ButtonLocation.NoPreference ? ButtonLocation.MainToolbar : presButton.Location;
			}

			// create button
			presButton = anObject.FindButtonByName("&CreateObject");
			if (presButton != null)
			{
				bool bCreateButtonVisible = false;
				if (bSimpleType && entry.CanCreateItem && entry.Class != null)
				{
					presButton.ClassName = entry.Class.Name;
					if (entry.Stereotype != "")
						presButton.Stereotypes.Add(entry.Stereotype);
					presButton.Hint = string.Format(SolTr.Translate("Create {0}..."), TrClassName);
					bCreateButtonVisible = true;
				}
				presButton.Visible = bCreateButtonVisible;
			}

			// add button
			presButton = anObject.FindButtonByName("&AddObject");
			if (presButton != null)
			{
				bool bAddButtonVisible = false;
				if (bSimpleType && entry.CanAddItem && entry.Class != null)
				{
		            // The button's own object selector is preferred and the solution's selector
		            // for the class is the fallback; with neither, the add button stays hidden.
		            string selector = presButton.ObjectSelector;
		            if (string.IsNullOrEmpty(selector))
		                selector = Cntx.ModelSource.Solution.GetClassSelector(entry.ClassName);

			        if (!string.IsNullOrEmpty(selector))
			        {
						presButton.ClassName = entry.Class.Name;
						presButton.ObjectSelector = selector;
						presButton.Hint = string.Format(SolTr.Translate("Add {0}..."), TrClassName);
						bAddButtonVisible = true;
					}
				}
				presButton.Visible = bAddButtonVisible;
			}
			
			// detach button
			presButton = anObject.FindButtonByName("&DetachObject");
			if (presButton != null)
			{
				bool bVisible = false;
				if (bSimpleType)
				{
					// Detaching is offered only for entries that do not create objects.
					bVisible = entry.CanDetachItem && !entry.EnableObjectCreation;
					presButton.Hint = string.Format(SolTr.Translate("Detach {0}..."), TrClassName);
				}
				presButton.Visible = bVisible;
			}
			// delete button
			presButton = anObject.FindButtonByName("&DeleteObject");
			if (presButton != null)
			{
				bool bVisible = false;
				if (bSimpleType)
				{
					bVisible = entry.CanDeleteItem;
					presButton.Hint = string.Format(SolTr.Translate("Delete {0}..."), TrClassName);
				}
				presButton.Visible = bVisible;
				presButton.Location = presButton.Location == ButtonLocation.NoPreference ? ButtonLocation.MainToolbar : presButton.Location;
			}
			
			// multilane buttons
			if(!bSimpleType)
				UpdateMultilaneButtons(anObject);
		}
		
		/// <summary>
		/// Builds per-lane commands for reports with several entries. A "&amp;New" menu button,
		/// created if missing, gets one Create_ child for each entry that can create items and has
		/// a class; after one separator it gets an Add_ child for each entry that can add items and
		/// has a class selector. Create and Add children are limited to the entry's CellId, which
		/// MarkCellAndItems puts on the lane's cells. Delete and Detach take the entries' Ids as
		/// categories, which MarkCellAndItems puts on matching items, and their hints list the
		/// translated class captions.
		/// </summary>
		private void UpdateMultilaneButtons(AlfaPresentationObject anObject)
		{
			bool bAddNewCreateCommand = reportDef.Entries.Any(ce => ce.CanCreateItem && ce.Class != null);
			bool bAddNewAddCommand = reportDef.Entries.Any(ce => ce.CanAddItem && ce.Class != null);
			
			// add button
			if (bAddNewCreateCommand || bAddNewAddCommand)
			{
				AlfaButton newBtn = anObject.FindButtonByName("&New");
				if (newBtn == null)
				{
					newBtn = anObject.RootButton.CreateChildButton();
					newBtn.Name = "&New";
					newBtn.Caption = Tr.TranslateMM("New");
				}
				newBtn.Picture = "New";
				// MenuItems is cleared before the child buttons are created again on each render.
				newBtn.MenuItems.Clear();
				
				if (bAddNewCreateCommand)
				{
					foreach (var classEntry in reportDef.Entries)
					{
						if (classEntry.CanCreateItem
						    && classEntry.Class != null
						   )
						{
							AlfaButton newCreateButton = newBtn.CreateChildButton();
							newCreateButton.Name = "Create_" + classEntry.ClassName;
							newCreateButton.Operation = ButtonOperation.Create;
							newCreateButton.ClassName = classEntry.BaseClassName;
							newCreateButton.ApplyToCategory = classEntry.CellId;
							newCreateButton.DisableInShowMode = true;
							newCreateButton.ViewMode = AppViewMode.Both;
							newCreateButton.EditAfterCreate = true;
							if (classEntry.Stereotype != "")
								newCreateButton.Stereotypes.Add(classEntry.Stereotype);
							newCreateButton.Caption = string.Format(SolTr.Translate("Create {0}..."),
							                                        CommonUtil.GetClassTrCaption(Cntx, classEntry.ClassName));
						}
					}
				}
				
				// The separator is added only once, before the first Add child, and only when
				// Create children precede it.
				bool bAddSeparator = bAddNewCreateCommand;
				foreach (var classEntry in reportDef.Entries)
				{
					if (classEntry.CanAddItem
					    && classEntry.Class != null
					   )
					{
						string selector = Cntx.ModelSource.Solution.GetClassSelector(classEntry.ClassName);
						if (!string.IsNullOrEmpty(selector))
						{
							if (bAddSeparator)
							{
								AlfaButton separator = newBtn.CreateChildButton();
								separator.Name = "Sep1";
								separator.Caption = "-";
								bAddSeparator = false;
							}

							AlfaButton newAddButton = newBtn.CreateChildButton();
							newAddButton.Name = "Add_" + classEntry.ClassName;
							newAddButton.Operation = ButtonOperation.Add;
							newAddButton.ClassName = classEntry.Class.Name;
							newAddButton.ApplyToCategory = classEntry.CellId;
				            
				            newAddButton.ClassName = reportDef.ItemClass;
				            newAddButton.ObjectSelector = selector;
							newAddButton.MultiSelect = true;
							newAddButton.Caption = string.Format(SolTr.Translate("Add {0}..."),
							                                     CommonUtil.GetClassTrCaption(Cntx, classEntry.ClassName));
						}
					}
				}
			}

			// delete button
			if (reportDef.Entries.Any(ce => ce.CanDeleteItem && ce.Class != null))
			{
				AlfaButton deleteBtn = anObject.FindButtonByName("&DeleteObject");
				if (deleteBtn == null)
				{
					deleteBtn = anObject.RootButton.CreateChildButton();
					deleteBtn.Name = "&DeleteObject";
				}
				deleteBtn.Visible = true;
				deleteBtn.Operation = ButtonOperation.Delete;
				deleteBtn.Picture = "Delete";
				deleteBtn.ApplyTo = "SingleSelection";
				// Categories are cleared and rebuilt from the current entries on each render.
				deleteBtn.Categories.Clear();
				AlfaStrArray clsNames = new AlfaStrArray();
				foreach (var classEntry in reportDef.Entries)
				{
					if (classEntry.CanDeleteItem
					    && classEntry.Class != null
					   )
					{
						clsNames.Add(CommonUtil.GetClassTrCaption(Cntx, classEntry.ClassName));
						deleteBtn.Categories.Add(classEntry.Id);
					}
				}
				deleteBtn.Hint = string.Format(SolTr.Translate("Delete {0}..."),
				                               clsNames.ToDelimeterString(", "));
			}
			
			// detach button
			if (reportDef.Entries.Any(ce => ce.CanDetachItem && !ce.EnableObjectCreation && ce.Class != null))
			{
				AlfaButton detachBtn = anObject.FindButtonByName("&DetachObject");
				if (detachBtn == null)
				{
					detachBtn = anObject.RootButton.CreateChildButton();
					detachBtn.Name = "&DetachObject";
				}
				detachBtn.Visible = true;
				detachBtn.Operation = ButtonOperation.Detach;
				detachBtn.Picture = "Detach";
				detachBtn.ApplyTo = "SingleSelection";
				detachBtn.Categories.Clear();
				AlfaStrArray clsNames = new AlfaStrArray();
				foreach (var classEntry in reportDef.Entries)
				{
					if (classEntry.CanDetachItem
					    && !classEntry.EnableObjectCreation
					    && classEntry.Class != null
					   )
					{
						clsNames.Add(CommonUtil.GetClassTrCaption(Cntx, classEntry.ClassName));
						detachBtn.Categories.Add(classEntry.Id);
					}
				}
				detachBtn.Hint = string.Format(SolTr.Translate("Detach {0}..."),
				                               clsNames.ToDelimeterString(", "));
			}
		}
		
		/// <summary>
		/// Tags the rendered matrix so that the lane buttons apply in the right places. For every
		/// entry with a class and a lane rectangle, each cell in the rectangle gets the entry's
		/// CellId. An item in such a cell gets the entry's Id when its class-and-stereotype name
		/// equals the entry's ClassName, or when the entry has no stereotype and the item's class
		/// id equals the entry's class id.
		/// </summary>
		protected void MarkCellAndItems(AlfaMatrix anObject)
		{
			foreach (var classEntry in reportDef.Entries)
			{
				if (classEntry.Class == null)
					continue;
				
				Rectangle r;
				if(entryRangeDict.TryGetValue(classEntry.ClassName, out r))
				{
					Size matrixSize = anObject.MatrixSize;
					// The loops stop at the matrix size, because an explicit lane span can reach
					// past the rendered matrix.
					for (int c = r.Left; c < r.Right && c < matrixSize.Width; c++)
					{
						for (int rw = r.Y; rw < r.Bottom && rw < matrixSize.Height; rw++)
						{
							AlfaMatrixCell cell = anObject[rw, c];
							if (cell == null)
								continue;

							cell.Categories.Adjoin(classEntry.CellId);
							
							foreach (AlfaMatrixItem item in cell.Items)
							{
								if (Cntx.GetClassAndStereotypeName(item.Reference, item.Stereotype) == classEntry.ClassName ||
								     (classEntry.Stereotype == "" && classEntry.Class.Id == item.Reference.ClassId))
									item.Categories.Adjoin(classEntry.Id);
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Computes each entry's lane rectangle from its lane settings. Lane column and row are
		/// 1-based and counted from the first non-header cell; a negative value means the first
		/// data cell, and a negative span means up to the matrix edge, never less than 1. Example:
		/// a 6×5 matrix with one fixed column and one fixed row gives a data area of (1,1,5,4).
		/// LaneColumn 2 with span -1 gives column 2, spanning max(1, 6-2) = 4, and LaneRow -1 gives
		/// row 1, spanning 4.
		/// </summary>
		protected void SetEntryRanges(AlfaMatrix anObject)
		{
			entryRangeDict.Clear();
			
			Rectangle nonHeaderRect = new Rectangle(
						anObject.FixedColCount,
						anObject.FixedRowCount,
						anObject.MatrixSize.Width - anObject.FixedColCount,
						anObject.MatrixSize.Height - anObject.FixedRowCount);
			
			foreach (var entry in reportDef.Entries)
			{
				if (entry.Class == null)
					continue;
				
				int column = entry.LaneColumn < 0 ? nonHeaderRect.X : nonHeaderRect.X + entry.LaneColumn - 1;
				int columnSpan = entry.LaneColumnSpan < 0 ? Math.Max(1, nonHeaderRect.Right - column) : entry.LaneColumnSpan;
				
				int row = entry.LaneRow < 0 ? nonHeaderRect.Y : nonHeaderRect.Y + entry.LaneRow - 1;
				int rowSpan = entry.LaneRowSpan < 0 ? Math.Max(1, nonHeaderRect.Bottom - row) : entry.LaneRowSpan;
				
				entryRangeDict[entry.ClassName] = new Rectangle(column, row, columnSpan, rowSpan);
			}
		}
		
		/// <summary>
		/// Tells whether a reference may be the target of a property. A property with no type info
		/// accepts any target. A target whose class id matches no class is refused. Otherwise it is
		/// accepted when its class has any of the type info classes as parent.
		/// </summary>
		protected bool HasMatchingClass(AlfaProperty aProp, AlfaReference aTargetRef)
		{
			// no types -> target is not restricted
			if (aProp.TypeInfo.Count == 0)
				return true;
			
			AlfaClass targetCls = Cntx.ModelSource.FindClassById(aTargetRef.ClassId);
			if (targetCls == null)
				return false;
			
			foreach (string typeInfoClsName in aProp.TypeInfo)
			{
				if (targetCls.HasParent(typeInfoClsName))
					return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Returns the report-level row and column properties of a class, in the order (row,
		/// column), with null for any that are unset or not found; the whole pair is null when the
		/// class is null.
		/// </summary>
		private Tuple<AlfaProperty, AlfaProperty> GetAxisProperties(AlfaClass aClass)
		{
			AlfaProperty row = null, col = null;
			if (aClass != null)
			{
				if (reportDef.ColumnProperty != "")
				{
					AlfaProperty colProp = aClass.GetProperty(reportDef.ColumnProperty);
					if (colProp != null)
						col = colProp;
				}
				
				if (reportDef.RowProperty != "")
				{
					AlfaProperty rowProp = aClass.GetProperty(reportDef.RowProperty);
					if (rowProp != null)
						row = rowProp;
				}
			}
			
			return new Tuple<AlfaProperty, AlfaProperty>(row, col);
		}
		
		/// <summary>
		/// Does the same as the overload above but reads the property names from the lane entry and
		/// looks them up on the entry's class.
		/// </summary>
		private Tuple<AlfaProperty, AlfaProperty> GetAxisProperties(KanbanReportDef.ClassEntry anEntry)
		{
			AlfaProperty row = null, col = null;
			if (anEntry.Class != null)
			{
				if (anEntry.ColumnProperty != "")
				{
					AlfaProperty colProp = anEntry.Class.GetProperty(anEntry.ColumnProperty );
					if (colProp != null)
						col = colProp;
				}
				
				if (anEntry.RowProperty != "")
				{
					AlfaProperty rowProp = anEntry.Class.GetProperty(anEntry.RowProperty);
					if (rowProp != null)
						row = rowProp;
				}
			}
			return new Tuple<AlfaProperty, AlfaProperty>(row, col);
		}
		
		/// <summary>
		/// Resolves, for one cell, the class and property that carry each axis, returned as (row
		/// class, row property, column class, column property). Without a back relation the class
		/// is the entry's class. With one, it is the class of the header item's object, found by
		/// class id, and stays null when the header holds no object. A property is looked up only
		/// when its class was found, and an axis whose property name is empty gives two nulls.
		/// </summary>
		private Tuple<AlfaClass, AlfaProperty, AlfaClass, AlfaProperty> GetAxisProperties(KanbanReportDef.ClassEntry anEntry, AlfaMatrixItem aRowItem, AlfaMatrixItem aColItem)
		{
			AlfaClass rowCls = null, colCls = null;
			AlfaProperty rowProp = null, colProp = null;
			if (anEntry.ColumnProperty != "")
			{
				if (!anEntry.ColumnBackRelation)
					colCls = anEntry.Class;
				else if (aColItem != null && !aColItem.Reference.IsEmpty)
					colCls = Cntx.FindClassById(aColItem.Reference.ClassId);

				// set col property value
				if (colCls != null)
				{
					colProp = colCls.GetProperty(anEntry.ColumnProperty);
				}
			}
			
			if (anEntry.RowProperty != "")
			{
				if (!anEntry.RowBackRelation)
					rowCls = anEntry.Class;
				else if (aRowItem != null && !aRowItem.Reference.IsEmpty)
					rowCls = Cntx.FindClassById(aRowItem.Reference.ClassId);

				// set row property value
				if (rowCls != null)
				{
					rowProp = rowCls.GetProperty(anEntry.RowProperty);
				}
			}
			return new Tuple<AlfaClass, AlfaProperty, AlfaClass, AlfaProperty>(rowCls, rowProp, colCls, colProp);
		}
		
	}
}
