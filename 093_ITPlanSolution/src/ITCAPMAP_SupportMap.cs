/*
 * Builds an editable tree grid of IT capabilities and their technologies, with one boolean column
 * for each pair of shown location and usage type, and marks the cells where a capability usage
 * exists. OnGetData reads the context settings into the fields, builds the columns, reads the
 * capability tree, drops or grays disabled capabilities, fills usage cells from a lookup table,
 * and caches the finished data set in curDataSet. Later calls reuse that cache until an action
 * sets curDataSet to null or a search is requested. Cell clicks create usage instances, delete and
 * edit events check location edit rights, and the executed actions rewrite the DisabledCaps list
 * on the base object.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;

using QuanoLix;
using PrideRen;
using AlfaCore;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class ITCAPMAP_SupportMap : ITCAP_Map
	{
		/// <summary>
		/// Column index of the first location/type column, which is the column count after the
		/// fixed columns are added.
		/// </summary>
		protected int iStartCol;
		/// <summary>
		/// Usage type codes (0, 1, 2) chosen in the context. Their order sets the column order
		/// inside each location group.
		/// </summary>
		protected AlfaIntArray types = new AlfaIntArray();
		/// <summary>
		/// Location filter read from the context. When it is empty, every location of the base
		/// object is shown.
		/// </summary>
		protected AlfaRefArray cntxLocs = new AlfaRefArray();
		/// <summary>
		/// References stored in the base object's DisabledCaps list. These rows are grayed, or
		/// removed when disabled capabilities are hidden.
		/// </summary>
		protected AlfaRefArray hiddenCaps = new AlfaRefArray();
		/// <summary>
		/// Shown locations, in the row order of the location data set, which is also the order of
		/// the column groups.
		/// </summary>
		protected AlfaRefArray locationRefs = new AlfaRefArray();
		/// <summary>
		/// Usage references keyed by "capability_technology_location_type" strings. It is filled
		/// just before CreateDataSetUsage and cleared right after it.
		/// </summary>
		protected Hashtable locationUsage = new Hashtable();

		public ITCAPMAP_SupportMap() : base()
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				// Prepare the PO Data
				((PageableDataSetBasedPO)anObject).DataSet = null;
				anObject.CaptionBarString = "";

				// Read Cntx
				bool bDoSearch = ReadContextSettings(anObject);
				// ReadContextSettings resets DoSearch to false, so a requested search forces one
				// rebuild and later calls reuse the cache again.
				if (curDataSet != null && !bDoSearch)
				{
					// No changes have been made, reuse existing dataset
					((PageableDataSetBasedPO)anObject).DataSet = curDataSet;
					return;
				}

				// Read PO's
				SetButtons(anObject);

				// Create the DataSet
				AlfaCore.AlfaDataSet ds = Cntx.CreateDataSet();
				ds.IsTree = true;
				ds.TreeInfoType = DSTreeInfoType.RowId;
				ds.Info = new AlfaCore.AlfaDataSetInfo();
				ds.Info.AllowCellSelection = true;
				ds.Info.Layout = AlfaCore.AlfaDataSetLayout.HL;
				// Freezes the four columns added below: capability, technology, start date and end
				// date.
				ds.Info.FixedColCount = 4;

				AlfaDataSetColInfo ci = ds.Info.CreateColInfo("", -1);

				ds.AddColumn("Capability", AlfaValueType.String);
				ci.CreateColInfo(SolTr.Translate("IT Capability"), ds.GetColIndex("Capability"), 40).IsTreeColumn = true;
				ds.AddColumn("Technology", AlfaValueType.String);
				ci.CreateColInfo(SolTr.Translate("Technology"), ds.GetColIndex("Technology"), 40).IsTreeColumn = false;
				ds.AddColumn("StartDate", AlfaValueType.DateTime);
				ci.CreateColInfo(SolTr.Translate("Start Date"), ds.GetColIndex("StartDate"), 10).IsTreeColumn = false;
				ds.AddColumn("EndDate", AlfaValueType.DateTime);
				ci.CreateColInfo(SolTr.Translate("End Date"), ds.GetColIndex("EndDate"), 10).IsTreeColumn = false;

				// Locations
				locationRefs = Cntx.GetRefArrayValue(anObject.BaseReference, "Locations");
				// Removes duplicate location references here, before they become lookup table keys
				// in CreateDataSetUsage.
				locationRefs.RemoveDuplications();

				// Walks backwards so that RemoveAt does not shift entries that have not been
				// checked yet.
				if (cntxLocs.Count != 0)
				{
					// Location filter
					for (int i = locationRefs.Count - 1; i >= 0; i--)
					{
						if (!cntxLocs.Contains(locationRefs[i]))
						{
							locationRefs.RemoveAt(i);
						}
					}
				}

				AlfaCore.AlfaDataSet dsLoc = Cntx.GetDataSet(locationRefs, "Name", "");
				// Takes the references back from the data set so that column order and usage
				// lookups follow the same location order.
				locationRefs = dsLoc.GetRowsReferences();

				int iCol = ds.Columns.Count;
				iStartCol = iCol;

				for (int i = 0; i < dsLoc.Count; i++)
				{
					string sLoc = dsLoc.GetString(i, "Name");
					ci = ds.Info.CreateColInfo(sLoc, -1);

					// One column per usage type under each location header. For example, 3
					// locations and 2 types give 6 boolean columns, indexes 4 to 9, with iStartCol
					// = 4.
					for (int j = 0; j < types.Count; j++)
					{
						string sType = GetTypeName(types[j]);
						// Column name is the location reference, then "_", then the type code.
						// OnClickHotSpot splits the name on '_' to get these two values back.
						ds.AddColumn(dsLoc[i].Reference.ToString() + "_" + types[j].ToString(), AlfaValueType.Boolean);
						ci.CreateColInfo(sType, iCol++, 8).IsTreeColumn = false;
					}
				}

				// Capabilities
				bool bShowDisabledCaps = Cntx.GetBoolValue(anObject.ContextReference, "ShowDisabledCaps");
				// Warns in the caption bar that rows are being dropped below, because disabled
				// capabilities are hidden.
				if (!bShowDisabledCaps && hiddenCaps.Count > 0)
				{
					anObject.CaptionBarString = SolTr.Translate("Some IT capabilities may be hidden in this report. Select the options in the View menu to display hidden IT capabilities.");
				}

				ITCapabilityManager manager = new ITCapabilityManager(Cntx);
				ITCapabilityArray capabilityTree = manager.ReadCapabilityTree();

				this.maxTreeLevel = 1;
				for (int x = 0; x < capabilityTree.Count; x++)
				{
					ITCapability cap = capabilityTree[x];
					AlfaDataSetRow ri = ds.AddEmptyRow(cap.Reference);
					ds.PutValue(ds.Count - 1, "Capability", cap.Name);
					CreateCapabilitySubRows(cap, ds, ri);

					// Grays the new row and its subtree before the hidden-row filter, so hidden
					// rows that stay visible show as gray.
					SetRowInfo(ri);

					// Fiter disabled rows
					if (!bShowDisabledCaps && hiddenCaps.Count > 0 && !RemoveDisabledRows(ri))
					{
						ds.Rows.RemoveAt(ds.Count - 1);
					}
				}

				// CreateDataSetUsage reads locationUsage, so the table must be loaded first. It is
				// cleared afterwards to free it.
				locationUsage = manager.ReadLocationUsage(locationRefs, types);
				CreateDataSetUsage(ds, locationRefs);
				locationUsage.Clear();

				// Prepare report mode
				if (Cntx.GetBoolValue(anObject.ContextReference, "ReportMode"))
				{
					// Runs after CreateDataSetUsage because it prunes rows by the Tag values that
					// CreateDataSetUsage sets.
					CreateReportDataSet(ds);
				}

				ds.Info.TreeLevel = maxTreeLevel + 2;
				curDataSet = ds;
				((PageableDataSetBasedPO)anObject).DataSet = ds;

				// searchStr was set by ReadContextSettings. An empty string means no search.
				if (searchStr != "")
				{
					SetToSearchString(anObject, curDataSet, searchStr);
				}
			}
			catch (System.Exception aErr)
			{
				anObject.ErrorState.Set(aErr, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnClickHotSpot")]
		public void OnClickHotSpot(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				int iRow = anInfo.Row;
				int iCol = anInfo.Column;

				// A usage cell sits on a technology row, and that row's parent is the capability.
				AlfaReference tech = ((PageableDataSetBasedPO)anObject).DataSet[iRow].Reference;
				AlfaReference cap = ((PageableDataSetBasedPO)anObject).DataSet[iRow].Parent.Reference;

				// Splits a column name of the form "location_type" to recover the location
				// reference (arr[0]) and the type code (arr[1]).
				AlfaStrArray arr = new AlfaStrArray(((PageableDataSetBasedPO)anObject).DataSet.Columns[iCol], '_');
				AlfaReference location = new AlfaReference(arr[0]);
				int type = int.Parse(arr[1]);

				AlfaDataSetCellInfo ci = ((PageableDataSetBasedPO)anObject).DataSet.GetCellInfo(iRow, iCol);
				// Cells without cell info are not usage cells, so the click is ignored.
				if (ci == null)
				{
					return;
				}

				// The cell already holds a usage, so no second instance is created.
				if (ci.Reference != null)
				{
					return;
				}

				// Create an new ITCapUsage
				Cntx.StartTransaction();
				// bOk turns true only after every step succeeds, and EndTransaction receives it in
				// the finally block, including when an exception is thrown.
				bool bOk = false;
				try
				{
					AlfaCore.AlfaInstance capUsage = Cntx.CreateInstance("ITCapUsage");
					capUsage.PutValue("Capability", cap);
					capUsage.PutValue("Technology", tech);
					capUsage.PutValue("Location", location);
					capUsage.PutValue("Type", type);

					((PageableDataSetBasedPO)anObject).DataSet[iRow][iCol].Set(true);
					// Stores the new usage on the cell and colors the cell by type, so the grid
					// shows the change without a rebuild.
					ci.Reference = capUsage.Reference;
					ci.BgColor = GetTypeColor(type);
					bOk = true;
				}
				finally
				{
					Cntx.EndTransaction(bOk);
				}
			}
			#region Catch
			catch (System.Exception aErr)
			{
				anObject.ErrorState.Set(aErr, AppError.Error);
			}
			#endregion
		}

		[AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
		public void OnDeleteInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// anInfo.Reference is the usage being deleted. Its Location decides whether the
				// user may change it.
				AlfaReference reference = Cntx.GetRefValue(anInfo.Reference, "Location");
				if (!Cntx.RightsManager.HasEditRights(reference))
				{
					// The exception is caught below and reported through the object's error state,
					// so the cell is left as it is.
					throw new AlfaSolutionException(SolTr.Translate("You do not have the access permissions required to change information in this location."));
				}

				int iRow = anInfo.Row;
				int iCol = anInfo.Column;

				AlfaDataSetCellInfo ci = ((PageableDataSetBasedPO)anObject).DataSet.GetCellInfo(iRow, iCol);
				if (ci == null)
				{
					return;
				}

				// Resets the cell to the empty look: no usage reference, the default color and an
				// unchecked value.
				ci.Reference = null;
				ci.BgColor = GetTypeColor(-1);

				((PageableDataSetBasedPO)anObject).DataSet[iRow][iCol].Set(false);
			}
			#region Catch
			catch (System.Exception aErr)
			{
				anObject.ErrorState.Set(aErr, AppError.Error);
			}
			#endregion
		}

		[AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
		public void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Performs the same location rights check as a delete, reporting through the error
				// state before an edit goes on.
				AlfaReference reference = Cntx.GetRefValue(anInfo.Reference, "Location");
				if (!Cntx.RightsManager.HasEditRights(reference))
				{
					throw new AlfaSolutionException(SolTr.Translate("You do not have the access permissions required to change information in this location."));
				}
			}
			#region Catch
			catch (System.Exception aErr)
			{
				anObject.ErrorState.Set(aErr, AppError.Error);
			}
			#endregion
		}

		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				switch (anInfo.Name)
				{
					case "DisableSelectedCap":
						{
							AlfaRefArray disabled = Cntx.GetRefArrayValue(anObject.BaseReference, "DisabledCaps");
							// Only the rows of the selected cells are added, not their subrows.
							AlfaRefArray selection = GetSelection(((PageableDataSetBasedPO)anObject).DataSet);

							disabled.Adjoin(selection);

							Cntx.StartTransaction();
							bool Ok = false;
							try
							{
								AlfaCore.AlfaInstance inst = Cntx.GetInstanceForUpdate(anObject.BaseReference);
								inst.PutValue("DisabledCaps", disabled);

								Ok = true;
							}
							finally
							{
								Cntx.EndTransaction(Ok);
							}

							// Refreshes row graying or forces a rebuild, depending on whether
							// disabled capabilities are shown.
							OnChangeRowStatus(anObject);
						}
						break;

					case "EnableSelectedCap":
						{
							AlfaRefArray disabled = Cntx.GetRefArrayValue(anObject.BaseReference, "DisabledCaps");
							// Enabling also collects the subrows, so disabled entries below a
							// selected capability are re-enabled with it.
							AlfaRefArray selection = GetSelectionWithSubRows(((PageableDataSetBasedPO)anObject).DataSet);

							disabled = disabled.Difference(selection);

							Cntx.StartTransaction();
							bool Ok = false;
							try
							{
								AlfaCore.AlfaInstance inst = Cntx.GetInstanceForUpdate(anObject.BaseReference);
								inst.PutValue("DisabledCaps", disabled);

								Ok = true;
							}
							finally
							{
								Cntx.EndTransaction(Ok);
							}

							OnChangeRowStatus(anObject);
						}
						break;

					case "DisableAllCaps":
						{
							// Builds a new list from the top-level rows only, replacing the stored
							// list rather than adding to it.
							AlfaRefArray disabled = new AlfaRefArray();
							
							for (int x = 0; x < ((PageableDataSetBasedPO)anObject).DataSet.Count; x++)
							{
								if (((PageableDataSetBasedPO)anObject).DataSet[x].Level == 0)
								{
									disabled.Adjoin(((PageableDataSetBasedPO)anObject).DataSet[x].Reference);
								}
							}

							Cntx.StartTransaction();
							bool Ok = false;
							try
							{
								AlfaCore.AlfaInstance inst = Cntx.GetInstanceForUpdate(anObject.BaseReference);
								inst.PutValue("DisabledCaps", disabled);

								Ok = true;
							}
							finally
							{
								Cntx.EndTransaction(Ok);
							}

							OnChangeRowStatus(anObject);
						}
						break;

					case "EnableAllCaps":
						{
							Cntx.StartTransaction();
							bool Ok = false;
							try
							{
								AlfaCore.AlfaInstance inst = Cntx.GetInstanceForUpdate(anObject.BaseReference);
								inst.ClearValue("DisabledCaps", false);

								Ok = true;
							}
							finally
							{
								Cntx.EndTransaction(Ok);
							}

							OnChangeRowStatus(anObject);
						}
						break;

					case "ShowDisabledCaps":
						// Clears the cache so the next OnGetData rebuilds the grid with the new
						// filter.
						curDataSet = null;
						Cntx.PutValue(anObject.ContextReference, "ShowDisabledCaps", true);
						anObject.View.UpdateContextInstance();
						break;

					case "HideDisabledCaps":
						curDataSet = null;
						Cntx.PutValue(anObject.ContextReference, "ShowDisabledCaps", false);
						anObject.View.UpdateContextInstance();
						break;

					case "ReportMode":
						// Toggles report mode and clears the cache so the next rebuild prunes or
						// restores the rows.
						bool bOldValue = Cntx.GetBoolValue(anObject.ContextReference, "ReportMode");
						Cntx.PutValue(anObject.ContextReference, "ReportMode", !bOldValue);
						anObject.View.UpdateContextInstance();
						curDataSet = null;
						break;
				}
			}
			#region Catch
			catch (System.Exception aErr)
			{
				anObject.ErrorState.Set(aErr, AppError.Error);
			}
			#endregion
		}

		protected virtual void SetButtons(AlfaPresentationObject anObject)
		{
			bool bShowDisabledCaps;

			bShowDisabledCaps = Cntx.GetBoolValue(anObject.ContextReference, "ShowDisabledCaps");
			// The show and hide buttons are kept in opposite check states.
			anObject.SetButtonCheckState("ShowDisabledCaps", bShowDisabledCaps);
			anObject.SetButtonCheckState("HideDisabledCaps", !bShowDisabledCaps);

			// The variable is reused here to hold the ReportMode setting.
			bShowDisabledCaps = Cntx.GetBoolValue(anObject.ContextReference, "ReportMode");
			anObject.SetButtonCheckState("ReportMode", bShowDisabledCaps);
		}

		private void OnChangeRowStatus(AlfaPresentationDataSet anObject)
		{
			// Rereads DisabledCaps after an action has changed it, so the graying below uses the
			// new list.
			hiddenCaps = Cntx.GetRefArrayValue(anObject.BaseReference, "DisabledCaps");

			// Show disabled trick, to update grayed out rows
			bool bShowDisabledCaps = Cntx.GetBoolValue(anObject.ContextReference, "ShowDisabledCaps");
			// When hidden rows are removed from the grid, graying cannot update them in place. The
			// cache is cleared and show mode is switched on, so the rebuild shows disabled rows
			// grayed.
			if (!bShowDisabledCaps)
			{
				curDataSet = null;
				Cntx.PutValue(anObject.ContextReference, "ShowDisabledCaps", true);
				return;
			}

			// In show mode the grid is up to date, and only the gray state is recomputed, starting
			// from each top-level row.
			for (int x = 0; x < ((PageableDataSetBasedPO)anObject).DataSet.Count; x++)
			{
				if (((PageableDataSetBasedPO)anObject).DataSet[x].Level == 0)
				{
					SetRowInfo(((PageableDataSetBasedPO)anObject).DataSet[x]);
				}
			}
		}

		private AlfaRefArray GetSelection(AlfaDataSet ds)
		{
			// Each Point's Y is the row index of a selected cell.
			Point[] p = ds.SelectedCells;
			AlfaRefArray result = new AlfaRefArray();
			for (int x = 0; x < p.Length; x++)
			{
				result.Adjoin(ds.Rows[p[x].Y].Reference);
			}

			return result;
		}

		private AlfaRefArray GetSelectionWithSubRows(AlfaDataSet ds)
		{
			Point[] p = ds.SelectedCells;
			AlfaRefArray result = new AlfaRefArray();
			for (int x = 0; x < p.Length; x++)
			{
				AlfaDataSetRow ri = ds.Rows[p[x].Y];
				AlfaDataSetRowArray all = new AlfaDataSetRowArray();

				// For each selected row, adds every row that GetAllChildRows collects.
				ri.GetAllChildRows(all);
				for (int i = 0; i < all.Count; i++)
				{
					result.Adjoin(all[i].Reference);
				}
			}

			return result;
		}

		private bool RemoveDisabledRows(AlfaDataSetRow aRow)
		{
			// A hidden row returns false so that its caller removes it along with its whole
			// subtree.
			if (hiddenCaps.Contains(aRow.Reference))
			{
				return false;
			}

			if (aRow.Rows != null)
			{
				// Iterates backwards so that RemoveAt does not skip the next sibling.
				for (int x = aRow.Rows.Count - 1; x >= 0; x--)
				{
					if (!RemoveDisabledRows(aRow.Rows[x]))
					{
						aRow.Rows.RemoveAt(x);
					}
				}
			}

			return true;
		}

		private void CreateReportDataSet(AlfaCore.AlfaDataSet ds)
		{
			for (int x = ds.Count - 1; x >= 0; x--)
			{
				if (ds[x].Level == 0)
				{
					// Tag is set only on rows that have a usage, and on their ancestors. Top-level
					// rows without it hold no usage and are dropped.
					if (ds[x].Tag == null)
					{
						ds.Rows.RemoveAt(x);
					}
					else
					{
						CreateReportDataSet(ds[x]);
					}
				}
			}
		}

		private void CreateReportDataSet(AlfaDataSetRow aRow)
		{
			if (aRow.Rows == null || aRow.Rows.Count == 0)
			{
				return;
			}

			// Applies the same Tag rule to each level. For example, a technology row with no usage
			// is removed, while a tagged sibling is kept and searched further.
			for (int x = aRow.Rows.Count - 1; x >= 0; x--)
			{
				if (aRow.Rows[x].Tag == null)
				{
					aRow.Rows.RemoveAt(x);
				}
				else
				{
					CreateReportDataSet(aRow.Rows[x]);
				}
			}
		}
		
		private AlfaIntArray GetUsageTypes(AlfaPresentationObject anObject)
		{
			AlfaIntArray args;
			args = new AlfaIntArray();
			// Defaults to all three usage types when the context names none.
			args.Add(0);
			args.Add(1);
			args.Add(2);

			return args;
		}

		private string GetTypeName(int iType)
		{
			switch (iType)
			{
				// Short header letters for the type codes. Unknown codes fall back to "C".
				case 0:
					return "C";

				case 1:
					return "P";

				case 2:
					return "S";

				default:
					return "C";
			};
		}

		private System.Drawing.Color GetTypeColor(int iType)
		{
			switch (iType)
			{
				case 0:
					return System.Drawing.Color.Beige;

				case 1:
					return System.Drawing.Color.Green;

				case 2:
					return System.Drawing.Color.GreenYellow;

				// Code -1 gives the color of an empty cell.
				default:
					return System.Drawing.Color.WhiteSmoke;
			};
		}

		private void CreateDataSetUsage(AlfaCore.AlfaDataSet ds, AlfaRefArray aLocRefs)
		{
			// Rights are looked up once per location instead of once per cell.
			Hashtable locationEdit = new Hashtable();

			for (int x = 0; x < aLocRefs.Count; x++)
			{
				bool bRights = Cntx.RightsManager.HasEditRights(aLocRefs[x]);
				locationEdit.Add(aLocRefs[x], bRights);
			}

			int classIDTechnology = Cntx.GetClassId("Technology");

			for (int index = 0; index < ds.Count; index++)
			{
				AlfaDataSetRow ri = ds[index];
				if (ri.Level == 0)
				{
					AlfaDataSetRowArray arr = new AlfaDataSetRowArray();
					ri.GetAllChildRows(arr);

					// Starts at 1, skipping the first collected row, and only technology rows get
					// usage cells.
					for (int r = 1; r < arr.Count; r++)
					{
						if (arr[r].Reference.ClassId == classIDTechnology)
						{
							for (int l = 0; l < aLocRefs.Count; l++)
							{
								object oEdit = locationEdit[aLocRefs[l]];
								for (int i = 0; i < types.Count; i++)
								{
									string s = aLocRefs[l].ToString() + "_" + types[i].ToString();
									int iCol = ds.GetColIndex(s);

									AlfaDataSetCellInfo ci = arr[r].CreateCellInfo(iCol, System.Drawing.Color.Black, GetTypeColor(-1));
									// Cells become clickable links only in locations the user may
									// edit.
									if (oEdit != null && (bool)oEdit)
									{
										ci.SubType = AlfaDataSetColSubType.Link;
									}

									// Builds a key like "cap_tech_loc_type" from the parent row
									// reference, the technology reference, the location and the
									// type. It must match the keys of the usage table.
									string usageKey = arr[r].Parent.Reference.ToString() + "_" + arr[r].Reference.ToString() + "_" + aLocRefs[l].ToString() + "_" + types[i].ToString();
									AlfaReference usage = (AlfaReference)locationUsage[usageKey];
									if (usage != null)
									{
										arr[r][iCol].Set(true);
										if (oEdit != null && (bool)oEdit)
										{
											// The usage reference is stored only for editable
											// locations, so in other locations the checked cell
											// carries no reference.
											ci.Reference = usage;
										}

										ci.BgColor = GetTypeColor(types[i]);

										// Tags the row and its ancestors so that report mode keeps
										// them.
										SetRowUsageTag(arr[r]);
									}
								}
							}
						}
					}
				}
			}
		}

		private void SetRowUsageTag(AlfaDataSetRow aRow)
		{
			aRow.Tag = true;

			// Stops climbing at a parent that is already tagged, because that parent's ancestors
			// were tagged on an earlier pass.
			if (aRow.Parent != null && aRow.Parent.Tag == null)
			{
				SetRowUsageTag(aRow.Parent);
			}
		}

		private bool ReadContextSettings(AlfaPresentationObject anObject)
		{
			bool bDoSearch = Cntx.GetBoolValue(anObject.ContextReference, "DoSearch");
			// Consumes the one-shot DoSearch flag so that only one rebuild follows a search
			// request.
			Cntx.PutValue(anObject.ContextReference, "DoSearch", false);
			searchStr = Cntx.GetStrValue(anObject.ContextReference, "SearchString");
			searchStr = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(searchStr);
		
			string sTypes = Cntx.GetStrValue(anObject.ContextReference, "UsageTypes");
			QuanoLix.AlfaStrArray str = new AlfaStrArray();
			str.Set(sTypes);
			QuanoLix.AlfaIntArray ctTypes = new AlfaIntArray();
			for (int i = 0; i < str.Count; i++)
			{
				if (str[i] == "") continue;

				// Maps the names Current, Plan and Strategy to codes 0, 1 and 2. Other names are
				// skipped, and if none match the default types are used.
				switch (str[i])
				{
					case "Current":
						ctTypes.Add(0);
						break;

					case "Plan":
						ctTypes.Add(1);
						break;

					case "Strategy":
						ctTypes.Add(2);
						break;
				};
			}

			if (ctTypes.Count == 0)
			{
				types = GetUsageTypes(anObject);
			}
			else
			{
				types = ctTypes;
			}

			cntxLocs = Cntx.GetRefArrayValue(anObject.ContextReference, "Locations");
			// Rereads the disabled list each time, so graying and filtering follow the stored
			// value.
			hiddenCaps = Cntx.GetRefArrayValue(anObject.BaseReference, "DisabledCaps");

			return bDoSearch;
		}

		protected override void SetToSearchString(AlfaPresentationObject anObject, AlfaCore.AlfaDataSet ds, string aSearchStr)
		{
			// Escapes the search text before it is placed in the query.
			string s2 = AlfaCore.AlfaSql.GetSqlString(aSearchStr);
			AlfaCore.AlfaSql srt = new AlfaCore.AlfaSql("ITCapability", "LevelIDNum", "LevelIDNum");
			srt.Where = "(OR LevelID like '" + s2 + "' Name like '" + s2 + "')";
			AlfaCore.AlfaDataSet pt = Cntx.GetDataSet(srt);
			// The query finds capabilities by LevelID or Name, sorted by LevelIDNum. Only the
			// first match, pt[0], is used.
			if ( pt.Count == 0 )
			{
				anObject.CaptionBarString = SolTr.Translate("No IT capabilities have been found to match the ID or Name defined.");
				return;
			}

			AlfaReference r = pt[0].Reference;
			for ( int i=0; i<ds.Count; i++ )
			{
				// A match on a top-level row collapses the grid, expands that row and selects its
				// first cell.
				if ( ds[i].Reference.Equals(r) )
				{
					anObject.RunTimeSettings.Clear();
					ds.CollapseAllRows();
					ds.ExpandRow(i);
					ds.ClearSelect();
					ds.SelectCell(i,0, true);
					return;
				}

				AlfaCore.AlfaDataSetRowArray result = new AlfaCore.AlfaDataSetRowArray();
				ds[i].GetAllChildRows( result );
				for ( int g=0; g<result.Count; g++ )
				{
					AlfaCore.AlfaDataSetRow row = result[g];
					if ( result[g].Reference.Equals(r) )
					{
						anObject.RunTimeSettings.Clear();
						ds.CollapseAllRows();
						ds.ClearSelect();

						// Get all the parents of the row to show as expanded
						result = GetAllRowParents( row );
						// Goes through the parent rows from the end toward index 0, expanding each
						// one. The entry at index 0 is selected. If a row is not found in ds.Rows,
						// the method stops.
						for ( int i2=result.Count-1; i2>=0; i2-- )
						{
							int iRow2 = ArrayExtensions.IndexOfObject(ds.Rows, result[i2]);
							if ( iRow2 == -1 )
							{
								return;
							}

							ds.ExpandRow(iRow2);
							if ( i2 == 0 )
							{
								// Select the last row
								ds.SelectCell( iRow2, 0 , true);
							}
						}
						return;
					}
				}
			}
		}

		private void SetRowInfo(AlfaDataSetRow aRow)
		{
			// Clears the row info first so that re-enabled rows lose their gray when
			// OnChangeRowStatus recolors them in place.
			aRow.RowInfo = null;
			// A row is gray if its parent is gray or if it is hidden itself. Recursing downward
			// grays every descendant of a disabled capability.
			if (aRow.Parent != null && aRow.Parent.RowInfo != null)
			{
				aRow.RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.Gray);
			}
			else if (hiddenCaps.Contains(aRow.Reference))
			{
				aRow.RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.Gray);
			}

			if (aRow.Rows != null)
			{
				for (int x = 0; x < aRow.Rows.Count; x++)
				{
					SetRowInfo(aRow.Rows[x]);
				}
			}
		}
	}
}
