// Solution: ITPlanSolution

using System;
using System.Collections;
using System.Diagnostics;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	// *** ITMAP_Assistant_EditorHandler ***
	[AlfaClass("EditorHandler")]
	public class ITMAP_Assistant_EditorHandler : AlfaExecutable
	{
		// Constructors
		public ITMAP_Assistant_EditorHandler()
		{
		}

		// *** OnEnterView ***
		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			// Each handler in this class reads the fields set in this block. OnGetOperations
			// returns at once while map is still null, so a failure here leaves the operation list
			// empty.
			try
			{
				// A null global is turned into a solution error. The catch at the end records it
				// on the view's error state instead of letting it propagate.
				map = (ITMap)aView.Globals["ITMap"];
				if (map == null)
				{
					throw new AlfaSolutionException(SolTr.Translate("Solution Error: The global variable ITMap is undefined."));
				}

				matrix = (AlfaMatrix)aView.Globals["Matrix"];
				if (matrix == null)
				{
					throw new AlfaSolutionException(SolTr.Translate("Solution Error: The global variable 'Matrix' is undefined."));
				}

				// The retired state name is later used to exclude retired rows from the source
				// queries and from the duplicate queries attached to each creation transaction.
				retiredState = ObjectStateManager.GetRetiredStateName(Cntx);

				// The selected item is captured once, on entry. Later handlers test this snapshot,
				// while several helpers read matrix.SelectedItem directly for its row, column or
				// categories.
				selectedItem = matrix.SelectedItem; 

				// The axis labels default to business process and organization. They switch only
				// when XClass is exactly "Domain" or YClass is exactly "Product". These singular
				// and plural names fill every prompt, label and error message built later.
				xName = SolTr.Translate("Business Process");
				xNamePl = SolTr.Translate("Business Processes");
				if (map.XClass.Equals("Domain"))
				{
					xName = SolTr.Translate("Domain");
					xNamePl = SolTr.Translate("Domains");
				}

				yName = SolTr.Translate("Organization");
				yNamePl = SolTr.Translate("Organizations");
				if (map.YClass.Equals("Product"))
				{
					yName = SolTr.Translate("Market Product");
					yNamePl = SolTr.Translate("Market Products");
				}

				// Clearing these three values means each editor session starts with no remembered
				// operation, no Y selection and the Execute box unticked. XObjects is not cleared
				// here but overwritten below.
				Cntx.ClearValue(aView.BaseReference, "Operation");
				Cntx.ClearValue(aView.BaseReference, "YObjects");
				Cntx.ClearValue(aView.BaseReference, "Perform");

				// Row 0 holds the column headers. Each non-fixed column whose header cell has
				// items contributes its first item's reference. For example, FixedColCount 1 and
				// ColCount 4 scan columns 1 to 3; if column 2's header is empty, two references
				// are collected.
				AlfaRefArray xObjects = new AlfaRefArray();
				for (int col = matrix.FixedColCount; col < matrix.ColCount; col++)
				{
					AlfaMatrixCell cell = matrix.GetCell(0, col);

					if (cell.Items.Count > 0)
					{
						xObjects.Add(cell.Items[0].Reference);
					}
				}

				// Seeding XObjects with every header reference means the first OnGetXObjects call
				// restores this full list as the selection rather than starting empty.
				Cntx.PutValue(aView.BaseReference, "XObjects", xObjects);
			}
			catch (Exception ex)
			{
				// Errors are recorded on the view's error state rather than rethrown; every
				// handler below ends the same way.
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		/// <summary>
		/// Builds the data set for the operations radio list. Each row's Name value is an operation
		/// code string that OnExitView dispatches on, while TranslatedDatum carries the displayed
		/// label. The rows offered depend on the selected item's class, its categories and the map
		/// type.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetOperations(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// Every data refresh of the operation, Y, X and summary controls clears Perform.
				// After any change, OnExitView refuses to run until the Execute box is ticked
				// again.
				Cntx.ClearValue(aView.BaseReference, "Perform");

				if (map == null)
					return;

				AlfaDataSet ds = Cntx.CreateDataSet();
				ds.AddColumn("Name", AlfaValueType.String, false);

				string label = "";
				bool yObjectOperations = false;

				// With no selected item the control receives no data set at all, because this
				// return skips the assignment at the end.
				if (selectedItem == null)
					return;

				string selClassName = Cntx.GetClassName(selectedItem.Reference);
				// A selected Y header of class OrgaUnit or MarketProduct in the BluePrintYObject
				// category offers only code "1". Any other such header sets yObjectOperations so
				// the map-dependent blocks after the switch add their rows. Each business support
				// class offers code "10" plus, outside blueprints, conversion codes.
				switch (selClassName)
				{
					case "OrgaUnit":
					case "MarketProduct":
						if (selectedItem.Categories.Contains("BluePrintYObject"))
						{
							ds.AddEmptyRow();
							label = string.Format(SolTr.Translate("Copy the business supports from the blueprint to {0}."), yNamePl);
							// Code "1" is dispatched to CopyFromBluePrint in OnExitView.
							ds.PutValue(ds.Count - 1, "Name", "1");
							ds[ds.Count - 1][0].TranslatedDatum = label;
						}
						else
						{
							yObjectOperations = true;
						}
						break;

					case "StrategicBusinessSupport":
						string clsName1 = Tr.TranslateMM(Cntx.GetClassCaption(selectedItem.Reference));

						ds.AddEmptyRow();
						if (selectedItem.Categories.Contains("BluePrintBS"))
							label = string.Format(SolTr.Translate("Copy the selected blueprint business support to {0}."), yNamePl);
						else
							label = string.Format(SolTr.Translate("Copy the selected {0} to {1}."), clsName1, yNamePl);
						// Code "10" is dispatched to CreateFromBusinessSupport. Code "8", which
						// creates tactical supports from strategic ones, is added only for a
						// non-blueprint support on an ITMasterMap.
						ds.PutValue(ds.Count - 1, "Name", "10"); 
						ds[ds.Count - 1][0].TranslatedDatum = label;

						if (!selectedItem.Categories.Contains("BluePrintBS") && map is ITMasterMap)
						{
							ds.AddEmptyRow();
							label = string.Format(SolTr.Translate("Create Tactical Business Supports from Strategic Business Supports in {0}."), yNamePl);
							ds.PutValue(ds.Count - 1, "Name", "8");
							ds[ds.Count - 1][0].TranslatedDatum = label;
						}
						break;

					case "TacticalBusinessSupport":
						string clsName2 = Tr.TranslateMM(Cntx.GetClassCaption(selectedItem.Reference));

						// Unlike the strategic case, the conversion code "6" added below depends
						// only on the blueprint category, not on the map type.
						if (selectedItem.Categories.Contains("BluePrintBS"))
							label = string.Format(SolTr.Translate("Copy the selected blueprint business support to {0}."), yNamePl);
						else
							label = string.Format(SolTr.Translate("Copy the selected {0} to {1}."), clsName2, yNamePl);
						ds.AddEmptyRow();
						ds.PutValue(ds.Count - 1, "Name", "10"); 
						ds[ds.Count - 1][0].TranslatedDatum = label;

						if (!selectedItem.Categories.Contains("BluePrintBS"))
						{
							ds.AddEmptyRow();
							label = string.Format(SolTr.Translate("Create Strategic Business Supports from Tactical Business Supports in {0}."), yNamePl);
							ds.PutValue(ds.Count - 1, "Name", "6");
							ds[ds.Count - 1][0].TranslatedDatum = label;
						}
						break;

					case "BusinessSupport":
						// Operational supports offer two conversions: "7" to strategic and "9" to
						// tactical, both only outside blueprints.
						string clsName3 = Tr.TranslateMM(Cntx.GetClassCaption(selectedItem.Reference));

						ds.AddEmptyRow();
						if (selectedItem.Categories.Contains("BluePrintBS"))
							label = string.Format(SolTr.Translate("Copy the selected blueprint business support to {0}."), yNamePl);
						else
							label = string.Format(SolTr.Translate("Copy the selected {0} to {1}."), clsName3, yNamePl);
						ds.PutValue(ds.Count - 1, "Name", "10");
						ds[ds.Count - 1][0].TranslatedDatum = label;

						if (!selectedItem.Categories.Contains("BluePrintBS"))
						{
							ds.AddEmptyRow();
							label = string.Format(SolTr.Translate("Create Strategic Business Supports from Operational Business Supports in {0}."), yNamePl);
							ds.PutValue(ds.Count - 1, "Name", "7");
							ds[ds.Count - 1][0].TranslatedDatum = label;

							ds.AddEmptyRow();
							label = string.Format(SolTr.Translate("Create Tactical Business Supports from Operational Business Supports in {0}."), yNamePl);
							ds.PutValue(ds.Count - 1, "Name", "9");
							ds[ds.Count - 1][0].TranslatedDatum = label;
						}
						break;

					case "SolutionBusinessSupport":
						// Solution supports offer only code "10"; no conversion rows are added for
						// them.
						string clsName4 = Tr.TranslateMM(Cntx.GetClassCaption(selectedItem.Reference));

						ds.AddEmptyRow();
						if (!selectedItem.Categories.Contains("BluePrintBS"))
							label = string.Format(SolTr.Translate("Copy the selected {0} to {1}."), clsName4, yNamePl);
						ds.PutValue(ds.Count - 1, "Name", "10");
						ds[ds.Count - 1][0].TranslatedDatum = label;
						break;

					default:
						break;
				}

				// The Y-object rows are appended in this order. Code "2" needs an ITSolutionMap,
				// "3" needs a master or strategy map, and "4", "5" and conversions "6" to "9" need
				// an ITMasterMap.
				if (yObjectOperations && map is ITSolutionMap)
				{
					ds.AddEmptyRow();
					label = string.Format(SolTr.Translate("Copy the solution business supports from the selected {0} to {1}."), yName, yNamePl);
					ds.PutValue(ds.Count - 1, "Name", "2"); 
					ds[ds.Count - 1][0].TranslatedDatum = label;
				}

				if (yObjectOperations && (map is ITMasterMap || map is ITStrategyMap))
				{
					ds.AddEmptyRow();
					label = string.Format(SolTr.Translate("Copy the strategic business supports from the selected {0} to {1}."), yName, yNamePl);
					ds.PutValue(ds.Count - 1, "Name", "3");
					ds[ds.Count - 1][0].TranslatedDatum = label;
				}

				if (yObjectOperations && map is ITMasterMap)
				{
					ds.AddEmptyRow();
					label = string.Format(SolTr.Translate("Copy the tactical business supports from the selected {0} to {1}."), yName, yNamePl);
					ds.PutValue(ds.Count - 1, "Name", "4"); 
					ds[ds.Count - 1][0].TranslatedDatum = label;

					ds.AddEmptyRow();
					label = string.Format(SolTr.Translate("Copy the operational business supports from the selected {0} to {1}."), yName, yNamePl);
					ds.PutValue(ds.Count - 1, "Name", "5");
					ds[ds.Count - 1][0].TranslatedDatum = label;


					// Each empty row added here is filled at once.
					ds.AddEmptyRow();
					label = string.Format(SolTr.Translate("Create Strategic Business Supports from Tactical Business Supports in {0}."), yNamePl);
					ds.PutValue(ds.Count - 1, "Name", "6");
					ds[ds.Count - 1][0].TranslatedDatum = label;

					ds.AddEmptyRow();
					label = string.Format(SolTr.Translate("Create Strategic Business Supports from Operational Business Supports in {0}."), yNamePl);
					ds.PutValue(ds.Count - 1, "Name", "7"); 
					ds[ds.Count - 1][0].TranslatedDatum = label;

					ds.AddEmptyRow();
					label = string.Format(SolTr.Translate("Create Tactical Business Supports from Strategic Business Supports in {0}."), yNamePl);
					ds.PutValue(ds.Count - 1, "Name", "8");
					ds[ds.Count - 1][0].TranslatedDatum = label;

					ds.AddEmptyRow();
					label = string.Format(SolTr.Translate("Create Tactical Business Supports from Operational Business Supports in {0}."), yNamePl);
					ds.PutValue(ds.Count - 1, "Name", "9");
					ds[ds.Count - 1][0].TranslatedDatum = label;
				}

				// Code "11" deletes strategic supports. On a strategy map it is offered for any
				// non-blueprint Y object.
				if (yObjectOperations && map is ITStrategyMap && !selectedItem.Categories.Contains("BluePrintYObject"))
                {
					ds.AddEmptyRow();
					label = string.Format(SolTr.Translate("Delete All Strategic Business Supports from Selected {0}."), yName);
					ds.PutValue(ds.Count - 1, "Name", "11");
					ds[ds.Count - 1][0].TranslatedDatum = label;
				}

				// On a master map, codes "12" and "13" are always offered for a Y object, after
				// the optional "11".
				if (yObjectOperations && map is ITMasterMap) {
					ITMasterMap mp = (ITMasterMap)map;

					// The strategic delete row is added only when a strategy is set.
					if (!mp.StrategyRef.IsEmpty)
                    {
						ds.AddEmptyRow();
						label = string.Format(SolTr.Translate("Delete All Strategic Business Supports from Selected {0}."), yName);
						ds.PutValue(ds.Count - 1, "Name", "11");
						ds[ds.Count - 1][0].TranslatedDatum = label;
					}

					ds.AddEmptyRow();
					label = string.Format(SolTr.Translate("Delete All Tactical Business Supports from Selected {0}."), yName);
					ds.PutValue(ds.Count - 1, "Name", "12");
					ds[ds.Count - 1][0].TranslatedDatum = label;

					ds.AddEmptyRow();
					label = string.Format(SolTr.Translate("Delete All Operational Business Supports from Selected {0}."), yName);
					ds.PutValue(ds.Count - 1, "Name", "13");
					ds[ds.Count - 1][0].TranslatedDatum = label;
				}
				
				// If an operation code is stored from an earlier refresh, that row is reselected.
				// Otherwise the first row is selected and its code stored, so the first refresh
				// after OnEnterView picks row 0.
				if (ds.Count > 0)
				{
					string lastOp = Cntx.GetStrValue(aView.BaseReference, "Operation");
					if (!string.IsNullOrEmpty(lastOp))
					{
						ds.Select(lastOp, true);
					}
					else
					{
						ds.Select(0, true);
						// The stored value is read from the Name column with the flag false.
						// SetStaticTexts reads the same column with the flag true to show the
						// label.
						Cntx.PutValue(aView.BaseReference, "Operation", ds.GetString(0, "Name", false));
					}
				}

				aCtrl.DataSet = ds;
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		/// <summary>
		/// Builds the Y list from the column-0 row headers and writes the resulting selection back
		/// to YObjects for OnGetFinalText and OnExitView.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetYObjects(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				Cntx.ClearValue(aView.BaseReference, "Perform");

				if (selectedItem == null)
					return;

				string operation = Cntx.GetStrValue(aView.BaseReference, "Operation");

				AlfaDataSet ds = Cntx.CreateDataSet();
				ds.AddColumn("Name", AlfaValueType.String, false);

				// Codes "6" to "9" convert supports. When the selection is itself a support
				// (category "BS"), the target row is fixed to that support's own row header and
				// the control is disabled so it cannot change.
				AlfaStrArray operationsWithBS = new AlfaStrArray("6,7,8,9", ',');

				aCtrl.Enabled = true;

				if (operationsWithBS.Contains(operation) && selectedItem.Categories.Contains("BS"))
				{
					// This reads the row from matrix.SelectedItem rather than from the cached
					// field.
					AlfaMatrixCell cell = matrix.GetCell(matrix.SelectedItem.Row, 0);

					ds.AddEmptyRow();
					ds[ds.Count - 1].Reference = cell.Items[0].Reference;
					ds[ds.Count - 1][0].Set(cell.Items[0].Image);
					ds[ds.Count - 1].IsSelected = true;

					aCtrl.DataSet = ds;
					SetStaticTexts(aView);
					aCtrl.Enabled = false;

					// YObjects is replaced by that single reference, so the conversion runs on
					// exactly one row.
					Cntx.ClearValue(aView.BaseReference, "YObjects");
					Cntx.PutValue(aView.BaseReference, "YObjects", new AlfaRefArray(cell.Items[0].Reference));
				}
				else
				{
					// In every other case each non-fixed row whose header has an item becomes a
					// list row.
					for (int row = matrix.FixedRowCount; row < matrix.RowCount; row++)
					{
						AlfaMatrixCell cell = matrix.GetCell(row, 0);

						if (cell.Items.Count == 0)
							continue;

						// For copy codes "1" to "5", the selected Y object is the source, so it is
						// left out of the targets. For example, selecting organization A with code
						// "3" lists every organization except A.
						if (new AlfaStrArray("1,2,3,4,5", ',').Contains(operation) && selectedItem.Reference.Equals(cell.Items[0].Reference))
							continue;

						ds.AddEmptyRow();
						ds[ds.Count - 1].Reference = cell.Items[0].Reference;
						ds[ds.Count - 1][0].Set(cell.Items[0].Image);
					}

					// On the first visit, with YObjects empty, codes "6" to "9" and "11" to "13"
					// preselect only the selected item, while the copy codes select every listed
					// row. Later visits restore the previous selection.
					AlfaRefArray prevYObjects = Cntx.GetRefArrayValue(aView.BaseReference, "YObjects");

					if (prevYObjects.Count == 0)
					{
						if (new AlfaStrArray("6,7,8,9,11,12,13", ',').Contains(operation))
						{
							ds.Select(selectedItem.Reference, true);
						}
						else
						{
							ds.SelectAll(true);
						}
					}
					else
					{
						ds.Select(prevYObjects, true);
					}

					// The data set's selection becomes the stored YObjects, so later handlers see
					// exactly what the list shows as selected.
					Cntx.PutValue(aView.BaseReference, "YObjects", ds.Selection);

					aCtrl.DataSet = ds;
					SetStaticTexts(aView);
				}
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		/// <summary>
		/// Builds the X list from the row-0 column headers, mirroring OnGetYObjects, and stores the
		/// selection in XObjects.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetXObjects(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				Cntx.ClearValue(aView.BaseReference, "Perform");

				if (selectedItem == null)
					return;

				AlfaDataSet ds = Cntx.CreateDataSet();
				ds.AddColumn("Name", AlfaValueType.String, false);

				string operation = Cntx.GetStrValue(aView.BaseReference, "Operation");

				AlfaStrArray operationsWithBS = new AlfaStrArray("6,7,8,9", ',');

				aCtrl.Enabled = true;

				// For a selected support with a conversion code, only the header of the support's
				// own column is listed, preselected and locked.
				if (operationsWithBS.Contains(operation) && selectedItem.Categories.Contains("BS"))
				{
					AlfaMatrixCell cell = matrix.GetCell(0, matrix.SelectedItem.Column);

					ds.AddEmptyRow();
					ds[ds.Count - 1].Reference = cell.Items[0].Reference;
					ds[ds.Count - 1][0].Set(cell.Items[0].Image);
					ds[ds.Count - 1].IsSelected = true;

					aCtrl.DataSet = ds;
					SetStaticTexts(aView);

					Cntx.ClearValue(aView.BaseReference, "XObjects");
					Cntx.PutValue(aView.BaseReference, "XObjects", new AlfaRefArray(cell.Items[0].Reference));
					aCtrl.Enabled = false;
				}
				else
				{
					for (int col = matrix.FixedColCount; col < matrix.ColCount; col++)
					{
						AlfaMatrixCell cell = matrix.GetCell(0, col);

						if (cell.Items.Count == 0)
							continue;

						AlfaReference xRef = cell.Items[0].Reference;

						// Code "10" started from a blueprint support keeps only the selected
						// item's column. For example, a blueprint support in column 3 leaves a
						// one-row list holding column 3's header.
						if (operation.Equals("10") && matrix.SelectedItem.Categories.Contains("BluePrintBS") && matrix.SelectedItem.Column != col)
							continue;

						ds.AddEmptyRow();
						ds[ds.Count - 1].Reference = xRef;
						ds[ds.Count - 1][0].Set(cell.Items[0].Image);
					}

					// Because OnEnterView seeds XObjects, the first visit normally restores that
					// seeded list. SelectAll applies only when nothing was stored.
					AlfaRefArray prevXObjects = Cntx.GetRefArrayValue(aView.BaseReference, "XObjects");
					if (prevXObjects.Count == 0)
					{
						ds.SelectAll(true);
					}
					else
					{
						ds.Select(prevXObjects, true);
					}

					Cntx.PutValue(aView.BaseReference, "XObjects", ds.Selection);

					aCtrl.DataSet = ds;
					SetStaticTexts(aView);
				}
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		/// <summary>
		/// Writes a summary built from the stored selections. For example, 3 organizations and 5
		/// business processes produce "...executed for 3 Organizations and 5 Business Processes."
		/// </summary>
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetFinalText(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				Cntx.ClearValue(aView.BaseReference, "Perform");

				if (selectedItem == null)
					return;

				SetStaticTexts(aView);

				AlfaRefArray yRows = Cntx.GetRefArrayValue(aView.BaseReference, "YObjects");
				AlfaRefArray xCols = Cntx.GetRefArrayValue(aView.BaseReference, "XObjects");

				// This is the same rule OnExitView enforces with an error; here it is shown as a
				// hint in place of the summary.
				if (yRows.Count == 0 || xCols.Count == 0)
				{
					aCtrl.Data = string.Format(SolTr.Translate("At least one {0} and one {1} must be selected."), yName, xName);
				}
				else
				{
					string line1 = string.Format(SolTr.Translate("The defined action will be executed for {0} {1} and {2} {3}."), yRows.Count, yNamePl, xCols.Count, xNamePl);
					string line2 = SolTr.Translate("To execute the defined action, select Execute Action and close the editor by clicking the OK button.");
					string line3 = SolTr.Translate("Click the Cancel button to exit the editor without executing the action.");
					aCtrl.Data = line1 + "\r\n\r\n" + line2 + "\r\n" + line3;
				}
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		// *** OnExitView ***
		[AlfaMethod("EditorHandler", "OnExitView")]
		public void OnExitView(IAlfaView aView, bool bRes)
		{
			// When bRes is false (the dialog was cancelled), nothing is executed and no checks are
			// made.
			if (bRes == false)
			{
				return;
			}

			try
			{
				// Confirming without Execute ticked raises an error that the catch below records
				// on the view, so no action runs.
				bRes = Cntx.GetBoolValue(aView.BaseReference, "Perform");
				if (bRes == false)
				{
					throw new AlfaSolutionException(SolTr.Translate("To execute the defined action, click the Execute Action checkbox and close the editor by clicking the OK button. To exit the editor without executing the action, close the editor by clicking the Cancel button."));
				}

				AlfaRefArray yRows = Cntx.GetRefArrayValue(aView.BaseReference, "YObjects");
				AlfaRefArray xCols = Cntx.GetRefArrayValue(aView.BaseReference, "XObjects");

				if (yRows.Count == 0 || xCols.Count == 0)
				{
					throw new AlfaSolutionException(string.Format(SolTr.Translate("At least one {0} and one {1} must be selected."), yName, xName));
				}

				// The codes here are the ones OnGetOperations offers. An empty or unknown code
				// falls to default and does nothing. Each helper receives the stored X and Y
				// reference lists.
				string operation = Cntx.GetStrValue(aView.BaseReference, "Operation");
				switch (operation)
				{
					case "1":
						CopyFromBluePrint(xCols, yRows);
						break;
					case "2":
						CopyBusinessSupport("SolutionBusinessSupport", xCols, yRows);
						break;
					case "3":
						CopyBusinessSupport("StrategicBusinessSupport", xCols, yRows);
						break;
					case "4":
						CopyBusinessSupport("TacticalBusinessSupport", xCols, yRows);
						break;
					case "5":
						CopyBusinessSupport("BusinessSupport", xCols, yRows);
						break;
					case "6":
						CreateTypeAFromTypeB("StrategicBusinessSupport", "TacticalBusinessSupport", xCols, yRows);
						break;
					case "7":
						CreateTypeAFromTypeB("StrategicBusinessSupport", "BusinessSupport", xCols, yRows);
						break;
					case "8":
						CreateTypeAFromTypeB("TacticalBusinessSupport", "StrategicBusinessSupport", xCols, yRows);
						break;
					case "9":
						CreateTypeAFromTypeB("TacticalBusinessSupport", "BusinessSupport", xCols, yRows);
						break;
					case "10":
						CreateFromBusinessSupport(xCols, yRows);
						break;
					case "11":
						DeleteAllBusinessSupport("StrategicBusinessSupport", xCols, yRows);
						break;
					case "12":
						DeleteAllBusinessSupport("TacticalBusinessSupport", xCols, yRows);
						break;
					case "13":
						DeleteAllBusinessSupport("BusinessSupport", xCols, yRows);
						break;
					default:
						break;
				}
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		/// <summary>
		/// Copies the selected operation's label into the three operation text controls and a
		/// description of the selected object into the three copy-from text controls. Controls that
		/// are not found are skipped.
		/// </summary>
		private void SetStaticTexts(IAlfaView aView)
		{
			{
				AlfaDataSet ds = aView.GetControlDataSet("rbgOperations");
				if (!AlfaDataSet.IsNullOrEmpty(ds))
				{
					AlfaIntArray selIndexes = ds.SelectedIndexes;
					if (selIndexes.Count > 0)
					{
						// Only the first selected index is used; the flag true reads the label set
						// through TranslatedDatum.
						string currSelection = ds.GetString(selIndexes[0], "Name", true);

						IAlfaControl ctrl = aView.FindControl("stOperation1");
						if (ctrl != null)
						{
							ctrl.Data = SolTr.Translate("Selected Action") + ": " + currSelection;
						}
						ctrl = aView.FindControl("stOperation2");
						if (ctrl != null)
						{
							ctrl.Data = SolTr.Translate("Selected Action") + ": " + currSelection;
						}
						ctrl = aView.FindControl("stOperation3");
						if (ctrl != null)
						{
							ctrl.Data = SolTr.Translate("Selected Action") + ": " + currSelection;
						}
					}
				}
			}

			// The category checks have no else, so a later match overwrites an earlier one. For
			// example, an item in both BluePrintBS and BS shows the class-caption form.
			if (selectedItem != null)
			{
				string yObj = "";
				if (selectedItem.Categories.Contains("BluePrintYObject"))
				{
					yObj = SolTr.Translate("Selected Object: Blueprint");
				}
				if (selectedItem.Categories.Contains("BluePrintBS"))
				{
					yObj = string.Format(SolTr.Translate("Selected Object: Blueprint Business Support {0}"), selectedItem.Image);
				}
				if (selectedItem.Categories.Contains("YObject"))
				{
					yObj = string.Format(SolTr.Translate("Selected Object: {0} {1}"), yName, selectedItem.Image);
				}
				if (selectedItem.Categories.Contains("BS"))
				{
					string className = Tr.TranslateMM(Cntx.GetClassCaption(selectedItem.Reference));

					yObj = string.Format(SolTr.Translate("Selected Object: {0} {1}"), className, selectedItem.Image);
				}

				IAlfaControl ctrl = aView.FindControl("stCopyFrom1");
				if (ctrl != null)
				{
					ctrl.Data = yObj;
				}
				ctrl = aView.FindControl("stCopyFrom2");
				if (ctrl != null)
				{
					ctrl.Data = yObj;
				}
				ctrl = aView.FindControl("stCopyFrom3");
				if (ctrl != null)
				{
					ctrl.Data = yObj;
				}
			}
		}

		/// <summary>
		/// The blueprint row is selectedItem's row. Every item in that row's cells under a selected
		/// column is copied to every selected Y row whose cell at that column lacks an equal
		/// support.
		/// </summary>
		private void CopyFromBluePrint(AlfaRefArray xRefs, AlfaRefArray yRefs)
		{
			Hashtable items = CreateMatrixItemsHash();
			int blueprintRow = selectedItem.Row;

			for (int blueprintCol = matrix.FixedColCount; blueprintCol < matrix.ColCount; blueprintCol++)
			{
				AlfaReference xRef = GetMatrixColReference(blueprintCol);
				if (!xRefs.Contains(xRef))
					continue;

				AlfaMatrixCell cell = matrix.GetCell(blueprintRow, blueprintCol);
				if (cell.Items.Count == 0)
					continue;

				for (int idx = 0; idx < cell.Items.Count; idx++)
				{
					AlfaReference ref1 = cell.Items[idx].Reference, ref2 = cell.Items[idx].Reference1;

					// The key format, class id plus "_" plus Reference1, matches the entries built
					// by CreateMatrixItemsHash, so equal class and object mean equal support.
					string sRef2 = ref1.ClassId + "_" + ref2;

					for (int yRow = matrix.FixedRowCount; yRow < matrix.RowCount; yRow++)
					{
						AlfaReference yRef = GetMatrixRowReference(yRow);
						// The hash is updated by each successful copy, so later iterations in this
						// same run also skip cells that have just been filled.
						if (!yRefs.Contains(yRef) || CellContainsBusinessSupport(items, xRef, yRef, sRef2))
							continue;

						string className = Cntx.GetClassName(ref1);
						CreateBusinessSupportAsCopy(items, className, ref1, xRef, yRef);
					}
				}
			}
		}

		/// <summary>
		/// Queries the non-retired supports of the given class that lie on the selected Y object
		/// and in the selected X columns. Each is copied to every other selected Y object in the
		/// same column.
		/// </summary>
		private void CopyBusinessSupport(string aBSClassName, AlfaRefArray xRefs, AlfaRefArray yRefs)
		{
			Hashtable items = CreateMatrixItemsHash();

			AlfaClass bsClass = Cntx.FindClassByName(aBSClassName);

			// For codes "2" to "5" the selected matrix item is a Y header, so its reference is the
			// source row.
			AlfaReference selectedY = matrix.SelectedItem.Reference;

			string bsQuery = @"SELECT BS.REFSTR BSREF, BS.OBJECT Object, BS.XOBJECT XObject, BS.YOBJECT YObject FROM {0} BS WHERE BS.YOBJECT = '{1}' AND BS.OBJECTSTATE <> '{2}' AND BS.XOBJECT IN {3}";
			bsQuery = string.Format(bsQuery, bsClass.DBTableName,
				selectedY,
				retiredState,
				xRefs.ToString_NativeSql());
			// Strategic supports are limited to the map's strategy; the master-map check runs
			// second, so it wins on a map that passes both checks. Tactical supports are limited
			// to the master plan and solution supports to the project. Operational supports get no
			// extra filter. On a non-matching map type, the filter compares with the empty
			// reference.
			switch (aBSClassName)
			{
				case "StrategicBusinessSupport":
					AlfaReference sRef = AlfaReference.Empty;
					if (map is ITStrategyMap)
					{
						sRef = ((ITStrategyMap)map).BaseStrategyRef;
					}
					if (map is ITMasterMap)
					{
						sRef = ((ITMasterMap)map).StrategyRef;
					}
					bsQuery += string.Format(" AND ITSTRATEGY = '{0}'", sRef);
					break;
				case "TacticalBusinessSupport":
					AlfaReference mpRef = AlfaReference.Empty;
					if (map is ITMasterMap)
					{
						mpRef = ((ITMasterMap)map).BasePlanRef;
					}
					bsQuery += string.Format(" AND ITMASTERPLAN = '{0}'", mpRef);
					break;
				case "SolutionBusinessSupport":
					AlfaReference pRef = AlfaReference.Empty;
					if (map is ITSolutionMap)
                    {
						pRef = ((ITSolutionMap)map).BaseProjectRef;
					}
					bsQuery += string.Format(" AND PROJECT = '{0}'", pRef);
					break;
			}
			
			AlfaDataSet selBSs = Cntx.ModelSource.GetDataSetSql(bsQuery);
			selBSs.SetRowReferenceFromColumn("BSREF");
			selBSs.RemoveColumn("BSTREF");

			// When the query returns no rows, nothing is copied.
			if (AlfaDataSet.IsNullOrEmpty(selBSs))
			{
				return;
			}

			for (int row = 0; row < selBSs.Count; row++)
			{
				AlfaReference xRef = selBSs.GetReference(row, "XObject"), 
					ref1 = selBSs.GetReference(row, "Object");

				// The duplicate key uses the queried class id and the support's Object value,
				// matching CreateMatrixItemsHash entries.
				string sRef2 = bsClass.Id + "_" + ref1;
				
				for (int idx = 0; idx < yRefs.Count; idx++)
				{
					AlfaReference yRef = yRefs[idx];
					// The source row itself is never a target, even if it remains in yRefs.
					if (yRef.Equals(selectedY) || CellContainsBusinessSupport(items, xRef, yRef, sRef2))
						continue;

					CreateBusinessSupportAsCopy(items, aBSClassName, selBSs[row].Reference, xRef, yRef);
				}
			}
		}

		/// <summary>
		/// Runs one query per selected Y object for non-retired source-class supports in the
		/// selected X columns, scoped like CopyBusinessSupport for strategic and tactical sources.
		/// Each match becomes a new target-class support in the same cell.
		/// </summary>
		private void CreateTypeAFromTypeB(string aTargetClassName, string aSrcClassName, AlfaRefArray xRefs, AlfaRefArray yRefs)
		{
			Hashtable items = CreateMatrixItemsHash();

			AlfaClass srcCls = Cntx.FindClassByName(aSrcClassName);
			AlfaClass tarCls = Cntx.FindClassByName(aTargetClassName);

			for (int idy = 0; idy < yRefs.Count; idy++)
			{
				string bsQuery = @"SELECT BS.REFSTR BSREF, BS.OBJECT Object, BS.XOBJECT XObject, BS.YOBJECT YObject FROM {0} BS WHERE BS.YOBJECT = '{1}' AND BS.OBJECTSTATE <> '{2}' AND BS.XOBJECT IN {3}";
				bsQuery = string.Format(bsQuery, srcCls.DBTableName,
					yRefs[idy],
					retiredState,
					xRefs.ToString_NativeSql());

				switch (aSrcClassName)
				{
					case "StrategicBusinessSupport":
						AlfaReference sRef = AlfaReference.Empty;
						if (map is ITStrategyMap)
						{
							sRef = ((ITStrategyMap)map).BaseStrategyRef;
						}
						if (map is ITMasterMap)
						{
							sRef = ((ITMasterMap)map).StrategyRef;
						}
						bsQuery += string.Format(" AND ITSTRATEGY = '{0}'", sRef);
						break;
					case "TacticalBusinessSupport":
						AlfaReference mpRef = AlfaReference.Empty;
						if (map is ITMasterMap)
                        {
							mpRef = ((ITMasterMap)map).BasePlanRef;
						}
						bsQuery += string.Format(" AND ITMASTERPLAN = '{0}'", mpRef);
						break;
				}

				AlfaDataSet selBSs = Cntx.ModelSource.GetDataSetSql(bsQuery);
				selBSs.SetRowReferenceFromColumn("BSREF");
				selBSs.RemoveColumn("BSTREF");

				if (AlfaDataSet.IsNullOrEmpty(selBSs))
				{
					continue;
				}

                for (int row = 0; row < selBSs.Count; row++)
                {
					// When a support is selected, only that support is converted. When a Y header
					// is selected, every support found is converted.
					if (matrix.SelectedItem.Categories.Contains("BS") && !selBSs[row].Reference.Equals(matrix.SelectedItem.Reference))
						continue;

					AlfaReference xRef = selBSs.GetReference(row, "XObject"),
						ref1 = selBSs.GetReference(row, "Object");

					// The duplicate check uses the target class id. For example, converting a
					// tactical support for object O skips the cell if a strategic support for O
					// already sits there.
					string sRef2 = tarCls.Id + "_" + ref1;
					if (CellContainsBusinessSupport(items, xRef, yRefs[idy], sRef2))
						continue;

					CreateBusinessSupportAsCopy(items, aTargetClassName, selBSs[row].Reference, xRef, yRefs[idy]);
				}
			}
		}

		/// <summary>
		/// Copies the selected support into every combination of selected X and Y. For example, 2
		/// columns and 3 rows give up to 6 copies, minus cells that already hold an equal support.
		/// </summary>
		private void CreateFromBusinessSupport(AlfaRefArray xRefs, AlfaRefArray yRefs)
		{
			Hashtable items = CreateMatrixItemsHash();

			AlfaInstance selBSIns = Cntx.GetInstance(matrix.SelectedItem.Reference);
			if (selBSIns == null)
				return;

			AlfaReference selRefObj = Cntx.GetRefValue(selBSIns, "Object");

			// A blueprint support becomes the map's own class: a solution map gives
			// SolutionBusinessSupport, a strategy map gives StrategicBusinessSupport, and a master
			// map keeps the original class. Non-blueprint supports always keep their class.
			AlfaClass selTypeCls = selBSIns.Class, copyCls = selTypeCls;
			if (matrix.SelectedItem.Categories.Contains("BluePrintBS"))
            {
				if (map is ITSolutionMap)
                {
					copyCls = Cntx.FindClassByName("SolutionBusinessSupport");
                }
				if (map is ITStrategyMap)
                {
					copyCls = Cntx.FindClassByName("StrategicBusinessSupport");
				}
				if (map is ITMasterMap)
                {
					copyCls = selTypeCls;
				}
            }
            else
            {
				copyCls = selTypeCls;
            }

			// The key is built once because every copy carries the same class and object.
			string sRef2 = copyCls.Id + "_" + selRefObj;

			for (int idx = 0; idx < xRefs.Count; idx++)
			{
				AlfaReference xRef = xRefs[idx];
				for (int idy = 0; idy < yRefs.Count; idy++)
				{
					AlfaReference yRef = yRefs[idy];
					if (CellContainsBusinessSupport(items, xRef, yRef, sRef2))
						continue;

					CreateBusinessSupportAsCopy(items, copyCls.Name, selBSIns.Reference, xRef, yRef);
				}
			}
		}

		/// <summary>
		/// Deletes every support of the class whose X and Y are both in the selected lists. This
		/// runs as one native SQL statement per call, not through instances or the creation
		/// transaction.
		/// </summary>
		private void DeleteAllBusinessSupport(string aClassName, AlfaRefArray xRefs, AlfaRefArray yRefs)
		{
			if (aClassName.Equals("StrategicBusinessSupport"))
			{
				AlfaReference sRef = AlfaReference.Empty;
				if (map is ITMasterMap)
				{
					sRef = ((ITMasterMap)map).StrategyRef;
				}
				if (map is ITStrategyMap)
				{
					sRef = ((ITStrategyMap)map).BaseStrategyRef;
				}
				string delStr = string.Format("DELETE FROM STRATEGICBUSINESSSUPPORT WHERE XOBJECT IN {0} AND YOBJECT IN {1} AND ITSTRATEGY = '{2}'",
					xRefs.ToString_NativeSql(), yRefs.ToString_NativeSql(), sRef);

				Cntx.ModelSource.ExecuteNativeSqlDirect(delStr, true);
			}
			else if (aClassName.Equals("TacticalBusinessSupport"))
			{
				// The cast to ITMasterMap matches the offer rule: code "12" is added only on
				// master maps.
				AlfaReference mpRef = ((ITMasterMap)map).BasePlanRef;
				string delStr = string.Format("DELETE FROM TACTICALBUSINESSSUPPORT WHERE XOBJECT IN {0} AND YOBJECT IN {1} AND ITMASTERPLAN = '{2}'",
					xRefs.ToString_NativeSql(), yRefs.ToString_NativeSql(), mpRef);

				Cntx.ModelSource.ExecuteNativeSqlDirect(delStr, true);
			}
			else if (aClassName.Equals("BusinessSupport"))
			{
				// Operational deletes have no scope filter, so every operational support at the
				// selected X and Y pairs is removed.
				string delStr = string.Format("DELETE FROM BUSINESSSUPPORT WHERE XOBJECT IN {0} AND YOBJECT IN {1}",
					xRefs.ToString_NativeSql(), yRefs.ToString_NativeSql());

				Cntx.ModelSource.ExecuteNativeSqlDirect(delStr, true);
			}
			else if (aClassName.Equals("SolutionSupport"))
			{
				AlfaReference sRef = ((ITSolutionMap)map).BaseProjectRef;
				string delStr = string.Format("DELETE FROM SOLUTIONBUSINESSSUPPORT WHERE XOBJECT IN {0} AND YOBJECT IN {1} AND PROJECT = '{2}'",
					xRefs.ToString_NativeSql(), yRefs.ToString_NativeSql(), sRef);

				Cntx.ModelSource.ExecuteNativeSqlDirect(delStr, true);
			}
		}

		/// <summary>
		/// Indexes the current matrix contents. The key is Reference2 plus "_" plus Reference3, and
		/// each value is a list of class id plus "_" plus Reference1. For example, an item with
		/// Reference2 X1, Reference3 Y1, class id C and Reference1 O adds "C_O" under "X1_Y1".
		/// </summary>
		private Hashtable CreateMatrixItemsHash()
		{
			Hashtable items = new Hashtable();
			for (int row = matrix.FixedRowCount; row < matrix.RowCount; row++)
			{
				for (int col = matrix.FixedColCount; col < matrix.ColCount; col++)
				{
					AlfaMatrixCell cell = matrix.GetCell(row, col);
					for (int idx = 0; idx < cell.Items.Count; idx++)
					{
						AlfaMatrixItem mItem = cell.Items[idx];

						string ykey = mItem.Reference2 + "_" + mItem.Reference3;

						AlfaStrArray mItemStr = (AlfaStrArray)items[ykey];
						if (mItemStr == null)
						{
							mItemStr = new AlfaStrArray();
							items[ykey] = mItemStr;
						}

						string strItem = mItem.Reference.ClassId + "_" + mItem.Reference1;

						mItemStr.Adjoin(strItem);
					}
				}
			}
			return items;
		}

		private bool CellContainsBusinessSupport(Hashtable aHash, AlfaReference xRef, AlfaReference yRef, string aVal)
		{
			// The lookup key is built as xRef then yRef, so it relies on Reference2 and Reference3
			// holding the X and Y references in that order.
			string xKey = xRef + "_" + yRef;
			AlfaStrArray bss = (AlfaStrArray)aHash[xKey];
			// This returns true only when the cell key exists and its list holds the exact string.
			if (bss != null && bss.Contains(aVal))
				return true;

			return false;
		}

		private AlfaReference GetMatrixColReference(int aCol)
		{
			// Row 0 holds column headers; a header cell without items yields the empty reference.
			AlfaMatrixCell cell = matrix.GetCell(0, aCol);
			if (cell.Items.Count == 0)
				return AlfaReference.Empty;

			return cell.Items[0].Reference;
		}

		private AlfaReference GetMatrixRowReference(int aRow)
		{
			// Column 0 holds row headers, read the same way as GetMatrixColReference reads column
			// headers.
			AlfaMatrixCell cell = matrix.GetCell(aRow, 0);
			if (cell.Items.Count == 0)
				return AlfaReference.Empty;

			return cell.Items[0].Reference;
		}

		/// <summary>
		/// Creates a new support of aClassName at the given X and Y, copying data from fromBS
		/// inside its own transaction, then records it in the hash. It returns null, creating
		/// nothing, when the source instance or its object is missing.
		/// </summary>
		private AlfaInstance CreateBusinessSupportAsCopy(Hashtable aHash, string aClassName, AlfaReference fromBS, AlfaReference xRef, AlfaReference yRef)
		{
			AlfaInstance oldBSIns = Cntx.GetInstance(fromBS);
			if (oldBSIns == null)
			{
				return null;
			}

			AlfaReference objRef = Cntx.GetRefValue(oldBSIns, "Object");
			if (objRef.IsEmpty)
			{
				return null;
			}
			string tgtCls = Cntx.GetClassName(objRef);
			// A strategic support whose object is an Application points to the application's
			// ICTObject instead; if that value is empty, nothing is created.
			if (aClassName.Equals("StrategicBusinessSupport") && tgtCls.Equals("Application"))
            {
				objRef = Cntx.GetRefValue(objRef, "ICTObject");
				if (objRef.IsEmpty)
				{
					return null;
				}
			}

			// Every aspect of the source must be among the target cell's aspects, or the whole
			// operation stops with an error. Copies already committed by earlier calls remain,
			// since each call has its own transaction.
			AlfaRefArray bsAspects = Cntx.GetRefArrayValue(oldBSIns, "Aspects");
			if (bsAspects.Count > 0)
			{
				AlfaRefArray aspects = ITMap.GetCellAspects(Cntx, xRef, yRef);
				if (bsAspects.Difference(aspects).Count != 0)
				{
					throw new AlfaSolutionException(SolTr.Translate("The copy operation cannot be performed due to conflicts in the definition of operational aspects."));
				}
			}

			ArtifactManager mngr = SolutionFactory.CreateArtifactManager(Cntx);

			AlfaInstance newBSIns = null;

			// commit becomes true only after the last step succeeds, so any exception ends the
			// transaction with false and then propagates. If EndTransaction itself throws, commit
			// is set false and that exception is swallowed.
			Cntx.StartTransaction();
			bool commit = false;
			try
			{
				newBSIns = Cntx.CreateInstance(aClassName);
				newBSIns.PutValue("Object", objRef);
				newBSIns.PutValue("XObject", xRef);
				newBSIns.PutValue("YObject", yRef);

				Cntx.ModelSource.CopyInstance(oldBSIns, newBSIns, "StartDate,EndDate,ObjectState,Relevance,Aspects");

				// tgtRef carries the map scope (plan, strategy or project) and is reused in the
				// duplicate query below. The tactical branch casts to ITMasterMap, matching where
				// tactical codes are offered.
				AlfaReference tgtRef = AlfaReference.Empty;
				if (aClassName.Equals("TacticalBusinessSupport"))
				{
					tgtRef = ((ITMasterMap)map).BasePlanRef;
					newBSIns.PutValue("ITMasterPlan", tgtRef);
				}
				if (aClassName.Equals("StrategicBusinessSupport"))
				{
					if (map is ITMasterMap)
					{
						tgtRef = ((ITMasterMap)map).StrategyRef;
						newBSIns.PutValue("ITStrategy", tgtRef);
					}
					if (map is ITStrategyMap)
					{
						tgtRef = ((ITStrategyMap)map).BaseStrategyRef;
						newBSIns.PutValue("ITStrategy", tgtRef);
					}
				}
				if (aClassName.Equals("SolutionBusinessSupport") && map is ITSolutionMap)
				{
					tgtRef = ((ITSolutionMap)map).BaseProjectRef;
					newBSIns.PutValue("Project", tgtRef);
				}

				mngr.CopyArtifactProperties(oldBSIns, newBSIns, false);

				BusinessSupportManager.CopyLifecycle(Cntx, oldBSIns, newBSIns);
				BusinessSupportManager.CopyBusinessServices(Cntx, oldBSIns, newBSIns);

				AlfaMemTransaction trans = Cntx.ModelSource.GetActiveTransaction();
				AlfaTACondition trCond = new AlfaTACondition();

				// Each class gets a query matching a support of that class with the same X, Y,
				// object and scope, excluding retired ones for tactical and operational. It is
				// added to the active transaction as a precondition with result type Negative.
				// Strategic copies also lose the dates copied earlier.
				if (aClassName.Equals("StrategicBusinessSupport"))
				{
					trCond.Query = string.Format("BRIRITOR_QUERY_500 FIND StrategicBusinessSupport AS BS WHERE (AND BS.XObject = '{0}' BS.YObject = '{1}' BS.Object = '{2}' BS.ITStrategy = '{3}')", xRef, yRef, objRef, tgtRef);
					newBSIns.ClearValue("StartDate", false);
					newBSIns.ClearValue("EndDate", false);
				}

				if (aClassName.Equals("TacticalBusinessSupport"))
				{
					trCond.Query = string.Format("BRIRITOR_QUERY_500 FIND TacticalBusinessSupport AS BS WHERE (AND BS.XObject = '{0}' BS.YObject = '{1}' BS.Object = '{2}' BS.ObjectState NOT LIKE '{3}' BS.ITMasterPlan = '{4}')", xRef, yRef, objRef, retiredState, tgtRef);

					// A tactical support created from another class takes its dates from the
					// referenced object rather than from the source support.
					if (!oldBSIns.Class.Name.Equals("TacticalBusinessSupport"))
					{
						DateTime StartDate = Cntx.GetDateTimeValue(objRef, "StartDate");
						DateTime EndDate = Cntx.GetDateTimeValue(objRef, "EndDate");

						newBSIns.PutValue("StartDate", StartDate);
						newBSIns.PutValue("EndDate", EndDate);
					}
				}

				if (aClassName.Equals("BusinessSupport"))
				{
					trCond.Query = string.Format("BRIRITOR_QUERY_500 FIND BusinessSupport AS BS WHERE (AND BS.XObject = '{0}' BS.YObject = '{1}' BS.Object = '{2}' BS.ObjectState NOT LIKE '{3}')", xRef, yRef, objRef, retiredState);
				}

				if (aClassName.Equals("SolutionBusinessSupport"))
				{
					trCond.Query = string.Format("BRIRITOR_QUERY_500 FIND SolutionBusinessSupport AS BS WHERE (AND BS.XObject = '{0}' BS.YObject = '{1}' BS.Object = '{2}' BS.Project = '{3}')", xRef, yRef, objRef, tgtRef);
				}

				trCond.ResultType = AlfaRuleResultType.Negative;
				trans.AddPreCondition(trCond);

				commit = true;
			}
            finally
            {
                try
                {
					Cntx.EndTransaction(commit);
				}
                catch
                {
					commit = false;
                }
            }

			// The hash is updated only after a successful commit, so later iterations skip this
			// cell and class-object pair.
			if (commit == true)
            {
				string xKey = xRef + "_" + yRef;
				string cellVal = newBSIns.Class.Id + "_" + objRef;
				AlfaStrArray bss = (AlfaStrArray)aHash[xKey];
				if (bss == null)
				{
					bss = new AlfaStrArray();
					aHash[xKey] = bss;
				}
				bss.Adjoin(cellVal);
			}
			return newBSIns;
		}

		/// <summary>
		/// These fields carry state from OnEnterView to the other handlers for the life of this
		/// instance. The label defaults are replaced with translated text in OnEnterView.
		/// </summary>
		ITMap map = null;
		PrideRen.AlfaMatrix matrix = null;
		PrideRen.AlfaMatrixItem selectedItem = null;
		private string yName = "Organization";
		private string yNamePl = "Organizations";
		private string xName = "Business Process";
		private string xNamePl = "Business Processes";
		/// <summary>
		/// This default is overwritten in OnEnterView with the name returned by ObjectStateManager.
		/// </summary>
		private string retiredState = "Retired";
	}
}
