/*
 * Defines and drives a report view that shows architecture elements connected to a base object, as
 * an affinity matrix or a data set. CreateView builds the view definition: a collapsible parameter
 * panel with an Update button, a matrix control bound to presentation object PO1 and its event
 * methods, and the toolbar buttons. It then stores the definition and its XML on the report.
 * GetTranslatableStrings and ScanForQueries read the matrix control's XML to collect rule names
 * and queries. At run time OnGetData calls Init once to load reportDef, create aam and adjust the
 * buttons, then rebuilds report on every call. The other handlers read report, reportDef and aam,
 * which only OnGetData and Init assign, and turn matrix cells into owner and architecture
 * references to create or delete connection instances.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;
using MibeNor;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ITPlanSolution
{
	/// <summary>
	/// CreateView names this type as the view's AssemblyClass, and its fields keep the loaded
	/// definition and the last built report between event calls.
	/// </summary>
	[AlfaClass("ViewHandler")]
	public class AffectedArchReport_ViewHandler : CustomReport_ViewHandler, ITranslatableReportTemplate, IQueryOwner
	{	
		/// <summary>
		/// Loaded once in Init from the presentation control's XmlDef, then read by OnGetData,
		/// UpdateButtons, CheckOperation and OnGetSelector.
		/// </summary>
		private AffectedArchReportDef reportDef;
		/// <summary>
		/// Replaced on each OnGetData that gets past its early returns, and null before that; every
		/// action handler uses it for axis lookups and connection changes.
		/// </summary>
		private AffectedArchReport report;
		private AffectedArchManager aam;
		/// <summary>
		/// Set only as the last step of Init, so a failing Init leaves it false and the next
		/// OnGetData tries again.
		/// </summary>
		private bool initialized;
        
		private AlfaReference selectedObject = AlfaReference.Empty;
		private AlfaRefArray selectedObjects = new AlfaRefArray();

		public AffectedArchReport_ViewHandler()
		{
		}

		/// <summary>
		/// Builds the view definition and stores it both as an object and as XML on the report.
		/// </summary>
		public static void CreateView(AlfaModelSource ms, AlfaReport aReport)
		{
			var av = new AlfaViewDef {
				CanCreateBookmark = true,
				OwnerTag = aReport,
				Name = "Report_View",
				Caption = Tr.TranslateMM(aReport.Caption),
				SaveContext = true,

				Type = AlfaViewDef.Types.GraphicView,
				DesignType = AlfaViewDef.DesignTypes.Undefined,
				Accessibility = AlfaAccessibility.Locked,
				
				AssemblyName = "ITPlan",
				AssemblyClass = $"{typeof(AffectedArchReport_ViewHandler).FullName}"
			};
            
			// Binds the view's OnEnterView event to a handler method of the same name.
			av.Methods.Add(new AlfaMethod { Name = "OnEnterView", Type = "OnEnterView" });
            
            var apanel = new AlfaControlDef {
				Name = "ParametersPanel",
				Collapsable = true,
				Type = "Panel",
				Dock = "Top",
				Height = 87,
				TabIndex = 0
			};
			av.Controls.Add(apanel);

            var ac = new AlfaControlDef {
				Name = "SubmitButton",
				Type = "Button",
				DefaultButton = true,
				Height = 20,
				Width = 100,
				Caption = "Update",
				Submit = true,
				Left = 300,
				Top = 20,
				TabIndex = 0
			};
			// The click event is bound by name to OnClickSubmit.
			ac.Methods.Add(new AlfaMethod { Name = "OnClickSubmit", Type = "OnButtonClick" });
			apanel.Controls.Add(ac);

            // The variable ac is reused here, so from this point it refers to the matrix control,
            // and that control is what InsertPublicationControl receives at the end.
            ac = new AlfaControlDef {
				Name = "MatrixMap", Type = "Presentation", SubType = "AffinityMatrix", Dock = "Fill",
				RefreshOnSubmit = true,
				Source = "PO1",
				TabIndex = 1
			};
			av.Controls.Add(ac);

            // In each entry Type is the event and Name is the method to call, for example
            // OnGetPresentationData is routed to OnGetData.
            ac.Methods.Add(new AlfaMethod { Name = "OnGetData", Type = "OnGetPresentationData" });
			ac.Methods.Add(new AlfaMethod { Name = "OnExecuteAction", Type = "OnExecuteAction" });
			ac.Methods.Add(new AlfaMethod { Name = "OnCanDropItem", Type = "OnCanDropItem" });
			ac.Methods.Add(new AlfaMethod { Name = "OnMoveItem", Type = "OnMoveItem" });
			ac.Methods.Add(new AlfaMethod { Name = "OnAddInstance", Type = "OnAddInstance" });
			ac.Methods.Add(new AlfaMethod { Name = "OnDetachInstance", Type = "OnDetachInstance" });
			ac.Methods.Add(new AlfaMethod { Name = "OnBeforeEdit", Type = "OnBeforeEdit" });
			ac.Methods.Add(new AlfaMethod { Name = "OnBeforeNavigate", Type = "OnBeforeNavigate" });
			ac.Methods.Add(new AlfaMethod { Name = "OnGetSelector", Type = "OnGetSelector" });
			ac.Methods.Add(new AlfaMethod { Name = "OnDeleteInstance", Type = "OnDeleteInstance" });

            // The name PO1 must match the Source of the matrix control above so that the control
            // uses this presentation object.
            var apo = new AlfaPresentationDef {
				Name = "PO1",
				AssemblyName = "",
				AssemblyClass = "",
				HasActionButton = false,
				HasDeleteButton = false,
				HasDetachButton = false,
				HasEditButton = false,
				HasShowButton = false,
				HasExportButton = true,
				HasNavigateButton = true,
				HasToolBar = true,
				HasCaptionBar = true,
				HasZoomButton = false
			};
			av.PresentationObjects.Add(apo);
			
    		// The Connect item added to this button's menu below is named CreateConnection, and
    		// OnAddInstance, OnGetSelector and UpdateButtons look it up by that name.
    		AlfaButton NewButton = new AlfaButton(ButtonOperation.AddObject) { Transaction = false, ApplyTo = "BaseInstance", RescanAfterExecution = true, Caption = "New", Name = "&New", Picture = "New" };
			apo.Buttons.Add(NewButton);
			// The names DeleteConnection and EditArch are the values that OnDetachInstance and
			// OnBeforeEdit compare anInfo.Name against.
			apo.Buttons.Add(new AlfaButton(ButtonOperation.Detach) { Transaction = true, ApplyTo = "SingleSelection", ApplyToCategory = "SEMOBJ", RescanAfterExecution = true, Hint = "Detach Architecture Element...", Name = "DeleteConnection", Picture = "Detach" });
			apo.Buttons.Add(new AlfaButton(ButtonOperation.Edit) { Transaction = true, ApplyTo = "SingleSelection", ApplyToCategory = "SEMOBJ", RescanAfterExecution = true, Caption = "Edit", Name = "EditArch", Picture = "Edit" });

			NewButton.MenuItems.Add(new AlfaButton(ButtonOperation.Connect) { Transaction = true, ApplyTo = "BaseInstance", RescanAfterExecution = true, Caption = "Add Existing Architecture Element...", Name = "CreateConnection", Operation = ButtonOperation.Connect, Visible = true, DisableInShowMode = true, ViewMode = default(AppViewMode), EditAfterCreate = false });
		
            // Artifact items in the presentation allow navigation only, with no delete, detach,
            // edit or show.
            var ai = new AlfaPresentationItemDef("Artifact") {
                CanDelete = false,
				CanDetach = false,
				CanEdit = false,
				CanShow = false,
				CanNavigate = true
			};
			apo.Items.Add(ai);

            // A publication control is inserted only when the report has publication definitions.
            // It receives the view and the matrix control.
            if (aReport.PublicationDefs.Count > 0)
				aReport.InsertPublicationControl(av, ac);
			aReport.ViewDef = av;
			// The XML is written after every control is added, so it includes any publication
			// control.
			aReport.View = av.WriteXml();
		}

        /// <summary>
        /// Walks all control definitions of the view and returns the first affinity-matrix
        /// presentation control, which is the one CreateView adds. It returns null when there is no
        /// view definition or no match.
        /// </summary>
        private static AlfaControlDef GetGraphicControlDef(AlfaViewDef aViewDef)
		{
			if (aViewDef == null) return null;

            return
				aViewDef.TraverseControlDefs()
					.FirstOrDefault(c => c.Type == "Presentation" &&
					                      c.SubType == "AffinityMatrix");
		}
		
		/// <summary>
		/// Returns an empty list when there is no matrix control or its XML is empty; otherwise the
		/// list holds the color rule names followed by strings found in the rule queries.
		/// </summary>
		public AlfaStrArray GetTranslatableStrings(AlfaReport aReport)
		{
			var strs = new AlfaStrArray();
			var acd = GetGraphicControlDef(aReport.ViewDef);
			if (acd == null || acd.XmlDef.IsEmptyOrNull())
				return strs;
			
			var prtD = new KanbanReportDef(Cntx.ModelSource);
			prtD.ReadXml(acd.XmlDef);

            // Color rule names that are empty or null are skipped.
            strs.AddRange(prtD.ColorRules.Cast<INameable>()
				.Select(no => no.Name)
				.Where(n => !n.IsEmptyOrNull()));

            // Scan Queries
			try {
				// Row queries are trimmed before scanning. An exception here skips all later rule
				// groups, and only that outer exception is logged.
				for (var i = 0; i < prtD.RowQueries.Count; i++)
					AlfaTranslationScanner.ScanReportQuery(((ReportQueryDef)prtD.RowQueries[i]).Query.Trim(), strs, Cntx.ModelSource);
				
				// Each later rule group has its own try block, so an error in one group is
				// swallowed without logging and scanning continues with the next group.
				try {
					// Indicator Rules
					for (var i = 0; i < prtD.IndicatorRules.Count; i++)
						AlfaTranslationScanner.ScanReportQuery(((ReportIndicatorRule)prtD.IndicatorRules[i]).Query, strs, Cntx.ModelSource);
				}
				catch (Exception) {
				}

                try {
					// Color Rules
					for (var i = 0; i < prtD.ColorRules.Count; i++)
						AlfaTranslationScanner.ScanReportQuery(((ReportColorRule)prtD.ColorRules[i]).Query, strs, Cntx.ModelSource);
				}
				catch (Exception) {
				}

                try {
					// Connection Rules
					for (var i = 0; i < prtD.ConnectionRules.Count; i++)
						AlfaTranslationScanner.ScanReportQuery(((ReportConnectionRule)prtD.ConnectionRules[i]).Query, strs, Cntx.ModelSource);
				}
				catch (Exception) {
				}
			}
			catch(Exception e) {
				// Strings added before the failure stay in strs and are still returned.
				LogHelper.WriteDebug(LogSubjects.Core, e.Message, e);
			}			

			return strs;
		}

        /// <summary>
        /// Registers each query of the matrix control's rules with a translated label, in the order
        /// row, connection, color and indicator. It does nothing unless the query owner is an
        /// AlfaReport with a matrix control holding XML.
        /// </summary>
        public void ScanForQueries(QueryInfoObject aQueryInfoObj)
		{
			var rep = aQueryInfoObj.Owner as AlfaReport;
			if (rep == null)
				return;
			
			var acd = GetGraphicControlDef(rep.ViewDef);
			if (acd == null || acd.XmlDef.IsEmptyOrNull())
				return;
			
			var prtD = new KanbanReportDef(Cntx.ModelSource);
			prtD.ReadXml(acd.XmlDef);

			try {
				// OfType skips entries that do not implement IReportQuery; an exception stops the
				// remaining groups and is logged.
				foreach(var prtq in prtD.RowQueries.OfType<IReportQuery>())
					aQueryInfoObj.AddQuery(prtq, SolTr.Translate("Row Query"));

                foreach(var prtq in prtD.ConnectionRules.OfType<IReportQuery>())
					aQueryInfoObj.AddQuery(prtq, SolTr.Translate("Connection Rule Query"));

				foreach(var prtq in prtD.ColorRules.OfType<IReportQuery>())
					aQueryInfoObj.AddQuery(prtq, SolTr.Translate("Color Rule Query"));

                foreach(var prtq in prtD.IndicatorRules.OfType<IReportQuery>())
					aQueryInfoObj.AddQuery(prtq, SolTr.Translate("Indicator Rule Query"));
			}
			catch(Exception e) {
				LogHelper.WriteDebug(LogSubjects.Core, e.Message, e);
			}			
		}

		/// <summary>
		/// Loads reportDef before creating aam, and both must exist before UpdateButtons, which
		/// reads reportDef's classes and calls aam.
		/// </summary>
		private void Init(AlfaPresentationObject anObject, AlfaReference aBaseRef)
		{
			reportDef = new AffectedArchReportDef(Cntx.ModelSource);
			reportDef.ReadXml(anObject.Control.XmlDef);
			aam = new AffectedArchManager(Cntx);
            UpdateButtons(anObject);
			initialized = true;
		}

		/// <summary>
		/// Builds a fresh report from the base reference and renders it into whichever presentation
		/// object asked for data.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnGetPresentationData")]
		public void OnGetData(AlfaPresentationObject anObject)
		{
			try
			{
				// Returns without building anything unless bExecute is set.
				if (!bExecute)
					return;

				// The view's base-artifact context value is the default, and a non-empty master
				// reference replaces it.
				var baseRef = anObject.View.GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);
				var mref = anObject.MasterReference;
				if (!mref.IsEmpty)
					baseRef = mref;

				if (!initialized)
					Init(anObject, baseRef);
				
				var r = (AlfaReport)anObject.View.ViewDef.OwnerTag;
				// When the report applies to a class and no base object is known, nothing is built
				// and the previous report, if any, stays in place.
				if (r != null && !string.IsNullOrEmpty(r.ApplyToClass) && baseRef.IsEmpty)
					return;
				
				// The report must be created and laid out before rendering, so CreateReport and
				// LayoutReport run first.
				report = new AffectedArchReport(Cntx, reportDef);
				report.CreateReport(baseRef, anObject.ContextReference, anObject);
				report.LayoutReport();
					
				if (anObject is AlfaMatrix)
				{
					var m = anObject as AlfaMatrix;
					report.RenderToMatrix(m);
				}
				else if (anObject is AlfaPresentationDataSet)
				{
					(anObject as AlfaPresentationDataSet).DataSet = report.GetPresentationDataSet();
				}

                if (reportDef.ShowLegend)
					report.CreateLegend(anObject);
			}
			catch (Exception e)
			{
				// Errors here go to the caption bar instead of ErrorState, which the other
				// handlers use.
				anObject.CaptionBarException = e;
			}
		}
		
		[AlfaMethod("ViewHandler", "OnExecuteAction")]
		public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// GenerateSLXML is handled before the owner lookup because it casts the object to
				// a diagram and needs no cell.
				if (anInfo.Name == "GenerateSLXML")
				{
					DiagramViewManager.SaveSilverlightXML((AlfaPresentationDiagram)anObject);
					return;
				}

                // The owner is the first axis item of the clicked matrix cell, or the report's
                // base reference otherwise; unknown action names do nothing.
                var owner = GetOwnerReference(anObject, anInfo);
				switch (anInfo.Name)
				{
					case "AddAllDemandElements":
						report.AddAllDemandElements(owner);
						break;
					case "AddAllParentElements":
						report.AddAllParentElements(owner);
						break;
					case "RemoveAll":
						report.RemoveAllAissignedElements(owner);
						break;
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		[AlfaMethod("ViewHandler", "OnAddInstance")]
		public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// A dynamic add button from aam always connects to the report's base reference,
				// whichever cell was clicked.
				if (aam.IsDynamicAddButton(anInfo.Button))
				{
					report.CreateConnections(report.BaseReference,
					                         anInfo.RefBlock);
					return;
				}

                var owner = GetOwnerReference(anObject, anInfo);
				switch (anInfo.Name)
				{
                    case "AddApplicationsViaProcess":
                        report.CreateConnections(owner, anInfo.RefBlock);
						break;

                    case "AddApplicationsViaInputs":
					case "AddApplicationsViaOutputs":
					case "CreateConnection":
						// Rejects header cells and missing connection properties before any
						// connection is created.
						CheckOperation(anObject, anInfo);
						report.CreateConnections(owner, anInfo.RefBlock);
						break;

                    case "AddAllElementsFromProject":
                    {
						// Elements come from the project or demand in anInfo.Reference, and an
						// empty result creates nothing.
						var refs = ProjectManager.GetArchitectureElements(Cntx, anInfo.Reference);
						if (refs.Count > 0)
							report.CreateConnections(owner, refs);
						break;
					}
					case "AddAllElementsFromDemand":
					{
						var refs = DemandManager.GetArchitectureElements(Cntx, anInfo.Reference);
						if (refs.Count > 0)
							report.CreateConnections(owner, refs);
						break;
					}
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		/// <summary>
		/// Deletes nothing itself; for a matrix it only queues the cell's first axis item for an
		/// indicator rescan.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnDeleteInstance")]
		public void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (anObject is AlfaMatrix)
				{
					var m = anObject as AlfaMatrix;
					var aR = report.GetAxisItems(m, anInfo.Row, anInfo.Column).Item1.Reference;
					anInfo.RescanIndicatorsForObjects.Add(aR);
					anInfo.RescanIndicators = true;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        [AlfaMethod("ViewHandler", "OnDetachInstance")]
        public void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Only the DeleteConnection button is handled, and other detach requests pass
				// through unchanged.
				if (anInfo.Name == "DeleteConnection") {
					if (anObject is AlfaMatrix)
					{
						var m = anObject as AlfaMatrix;
						// Header cells are rejected; for example with FixedRowCount 1, Row 0
						// throws.
						if (anInfo.Row < m.FixedRowCount || anInfo.Column < m.FixedColCount)
							throw new AlfaSolutionException(SolTr.Translate("The operation is not allowed."));
						
						// Deletes the relation instance behind the selected item, then queues both
						// the owner and the row or column element for rescanning.
						DeleteConnectionInstance(m.SelectedItem);

						var p = report.GetAxisItems(m, anInfo.Row, anInfo.Column);
						var ownerRef = anInfo.Reference;
						var archRef = p.Item1.Reference;
						anInfo.RescanIndicatorsForObjects.Add(ownerRef);
						anInfo.RescanIndicatorsForObjects.Add(archRef);
						anInfo.RescanIndicators = true;
					}
					else if (anObject is AlfaPresentationDataSet)
					{
						var ads = (anObject as AlfaPresentationDataSet).DataSet;
						
						// For a data set the row is found by anInfo.Reference, and the element in
						// the architecture column of that row is deleted; a missing row deletes
						// nothing.
						var index = ads.Rows.IndexOf(anInfo.Reference);
						if (index != -1)
						{
							var aRef = ads.GetReference(index, report.GetArchColumn());
							Cntx.DeleteInstance(aRef);
						}
					}
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		/// <summary>
		/// Only header cells are refused, by setting an error; any other target leaves the error
		/// state untouched.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnCanDropItem")]
		public void OnCanDropItem(AlfaMatrix anObject, AlfaActionInfo anInfo)
		{
			try {
				if (anInfo.Row < anObject.FixedRowCount || anInfo.Column < anObject.FixedColCount) {
					anObject.ErrorState.SetError(SolTr.Translate("The operation is not allowed."));
					return;
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

        /// <summary>
        /// Redirects the edit from the displayed element to the connection instance on the matrix,
        /// or to the architecture column's reference in a data set.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnBeforeEdit")]
        public void OnBeforeEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (anInfo.Name == "EditArch")
				{
					if (anObject is AlfaMatrix)
					{
						var m = anObject as AlfaMatrix;
						if (anInfo.Row < m.FixedRowCount || anInfo.Column < m.FixedColCount) {
							anObject.ErrorState.SetError(SolTr.Translate("The operation is not allowed."));
							return;
						}
						if (m.SelectedItem == null || m.SelectedItem.Tag == null || !(m.SelectedItem.Tag is MatrixDiagramReport.MatrixReportItem)) {
							anObject.ErrorState.SetError(SolTr.Translate("The operation is not allowed."));
							return;
						}
						
						var rpti = m.SelectedItem.Tag as MatrixDiagramReport.MatrixReportItem;
						// With an empty RelItemRef the reference is left as it was.
						if (!rpti.RelItemRef.IsEmpty)
							anInfo.Reference = rpti.RelItemRef;
					}
					else if (anObject is AlfaPresentationDataSet)
					{
						var ads = (anObject as AlfaPresentationDataSet).DataSet;

                        var index = ads.Rows.IndexOf(anInfo.Reference);
						if (index != -1)
						{
							var aRef = ads.GetReference(index, report.GetArchColumn());
							anInfo.Reference = aRef;
						}
					}
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		/// <summary>
		/// Moves a connection to another owner by creating the new connection and then, unless the
		/// drop is a copy, deleting the old one.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnMoveItem")]
		public void OnMoveItem(AlfaMatrix anObject, AlfaActionInfo anInfo)
		{
			try
			{
				var i = (AlfaActionDropInfo)anInfo.Argument;
				// A drop on a header cell is ignored silently; a move that changes column or keeps
				// the same row is an error.
				if (i.Row < anObject.FixedRowCount || i.Column < anObject.FixedColCount)
					return;
				if (anInfo.Column != i.Column || anInfo.Row == i.Row)
					throw new AlfaSolutionException(SolTr.Translate("The operation is not allowed."));
				
				// t is the source cell and t2 the target cell. For example, dragging from row 3 to
				// row 5 in column 2 connects the element to row 5's owner.
				var t = report.GetAxisItems(anObject, anInfo.Row, anInfo.Column);
				var t2 = report.GetAxisItems(anObject, i.Row, i.Column);

				var archRef = anInfo.Reference;
				var ownerRef = t2.Item1.Reference;
				report.CreateConnections(ownerRef, new AlfaRefArray(archRef));
				anInfo.RescanIndicators = true;
				anInfo.RescanIndicatorsForObjects.Add(archRef);
				anInfo.RescanIndicatorsForObjects.Add(ownerRef);

				if (!i.Copy)
				{
					// The old item is found at the source cell after the new connection exists, so
					// a failed create leaves the original in place.
					var item = report.FindItem(anObject, anInfo.Row, anInfo.Column, archRef);
					DeleteConnectionInstance(item);
					
					var ownerRef2 = t.Item1.Reference;
					anInfo.RescanIndicatorsForObjects.Add(ownerRef2);
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		[AlfaMethod("ViewHandler", "OnGetSelector")]
		public void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// The dynamic button update is not exclusive; the switch below still runs for the
				// same action.
				if (aam.IsDynamicAddButton(anInfo.Button))
				{
					aam.UpdateSelectorInfo(anInfo);
				}
				
				switch (anInfo.Name)
				{
					case "CreateConnection":
						if (anObject is AlfaMatrix) {
							var m = anObject as AlfaMatrix;
							// SelectedClass is cleared first, so any early return below leaves no
							// class preselected.
							anInfo.Button.SelectedClass = string.Empty;
							
							if (anInfo.Column < 0)
								throw new AlfaSolutionException(Tr.Translate(AlfaError.AlfaNoTargetSelected.GetDescription()));
							// Header rows are accepted only when the definition is in
							// single-object mode.
							if (!reportDef.SingleObject && anInfo.Row < m.FixedRowCount)
								return;

                            var yItem = report.GetAxisItems(m, anInfo.Row, anInfo.Column).Item2;
							if (yItem == null || yItem.Tag == null || !(yItem.Tag is MatrixDiagramReport.MatrixReportItem))
								return;

                            var rpti = yItem.Tag as MatrixDiagramReport.MatrixReportItem;
							if (rpti.Tag == null || !(rpti.Tag is AlfaValue))
								return;
							
							// The class comes from the value tagged on the cell's second axis
							// item, and ParseClassName splits off a state that filters by
							// Stereotype.
							var otherClass = rpti.Tag.ToString();
							var state = string.Empty;
							var className = AlfaClass.ParseClassName(otherClass, ref state);
							if (anInfo.Button == null || anInfo.SelectorInfo == null)
								return;
							
							anInfo.Button.SelectedClass = otherClass;
							anInfo.SelectorInfo.SelectableClasses.Set(className);
							if (!state.IsEmptyOrNull())
								anInfo.SelectorInfo.AddClassSql(className, "Stereotype = '" + state.Replace("'", "''") + "'");
						}
						break;
                    case "AddApplicationsViaInputs":
                    case "AddApplicationsViaOutputs":
                        // The selection is filtered by the Application class id and must not end
                        // up empty.
                        var selected = anObject.GetSelection();
						var cappId = Cntx.GetClassId("Application");
						selected.RemoveIfClass(cappId);
						
						if (selected.Count == 0)
							throw new AlfaSolutionException(SolTr.Translate("You must select an application."));

                        switch (anInfo.Name)
						{
                            case "AddApplicationsViaInputs":
								// Applications linked to the selection through InformationFlow are
								// gathered, inputs or outputs by the action name.
								selected = ApplicationManager.GetConnectedApplications(Cntx, selected, IF_Type.Input, "InformationFlow");
								break;
							case "AddApplicationsViaOutputs":
								selected = ApplicationManager.GetConnectedApplications(Cntx, selected, IF_Type.Output, "InformationFlow");
								break;
						}
						if (selected.Count == 0)
							throw new AlfaSolutionException(SolTr.Translate("There are no applications to be selected."));
						
						var currentRefs = Cntx.GetRefArrayValue(anObject.BaseReference, "Applications");
						// Applications already in the base object's Applications property are
						// removed, and the rest are offered in a multi-select data set.
						selected = selected.Difference(currentRefs);
						if (selected.Count == 0)
							throw new AlfaSolutionException(SolTr.Translate("All applications are already in the group."));
						
						anInfo.SelectorInfo.DataSet = Cntx.GetDataSet(selected,
						                                              "Name,Version,ObjectState",
						                                              "Name,Version,ObjectState");
						anInfo.SelectorInfo.MultiSelect = true;
						anInfo.SelectorInfo.Caption = "Select Application To Add";
						anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
						break;
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

        /// <summary>
        /// Throws when the item carries no report item; an empty relation reference deletes
        /// nothing.
        /// </summary>
        private void DeleteConnectionInstance(AlfaMatrixItem anItem)
		{
			if (anItem == null || anItem.Tag == null || !(anItem.Tag is MatrixDiagramReport.MatrixReportItem))
				throw new AlfaSolutionException(SolTr.Translate("The operation is not allowed."));
			var rpti = anItem.Tag as MatrixDiagramReport.MatrixReportItem;
			if (!rpti.RelItemRef.IsEmpty)
				Cntx.DeleteInstance(rpti.RelItemRef);
		}
		
		/// <summary>
		/// For data sets the CreateConnection menu item is removed from its parent before aam
		/// updates the buttons; context buttons are updated for every object type.
		/// </summary>
		private void UpdateButtons(AlfaPresentationObject anObject)
		{
			var archClasses = AlfaStrArray.FromCommaString(reportDef.ArchitectureClasses);
			if (anObject is AlfaPresentationDataSet)
			{
				var cb = anObject.FindButtonByName("CreateConnection");
				if (cb != null && cb.Parent != null)
					cb.Parent.RemoveChildButton(cb);
				aam.UpdateButtons(anObject, archClasses);
			}
			
			aam.UpdateContextButtons(anObject, archClasses, reportDef.ConnectionClass, reportDef.SingleObject);
		}

        /// <summary>
        /// Only matrices are checked. With FixedRowCount 1 and FixedColCount 1, Row -1 or Column 0
        /// always fails, and Row 0 fails unless the definition is in single-object mode.
        /// </summary>
        private void CheckOperation(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			if (anObject is AlfaMatrix)
			{
				var m = anObject as AlfaMatrix;
				if (anInfo.Row < 0 || (!reportDef.SingleObject && anInfo.Row < m.FixedRowCount) || anInfo.Column < m.FixedColCount)
					throw new AlfaSolutionException(SolTr.Translate("The operation is not allowed."));
                
				// Check required properties
				if (reportDef.ConnectionClass.IsEmptyOrNull() ||
				    reportDef.OwnerProperty.IsEmptyOrNull() ||
				    reportDef.ArchitectureProperty.IsEmptyOrNull())
					throw new AlfaSolutionException(SolTr.Translate("The operation is not allowed."));
			}
		}

        /// <summary>
        /// Falls back to the base reference when the object is not a matrix or the cell has no
        /// first axis item.
        /// </summary>
        private AlfaReference GetOwnerReference(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			var owner = report.BaseReference;
			if (anObject is AlfaMatrix)
			{
				var m = anObject as AlfaMatrix;
				var p = report.GetAxisItems(m, anInfo.Row, anInfo.Column);
				if (p.Item1 != null)
					owner = p.Item1.Reference;
			}
			return owner;
		}
	}
}
