/*
 * Runs the web designer for an editable class view report, editing a definition object (reportDef)
 * that OnEnterView reads from the root control's XML and OnExitView writes back. Two data sets
 * mirror that definition: layoutDs has one row per entry of reportDef.OrderedFields, and sortByDs
 * has one row per reportDef.SortBy entry, each row tagged with its query property. Button and
 * action handlers reorder these lists in place. SaveLayoutDefinition copies the grid state back
 * into reportDef before any rescan or exit. When the query-changed flag is set, the class is
 * re-derived from the query and both data sets are rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using ZendeLin;
using PrideRen;
using ITPlanSolution;
using static PrideRen.EditableClassViewReportDef;

namespace FenmeTo {
	#region Runtime Only

	[AlfaClass("EditorHandler")]
	public class EditableClassView_ReportDesignerWeb : WebReportDesignerBase {

		/// <summary>
		/// Holds the whole editable state; every handler reads or mutates it, and only OnExitView
		/// serializes it back to controlDef.XmlDef.
		/// </summary>
		private EditableClassViewReportDef reportDef;
		/// <summary>
		/// Row index must match the index into reportDef.OrderedFields, because the move handlers
		/// use a selected row index directly as a list index.
		/// </summary>
		private AlfaDataSet layoutDs;
		/// <summary>
		/// One row per SortBy entry; each row's Tag is the AlfaQueryProperty that
		/// SaveLayoutDefinition and ApplyGroupSettings read back.
		/// </summary>
		private AlfaDataSet sortByDs;
		private AlfaViewDef viewDef;
		private EditableClassViewOptionsDesignerHandler _optionsDesignerHandler;

		private const string ErrorsControlName = "txtErrorsCtrl";
		private const string PropertiesControlName = "pnlProps";
		private const string GroupSettingsGlobalStorageTag = "EditableClassView_ReportDesignerWeb_GroupSettingsGlobalStorage";
		private const string ErrorsVarName = "txtErrors";

		/// <summary>
		/// The flag lives on reportDef, so it reads false and ignores writes while no definition is
		/// loaded.
		/// </summary>
		private bool _reportQueryChanged {
			get => reportDef != null && reportDef.IsQueryChangedDesignTime;
			set {
				if (reportDef != null) {
					reportDef.IsQueryChangedDesignTime = value;
				}
			}
		}

		// In case new properties are added, it is not necessary to rescan them. Because, new properties are added to the dummy object in the runtime by default while opening the designer.
		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(AlfaView aView) {
			// Any failure during setup goes to the view's error state instead of propagating.
			try {
				InitBase(aView);
				ms = base.Cntx.ModelSource;
				viewDef = alfaReport.ViewDef;

				// A report without a view definition gets a custom report view created here, so
				// controlDef can still be looked up.
				if (viewDef == null) {
					viewDef = alfaReport.CreateCustomReportView(ms);
				}
				controlDef = EditableClassViewReportHandler.GetRootControlDef(viewDef.Controls);
				reportDef = new EditableClassViewReportDef();
				// An empty or missing XML definition leaves reportDef at its defaults, which makes
				// ClassName empty and triggers the error message below.
				if (controlDef != null && !controlDef.XmlDef.IsEmptyOrNull()) {
					XmlSerializableUtils.ReadXml(reportDef, "EditableClassViewReportDef", controlDef.XmlDef);
				}

				AlfaView view = aView;
				// The frozen column count is mirrored into the view instance; SaveLayoutDefinition
				// reads it back from there.
				view.BaseInstance.PutValue("NumberOfFrozenColumns", reportDef.NumberOfFrozenColumns);

				// We need to set the Split designer control as a parent control for the properties panel and sortby tree panel.
				if (view.FindControlByName("panelProps")?.Parent is AlfaControl parentParent && parentParent.Type == "Panel") {
					parentParent.SubType = "SplitHorisontally";
				}
				view.FindControlByName("poctrlSortBy");
				// With no class name, the data sets stay null, so the handlers guarded by
				// IsNullOrEmpty do nothing until a query is set.
				if (reportDef.ClassName.IsEmptyOrNull()) {
					SetErrorMessageVisible(view, Tr.TranslateMM("Please define correct query."));
				}
				else if (ms.FindClassByName(reportDef.ClassName) != null) {
					CreateLayoutDs();
					CreateSortByDataSet();
					HideErrorMessage(view);
				}

				// Created on every successful path so RescanTree and SetPropertyGridObject can
				// delegate to it.
				_optionsDesignerHandler = new(this, reportDef, reportDef.FieldsWithOptionsFilter);
			}
			catch (Exception e) {
				aView.ErrorState.Set(e);
			}
		}

		[AlfaMethod("EditorHandler", "OnPutControlData")]
		public void OnPutLayoutData(AlfaView aView, IAlfaControl aCtrl) {
			// Skips saving when no properties are loaded, so an empty grid cannot overwrite the
			// stored layout.
			if (AlfaDataSet.IsNullOrEmpty(layoutDs)) {
				return;
			}
			SaveLayoutDefinition(aView);
		}

		[AlfaMethod("EditorHandler", "OnGetPresentationData")]
		public void OnGetPropertiesDataSet(AlfaPresentationDataSet anObject) {
			try {
				// Applies a pending query change first, so the rebuilt layout uses the new class
				// name.
				CheckQueryChanged(anObject.View);
				CreateLayoutDs();
				anObject.DataSet = layoutDs;
				anObject.ToolbarIconType = AlfaIconType.Unknown;
			}
			catch (Exception e) {
				anObject.CaptionBarException = e;
			}
		}

		[AlfaMethod("EditorHandler", "OnGetPresentationData")]
		public void OnGetQuery(AlfaPresentationPropertyGrid anObject) {
			try {
				// Opening the query editor clears the flag; a later change to the query sets it
				// again and triggers a rescan on the next data request.
				_reportQueryChanged = false;
				anObject.IsOneValueEditor = true;
				anObject.SelectedObject = new EditableClassViewReportQueryDescriptor(reportDef, anObject);
			}
			catch (Exception e) {
				anObject.ErrorState.Set(e);
			}
		}

		private void CreateLayoutDs() {
			// Rebuilt from reportDef each time, so grid edits must already have been saved into
			// reportDef before this runs.
			layoutDs = reportDef.CreatePropsDataSet(ms, reportDef.ClassName, EditableClassViewReportDef.PropDataSetFillMode.Design);
		}

		[AlfaMethod("EditorHandler", "OnGetPresentationData")]
		public void OnGetSortByDataSet(AlfaPresentationDataSet anObject) {
			try {
				CheckQueryChanged(anObject.View);
				CreateSortByDataSet();
				anObject.DataSet = sortByDs;
				anObject.ToolbarIconType = AlfaIconType.Unknown;
			}
			catch (Exception e) {
				anObject.CaptionBarException = e;
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetNumberOfFixedColumns(AlfaView aView, AlfaControl aCtrl) {
			AlfaControl aComboCtrl = aCtrl;
			if (aComboCtrl == null) {
				return;
			}
			AlfaView aTargetView = aView;
			if (aTargetView == null) {
				return;
			}
			// With no layout the combo gets an empty list, so no frozen column count can be
			// picked.
			if (layoutDs == null) {
				aComboCtrl.DataSet = base.Cntx.CreateStringDataSet(new AlfaStrArray(), false, false);
				return;
			}
			// Offers one choice per layout row, counting from zero; with 3 properties the items
			// are "0", "1" and "2".
			AlfaStrArray oNames = new(
				Enumerable.Range(0, layoutDs.Count).Select(n => n.ToString("0")).ToArray()
			);
			AlfaDataSet columnDataSet = aComboCtrl.DataSet = base.Cntx.CreateStringDataSet(oNames, false, false);
			int nVal = aTargetView.BaseInstance.GetIntValue("NumberOfFrozenColumns").Datum;
			// The stored value is selected only when it falls in that range; otherwise the combo
			// has no selection.
			if (nVal >= 0 && nVal < columnDataSet.Count) {
				columnDataSet.Select(nVal);
			}
		}

		[AlfaMethod("EditorHandler", "OnButtonClick")]
		public void OnSelectAllProps(IAlfaView aView, IAlfaControl aBtn) {   // Function "OnSelectAllButton" is used in "EditableClassView.cs"
			if (AlfaDataSet.IsNullOrEmpty(layoutDs)) {
				return;
			}
			reportDef.SortBy.Clear();
			foreach (EditableClassViewFieldDef propDef in reportDef.OrderedFields) {
				propDef.IsIncludedInDataSet = false;
			}
		}

		[AlfaMethod("EditorHandler", "OnButtonClick")]
		public void OnUnselectAllProps(IAlfaView aView, IAlfaControl aBtn) {  // Function "OnUnselectAllButton" is used in "EditableClassView.cs"
			if (AlfaDataSet.IsNullOrEmpty(layoutDs)) {
				return;
			}
			foreach (EditableClassViewFieldDef propDef in reportDef.OrderedFields) {
				propDef.IsIncludedInDataSet = true;
			}
		}

		[AlfaMethod("EditorHandler", "OnButtonClick")]
		public void OnRefreshProperties(IAlfaView aView, IAlfaControl aBtn) {  // Function "OnRefreshButton" is used in "EditableClassView.cs"
			AlfaView view = (AlfaView)aView;
			// Saves current grid edits first, because the rescan rebuilds layoutDs from reportDef
			// and would drop unsaved changes.
			SaveLayoutDefinition(view);
			reportDef.RescanClassDefinition(ms);
			RescanClassProperties(view);
		}

		[AlfaMethod("EditorHandler", "OnButtonClick")]
		public void OnPropUp(IAlfaView aView, IAlfaControl aBtn) {   // Function "OnUpButton" is used in "EditableClassView.cs"
			DoPropUp();
		}

		private void CheckQueryChanged(AlfaView aView) {
			// Order matters: the old layout is saved into reportDef before RescanClassProperties
			// replaces layoutDs, and the flag is cleared only afterward.
			if (_reportQueryChanged) {
				SaveLayoutDefinition(aView);
				RescanClassProperties(aView);
				_reportQueryChanged = false;
			}
		}

		private void DoPropUp() {
			if (AlfaDataSet.IsNullOrEmpty(layoutDs)) {
				return;
			}
			// Ascending order lets each row swap with the one above after earlier moves have
			// finished. Example: rows {2,3} of [a,b,c,d] become [a,c,b,d], then [a,c,d,b], and the
			// selection becomes {1,2}.
			int[] nSel = layoutDs.SelectedIndexes.Cast<int>().OrderBy((i) => i).ToArray();
			if (nSel.Length == 0) {
				return;
			}
			// If the topmost selected row is already first, nothing moves.
			if (nSel.First() <= 0) {				// Cannot move first prop up any lower.
				return;
			}
			List<EditableClassViewFieldDef> orderedFields = reportDef.OrderedFields;
			AlfaIntArray nNewPositions = new(nSel.Length);
			foreach (int nLayoutPos in nSel) {
				layoutDs.Rows[nLayoutPos].IsSelected = false;  // we need layoutds for SaveLayoutDefinition() to be syncronized with PropDefs in editableclassviewDef.
				EditableClassViewFieldDef aDef = orderedFields[nLayoutPos];
				int nNewLayoutPos = nLayoutPos - 1;
				orderedFields[nLayoutPos] = orderedFields[nNewLayoutPos];
				orderedFields[nNewLayoutPos] = aDef;
				nNewPositions.Add(nNewLayoutPos);
			}
			// Selection follows the moved fields to their new rows.
			layoutDs.SelectedIndexes = nNewPositions;
		}

		private void DoPropDown() {
			if (AlfaDataSet.IsNullOrEmpty(layoutDs)) {
				return;
			}
			// Descending order moves the lowest row first. Example: rows {1,2} of [a,b,c,d] become
			// [a,b,d,c], then [a,d,b,c], and the selection becomes {2,3}.
			int[] nSel = layoutDs.SelectedIndexes.Cast<int>().OrderByDescending((i) => i).ToArray();
			if (nSel.Length == 0) {
				return;
			}
			List<EditableClassViewFieldDef> orderedFields = reportDef.OrderedFields;
			// nSel.First() is the largest selected index here, so a selection that includes the
			// last row blocks the whole move.
			if (nSel.First() >= orderedFields.Count - 1) { // Cannot move last prop down any further.
				return;
			}
			AlfaIntArray nNewPositions = new(nSel.Length);
			foreach (int nLayoutPos in nSel) {
				layoutDs.Rows[nLayoutPos].IsSelected = false; // we need layoutds for SaveLayoutDefinition() to be syncronized with PropDefs in editableclassviewDef.
				int nNewLayoutPos = nLayoutPos + 1;
				EditableClassViewFieldDef aDef = orderedFields[nNewLayoutPos]; // Down
				orderedFields[nNewLayoutPos] = orderedFields[nLayoutPos];
				orderedFields[nLayoutPos] = aDef;
				nNewPositions.Add(nNewLayoutPos);
			}
			layoutDs.SelectedIndexes = nNewPositions;
		}

		[AlfaMethod("EditorHandler", "OnButtonClick")]
		public void OnPropAddToSortBy(IAlfaView aView, IAlfaControl aBtn) { // Function "OnDownButton" is used in "EditableClassView.cs"
			DoAddToSortBy();
		}

		private void DoAddToSortBy() {
			if (AlfaDataSet.IsNullOrEmpty(layoutDs)) {
				return;
			}
			// Selected indexes are used in the order the data set returns them, so SortBy entries
			// are appended in that order.
			AlfaIntArray nSel = layoutDs.SelectedIndexes;
			if (nSel.Count == 0) {
				return;
			}
			List<EditableClassViewFieldDef> orderedFields = reportDef.OrderedFields;
			IList<EditableClassViewFieldIdDef> sortBy = reportDef.SortBy; // Add in the same order as the user selected them in the designer.
			// Keeps rows that reportDef.IsSelectedRow reports as false and whose field, compared
			// by FieldIdComparer, is not already in SortBy, so repeated clicks add no duplicates.
			foreach (EditableClassViewFieldIdDef aDef in nSel.Cast<int>().Select(rowIndex => new {
				rowIndex,
				fieldDef = orderedFields[rowIndex]
			}).Where(a =>
				!reportDef.IsSelectedRow(layoutDs, a.rowIndex) &&
				!sortBy.Any(s => EditableClassViewReportDef.FieldIdComparer.Equals(s, (EditableClassViewFieldIdDef)a.fieldDef))
			).Select(a => new EditableClassViewFieldIdDef {
				FieldType = a.fieldDef.FieldType,
				Name = a.fieldDef.Name
			}).ToArray()) { // For objects with same FieldType and Name, e.g. ColumnPropDef without any customizations, create new EditableClassViewFieldIdDef before trying to Add to SortBy, since otherwise it would report EditableClassViewFieldIdDef is already in IList.
				sortBy.Add(aDef);
			}
		}

		#endregion//Runtime Only
		#region GroupSettings

		/// <summary>
		/// Shared with the group settings dialog through the view's Globals between OnBeforeEdit
		/// and OnAfterEdit.
		/// </summary>
		private EditableClassView_GroupSettingsData _groupSettings = new EditableClassView_GroupSettingsData();

		[AlfaMethod("EditorHandler", "OnExecuteAction")]
		public void OnExecuteSortByAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo) {
			// Action names not listed here are ignored.
			switch (anInfo.Name) {
			case "btnSortPropMoveUp":
				OnMoveSortPropUp(anObject);
				break;
			case "btnSortPropMoveDown":
				OnMoveSortPropDown(anObject);
				break;
			case "btnSortPropDelete":
				OnSortPropDelete(anObject);
				break;
			}
		}

		[AlfaMethod("EditorHandler", "OnExecuteAction")]
		public void OnExecutePropertyAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo) {
			switch (anInfo.Name) {
			case "btnPropMoveUp":
				DoPropUp();
				break;
			case "btnPropMoveDown":
				DoPropDown();
				break;
			case "btnPropMoveToTop":
				DoPropMoveToTop();
				break;

			default:
				break;
			}
		}

		[AlfaMethod("EditorHandler", "OnBeforeEdit")]
		public void OnBeforeEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo) {
			// Only the group settings button is handled; other edits pass through untouched.
			if (anInfo.Name != "btnGroupSettings") {
				return;
			}

			// The dialog edits a temporary instance, while the real settings object is handed over
			// through Globals under GroupSettingsGlobalStorageTag.
			anInfo.Instance = base.Cntx.CreateTmpInstance("CntxDummy");
			// Cleared to null before each dialog opens, so the dialog starts without an
			// include-all choice.
			_groupSettings.IsIncludeAll = null;
			anObject.View.Globals[GroupSettingsGlobalStorageTag] = _groupSettings;
		}

		internal static EditableClassView_GroupSettingsData GetGroupSettingsFromGlobalStorate(AlfaView aView) {
			// Returns null when no dialog has stored the settings, or when the stored object is of
			// another type.
			return aView.Globals[GroupSettingsGlobalStorageTag] as EditableClassView_GroupSettingsData;
		}

		[AlfaMethod("EditorHandler", "OnAfterEdit")]
		public void OnAfterEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo, bool bRes) {
			// A cancelled edit leaves the layout and sort order unchanged and keeps the Globals
			// entry.
			if (!bRes) {
				return;
			}

			ApplyGroupSettings();
			anObject.View.Globals.Remove(GroupSettingsGlobalStorageTag);
		}

		private void ApplyGroupSettings() {
			// Builds the property list from the sort rows' Tags in displayed order; a Tag of
			// another type becomes null in the list.
			List<AlfaQueryProperty> properties = sortByDs.Rows.Select(row => row.Tag as AlfaQueryProperty).ToList();
			// Apply group settings rules to properties.
			EditableClassViewReportDef.ApplyGroupSettings(layoutDs, properties, _groupSettings);
			// Save sort by entries.
			reportDef.SaveSortByList(properties);
			// Save resulting layout.
			reportDef.SaveLayout(layoutDs);
		}

		#endregion//GroupSettings
		#region Runtime Only

		private void DoPropMoveToTop() {
			if (AlfaDataSet.IsNullOrEmpty(layoutDs)) {
				return;
			}

			// Selected fields are moved in ascending order, each inserted just after the previous
			// one. Example: rows {2,4} of [a,b,c,d,e] give [c,a,b,d,e], then [c,e,a,b,d], and the
			// selection becomes {0,1}.
			int[] nSel = layoutDs.SelectedIndexes.Cast<int>().OrderBy((i) => i).ToArray();
			if (nSel.Count() == 0) {
				return;
			}
			// If the lowest selected row is already at index 0, the method returns and the other
			// selected rows stay where they are.
			if (nSel.First() == 0) {				// first prop is already at the top.
				return;
			}
			List<EditableClassViewFieldDef> orderedFields = reportDef.OrderedFields;
			int nCurPos = 0;
			AlfaIntArray nNewPositions = new();
			foreach (int nLayoutPos in nSel) {
				layoutDs.Rows[nLayoutPos].IsSelected = false; // we need layoutds for SaveLayoutDefinition() to be syncronized with PropDefs in editableclassviewDef.
				nNewPositions.Add(nCurPos);
				EditableClassViewFieldDef propDef = orderedFields[nLayoutPos];
				// Remove-then-insert at a lower index keeps the indexes of later selected rows
				// valid, since the list length is unchanged after each pair.
				orderedFields.RemoveAt(nLayoutPos);
				orderedFields.Insert(nCurPos++, propDef);
			}
			layoutDs.SelectedIndexes = nNewPositions;
		}

		private void OnMoveSortPropUp(AlfaPresentationDataSet anObject) {
			if (AlfaDataSet.IsNullOrEmpty(sortByDs)) {
				return;
			}
			AlfaIntArray selectedIndexes = sortByDs.SelectedIndexes;
			if (selectedIndexes.Count == 0) {
				return;
			}

			anObject.ClearSelect(); // No selection after moving writes a dummy query to the model. Probably a bug in Briritor.
			IList<EditableClassViewFieldIdDef> sortBy = reportDef.SortBy;
			// The ones with index 0 cannot be moved up further, so exclude them.
			foreach (int index in selectedIndexes.Cast<int>().Where(index => index > 0)) {
				EditableClassViewFieldIdDef temp = sortBy[index];
				sortBy[index] = sortBy[index - 1];
				sortBy[index - 1] = temp;
			}
		}

		private void OnMoveSortPropDown(AlfaPresentationDataSet anObject) {
			if (AlfaDataSet.IsNullOrEmpty(sortByDs)) {
				return;
			}
			AlfaIntArray selectedIndexes = sortByDs.SelectedIndexes;
			if (selectedIndexes.Count == 0) {
				return;
			}

			anObject.ClearSelect(); // No selection after moving writes a dummy query to the model. Probably a bug in Briritor.
			IList<EditableClassViewFieldIdDef> sortBy = reportDef.SortBy;
			// Entries at the last index are skipped. Descending order lets adjacent selections
			// move together: {1,2} of [a,b,c,d] becomes [a,b,d,c], then [a,d,b,c].
			int firstUnMovableIndex = sortBy.Count - 1;
			// The ones with last index cannot be moved down further, so exclude them.
			foreach (int index in selectedIndexes.Cast<int>().Where(index => index < firstUnMovableIndex).OrderByDescending(index => index)) {
				EditableClassViewFieldIdDef temp = sortBy[index + 1];
				sortBy[index + 1] = sortBy[index];
				sortBy[index] = temp;
			}
		}

		private void OnSortPropDelete(AlfaPresentationDataSet anObject) {
			if (AlfaDataSet.IsNullOrEmpty(sortByDs)) {
				return;
			}
			// Descending order keeps the remaining indexes valid while removing. Example: removing
			// {3,1} from [a,b,c,d] gives [a,b,c], then [a,c].
			var selectedIndexes = sortByDs.SelectedIndexes.Cast<int>().OrderByDescending(i => i).ToArray();
			if (selectedIndexes.Count() == 0) {
				return;
			}

			anObject.ClearSelect(); // No selection after moving writes a dummy query to the model. Probably a bug in Briritor.
			IList<EditableClassViewFieldIdDef> sortBy = reportDef.SortBy;
			foreach (int index in selectedIndexes) {
				sortBy.RemoveAt(index);
			}
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public void OnExitView(AlfaView aView, bool bRes) {
			// A cancelled exit writes nothing back.
			if (!bRes) {
				return;
			}
			if (reportDef == null) {
				return;
			}
			CheckQueryChanged(aView);
			SaveLayoutDefinition(aView);

			try {
				// If the consistency check throws, the error is shown and the XML is not
				// rewritten, so the stored definition keeps its previous state.
				reportDef.CheckConsistency(); // will generate message if consistency of report definition is violated.
			}
			catch (Exception e) {
				aView.ErrorState.Set(e);
				return;
			}

			if (controlDef != null) {
				// Serializes the whole definition back into the control and tells the report
				// designer the report has changed.
				controlDef.XmlDef = XmlSerializableUtils.WriteXml(reportDef);
				reportDesigner.SetChanges(alfaReport);
			}
		}

		private void SaveLayoutDefinition(AlfaView aView) {
			// Each part is saved only when its data set has rows; the frozen column count is
			// always copied from the view instance.
			if (!AlfaDataSet.IsNullOrEmpty(sortByDs)) {
				reportDef.SaveSortByList(sortByDs.Rows.Select(r => r.Tag));
			}
			if (!AlfaDataSet.IsNullOrEmpty(layoutDs)) {
				reportDef.SaveLayout(layoutDs);
			}
			AlfaInstance aInst = aView.BaseInstance;
			reportDef.NumberOfFrozenColumns = aInst.GetIntValue("NumberOfFrozenColumns").Datum;
		}

		private void SetErrorMessageVisible(AlfaView aView, string aMessage) {
			aView.BaseInstance.PutValue(ErrorsVarName, aMessage);
			aView.SetControlVisible(ErrorsControlName, true);
		}

		private void HideErrorMessage(AlfaView aView) {
			aView.BaseInstance.PutValue(ErrorsVarName, string.Empty);
			aView.SetControlVisible(ErrorsControlName, false);
		}

		/// <summary>
		/// Clears the definition and the frozen column count, and sets both data sets to null so
		/// later handlers treat the designer as empty.
		/// </summary>
		private void ResetReportDefinition(AlfaView aView) {
			reportDef.ResetReportDefinition();
			reportDef.ClassName = string.Empty;
			reportDef.NumberOfFrozenColumns = 0;
			aView.BaseInstance.PutValue("NumberOfFrozenColumns", reportDef.NumberOfFrozenColumns);
			layoutDs = null;
			sortByDs = null;
		}

		private void RescanClassProperties(AlfaView aView) {
			try {
				AlfaClass aClass = GetClassFromQuery(reportDef.Query);
				// A query that resolves to a different class discards the old field layout and
				// sort order before scanning the new class.
				if (aClass.Name != reportDef.ClassName) {
					ResetReportDefinition(aView);
					reportDef.ClassName = aClass.Name;
					reportDef.RescanClassDefinition(ms);
				}
				layoutDs = reportDef.CreatePropsDataSet(ms, aClass, EditableClassViewReportDef.PropDataSetFillMode.Design);
				CreateSortByDataSet();
				// An empty layout is treated as an error, so the catch below resets everything and
				// shows the message.
				if (AlfaDataSet.IsNullOrEmpty(layoutDs)) {
					throw new AlfaSolutionException(Tr.TranslateMM("No editable properties have been found."));
				}
				HideErrorMessage(aView);
			}
			catch (Exception e) {
				// Any failure in resolving or scanning leaves an empty definition, with the
				// exception text shown in the error panel.
				ResetReportDefinition(aView);
				layoutDs = null;
				sortByDs = null;
				SetErrorMessageVisible(aView, e.Message);
			}
		}

		private AlfaClass GetClassFromQuery(string aSql) {
			// Queries that are not AQL are run as native SQL, and their class is taken from the
			// returned references.
			if (!AlfaSqlParser.IsAQL(aSql)) {
				return GetClassFromNativeQuery(aSql);
			}
			return GetClassFromBriritorQuery(aSql);
		}

		private AlfaClass GetClassFromBriritorQuery(string aSql) {
			// Parameters are bound with empty references before parsing.
			aSql = AlfaSql.GetParametrizedSql(ms, aSql, AlfaReference.Empty, AlfaReference.Empty);
			AlfaSqlQuery query = AlfaSqlParser.GetParser(aSql, ms).CreateQuery(aSql);
			if (query?.SearchRoot == null) {
				throw new AlfaSolutionException(Tr.Translate("An error has occurred starting the Briritor query. Please try to run the Briritor query again."));
			}
			// For a non-standard query the search root name is looked up in the alias list to get
			// the real class name.
			string className = query.IsStandardQuery ?
				query.SearchRoot.Name :
				(string)query.ClassAliasList[query.SearchRoot.Name];
			AlfaClass aClass = ms.FindClassByName(className);
			if (aClass == null) {
				throw new AlfaSolutionException(string.Format(Tr.Translate("Class {0} has not been found."), className));
			}
			return aClass;
		}

		private AlfaClass GetClassFromNativeQuery(string aSql) {
			AlfaNativeSql alfaSql = new AlfaNativeSql(aSql, string.Empty);
			NativeSqlParser nativeSqlParser = new NativeSqlParser(ms);
			nativeSqlParser.Parse(aSql, false);
			NativeSqlParamArray arr = nativeSqlParser.GetParams();
			nativeSqlParser.SetVars(alfaSql, arr, AlfaReference.Empty, AlfaReference.Empty);
			aSql = alfaSql.Statement;
			AlfaDataSet ds = ms.GetDataSetSql(alfaSql);
			if (AlfaDataSet.IsNullOrEmpty(ds)) {
				throw new AlfaSolutionException(Tr.Translate("The query does not return any result. Therefore, a proper class reference cannot be derived and the editable class view cannot be created."));
			}
			// Reads the first column of each row as a reference and uses the first non-empty one;
			// rows with empty references are skipped.
			AlfaReference firstRowRef = ds.Rows.Cast<AlfaDataSetRow>().Select(row => new AlfaReference(row[0].ToString())).FirstOrDefault(r => !(r.IsEmpty));
			if (AlfaReference.IsNullOrEmpty(firstRowRef)) {
				throw new AlfaSolutionException(Tr.Translate("The query does not provide any row references. Therefore, a proper class reference cannot be derived and the editable class view cannot be created."));
			}
			AlfaClass aClass = ms.FindClassById(firstRowRef.ClassId);
			if (aClass == null) {
				throw new AlfaSolutionException(string.Format(Tr.Translate("Class for reference {0} has not been found."), firstRowRef));
			}
			return aClass;
		}

		private void CreateSortByDataSet() {
			// Built in a local variable and assigned to the field only at the end, so the field
			// keeps the previous data set if building throws.
			var sortByDs = new AlfaDataSet(string.Empty, string.Empty);
			sortByDs.AddColumn("SortBy", AlfaValueType.Reference, false);
			AlfaDataSetInfo info = sortByDs.Info = new();
			info.CreateColInfo(Tr.TranslateMM("Sort By"), 0);
			info.ShowRowNumbers = false;
			// Rows follow the current SortBy order; each row's Tag keeps the query property for
			// saving it back later.
			foreach (AlfaQueryProperty sortProp in reportDef.SortBy.Select(fd => fd.ToAlfaQueryProperty())) {// Using current order defined by user.
				AlfaDataSetRow r = sortByDs.AddEmptyRow();
				r.Tag = sortProp;
				r.Values[0] = new AlfaStrValue(sortProp.ToString());
			}
			this.sortByDs = sortByDs;
		}

		#endregion//Runtime Only
		#region Options
		protected override void RescanTree(AlfaPresentationDesignTree aTree, object aSelObj) {
			try {
				// Design-time properties are initialized from the current layout before the
				// options tree is rebuilt; failures are added to errors instead of being thrown.
				reportDef.InitDesignTimeProperties(layoutDs, viewDef, ms);
				_optionsDesignerHandler.RescanTree(aTree, aSelObj);
			}
			catch (Exception e) {
				errors.Add(e.Message);
			}
		}

		protected override void SetPropertyGridObject(AlfaExplNode aNode) {
			_optionsDesignerHandler.SetPropertyGridObject(aNode);
		}

		#endregion//Options
	}

}
