/*
 * Builds a tree view of the architecture elements tied to a project, and turns the view's buttons
 * into changes on those ties. OnInitObject must run first, because it creates the manager and
 * helper that every other handler uses. OnGetData groups the project's Input ProjectArch elements
 * by category under header rows marked PRIM. It then adds up to two more groups: elements reached
 * only through the project's demands, and elements reached only through its parent or solution
 * project. Each child row keeps a relation reference in a column, which OnDetachInstance and
 * OnBeforeEdit read back. OnExecuteAction finds a tagged header row and passes its children to the
 * manager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	/// <summary>
	/// Kept across calls: the manager survives re-inits, and the header id counter is reset per
	/// data load.
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class PRJ_ArchitectureElements : ObjectRelationDataSet
	{
		/// <summary>
		/// Created on the first OnInitObject and reused afterwards; every handler that calls it
		/// relies on an init having run.
		/// </summary>
		private ProjectManager mngr;
		/// <summary>
		/// Incremented once at the end of each OnGetData that completes without an exception.
		/// </summary>
		private int iCount = 0;
		/// <summary>
		/// Replaced on every OnInitObject. It supplies the dynamic add buttons, the item data set
		/// and the child rows.
		/// </summary>
		private AffectedArchManager aam;
		/// <summary>
		/// Next id handed out by GetDummyRef for header rows.
		/// </summary>
		private int dummyId = 1;

		public PRJ_ArchitectureElements() : base()
		{
			bAllowClipboard = false;
		}

		[AlfaMethod("PresentationObjectHandler", "OnInitObject")]
		public override void OnInitObject(AlfaPresentationObject anObject)
		{
			base.OnInitObject(anObject);
			// A new helper is made on every init, but the manager is made only on the first init.
			aam = new AffectedArchManager(Cntx);

			if (mngr == null)
			{
				mngr = new ProjectManager(Cntx);
				mngr.Init();
			}
			// The project's Stereotype decides which architecture classes the dynamic add buttons
			// offer.
			string stereotype = Cntx.GetStrValue(anObject.BaseReference, "Stereotype");
			AlfaStrArray classes = mngr.GetArchitectureClasses(stereotype);
			// The class list is read on every init, so UpdateButtons gets the current classes.
			aam.UpdateButtons(anObject, classes);
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				// Restarting the counter on each load gives header rows the same references on
				// every reload.
				dummyId = 1;
				// Cleared first, so an early return or an exception leaves the view without data
				// rather than with the previous set.
				anObject.DataSet = null;
				AlfaReference ProjectRef = anObject.BaseReference;
				AlfaSql sql = null;
				AlfaDataSet itemsDataSet = null;

				// ReadDefinition fills vx. Without a ProjectArch entry there are no columns to
				// define, and the view stays empty.
				ReadDefinition(anObject);
				AlfaClassEntry projectArch = vx.Entries.Find("ProjectArch");
				if (projectArch == null)
				{
					return;
				}

				// Columns come from the definition's comma-separated ShowProps. Object is added so
				// each relation row can be matched to its element, and the ProjectArch. prefix
				// matches the names used in the query and the data set.
				AlfaStrArray showProps = new AlfaStrArray(projectArch.ShowProps, ',');
				showProps.Adjoin("Object");
				showProps.AddPrefix("ProjectArch.");

				// First load all relations to do a one to many optimization
				sql = new AlfaSql("ProjectArch", showProps.ToCommaString());
				sql.SetVersion5();
				sql.Where = "(AND ProjectArch.Type = 'Input' ProjectArch.Project CONTAINS " + ProjectRef.ToSqlString() + ")";
				AlfaDataSet relationsDataSet = Cntx.GetDataSet(sql);
				// Maps each Object reference to the row indexes of its relations in
				// relationsDataSet. Only index 0 is read below, so when an element has several
				// Input relations the first one supplies the values.
				Hashtable relationHashtable = relationsDataSet.CreateHashTableForColumn("ProjectArch.Object");
				AlfaRefArray archElements = relationsDataSet.GetColumnRefArray("ProjectArch.Object");
				// An element linked twice is listed once.
				archElements.RemoveDuplications();

				// Building Architecture Element data set
				itemsDataSet = aam.CreateEmptyObjectDataSet();
				(AlfaStrArray objects, Dictionary<string, AlfaIntArray> categoryIndexes) = aam.FillObjectDataSet(itemsDataSet, archElements);

				// FillObjectDataSet returned the category names, iterated in that order below, and
				// for each category the indexes of its rows in itemsDataSet. ds is the tree that
				// is actually shown.
				AlfaDataSet ds = Cntx.CreateDataSet();
				ds.IsTree = true;
				ds.TreeInfoType = DSTreeInfoType.RowId;
				ds.AddColumn("Name", AlfaValueType.Text, false);
				ds.AddColumn("ID", AlfaValueType.Text, false);
				// Holds the relation behind each child row; OnDetachInstance and OnBeforeEdit read
				// it to act on the relation instead of the element.
				ds.AddColumn("ProjectArch", AlfaValueType.Reference, false);
				string archTitle = SolTr.Translate("Architecture Element");
				ds.Info = new AlfaDataSetInfo();
				ds.Info.FixedColCount = vx.NumberOfFixedColumns;
				ds.Info.TreeLevel = 2;
				AlfaDataSetColInfo info = ds.Info.CreateColInfo(archTitle + " " + SolTr.Translate("Name"), ds.GetColIndex("Name"), 50);
				// The Name column is a hot spot only in Normal rescan mode.
				if (anObject.View.RescanMode == PORescanMode.Normal)
				{
					info.SubType = AlfaDataSetColSubType.HotSpot;
				}
				ds.Info.CreateColInfo(archTitle + " " + SolTr.Translate("ID"), ds.GetColIndex("ID"), 10);

				// One category style is shared by every header row, including the Demand and
				// Parent group headers.
				AlfaDataSetRowInfo rowInfoPrim = DSStyle.GetCategoryInfo(ds);

				// Object was needed only for matching, so it gets no column. Each remaining
				// property becomes a column typed and captioned from the model; names not found on
				// ProjectArch get no column.
				showProps.Remove("ProjectArch.Object");
				AlfaClass projectArchClass = Cntx.ModelSource.FindClassByName("ProjectArch");
				for (int j = 0; j < showProps.Count; j++)
				{
					string propName = showProps[j].Replace("ProjectArch.", "");
					AlfaProperty prop = projectArchClass.GetProperty(propName);
					if (prop != null)
					{
						ds.AddColumn(showProps[j], prop.Type, false);
						ds.Info.CreateColInfo(Cntx.GetPropertyCaption(projectArchClass, prop, true), ds.GetColIndex(showProps[j]), 20);
					}
				}

				// Is -1 when Comments is not among the shown properties; the demand group writes
				// its explanation into this column.
				int objectColIndexInRel = ds.GetColIndex("ProjectArch.Comments");

				// Show row
				AlfaRefArray primArch = new AlfaRefArray();
				// One header per category. primArch gathers every element shown here, so the
				// demand and parent groups can leave them out.
				for (int j = 0; j < objects.Count; j++)
				{
					string archType = objects[j];

					// The header is added before its category is checked, so an empty category or
					// an unknown class still leaves a header row with no Name.
					AlfaDataSetRow headerRow = ds.AddEmptyRow(GetDummyRef());
					headerRow.RowInfo = rowInfoPrim;

					if (categoryIndexes.TryGetValue(archType, out AlfaIntArray arr1) && arr1.Count > 0)
					{
						// The class of the category's first item is looked up here, reusing the
						// variable that held the ProjectArch class.
						projectArchClass = Cntx.ModelSource.FindClassById(itemsDataSet[arr1[0]].Reference.ClassId);
						if (projectArchClass == null)
						{
							continue;
						}
						ds.PutValue(ds.Count - 1, "Name", archType);

						for (int l = 0; l < arr1.Count; l++)
						{
							int rowInData = arr1[l];
							AlfaDataSetRow childRow = aam.CreateSubRowWithBasicValues(ds, headerRow, itemsDataSet, rowInData);
							// PRIM marks the only rows OnDetachInstance will delete; rows in the
							// Demand and Parent groups never get it.
							childRow.Category = "PRIM";
							primArch.Adjoin(itemsDataSet[rowInData].Reference);
							// An element with no relation row keeps an empty ProjectArch value,
							// and OnBeforeEdit skips such rows when collecting a selection.
							if (relationHashtable[itemsDataSet[rowInData].Reference] is AlfaIntArray relation)
							{
								childRow[ds.GetColIndex("ProjectArch")].Set(relationsDataSet[relation[0]].Reference);
								for (int k = 0; k < showProps.Count; k++)
								{
									AlfaValue val = relationsDataSet.GetValue(relation[0], showProps[k]);
									childRow[ds.GetColIndex(showProps[k])].Set(val);
								}
							}
						}
					}
				}

				// Add from Input Demands
				bool enableDemand = false;

				// Reads the elements linked, through DemandArch, to demands assigned to this
				// project.
				sql = new AlfaSql("Demand", "Demand.Name,DemandArch.Object");
				sql.Join = "INNERJOIN DemandArch ON DemandArch.Demand = Demand.REFSTR";
				sql.Where = "Demand.AssignedToProject CONTAINS '" + ProjectRef + "'";
				relationsDataSet = Cntx.GetDataSet(sql);
				relationHashtable = relationsDataSet.CreateHashTableForColumn("DemandArch.Object");
				archElements = relationsDataSet.GetColumnRefArray("DemandArch.Object");
				archElements.RemoveDuplications();
				// Elements already shown as PRIM are dropped. For example, if the project has A
				// and B and its demands link B and C, this group shows only C.
				archElements = archElements.Difference(primArch);
				if (archElements.Count > 0)
				{
					// Building Architecture Element data set
					itemsDataSet.Rows.Clear();
					(objects, categoryIndexes) = aam.FillObjectDataSet(itemsDataSet, archElements);

					AlfaDataSetRow headerRow = ds.AddEmptyRow(GetDummyRef());
					headerRow.RowInfo = rowInfoPrim;
					// The Tag is how OnExecuteAction finds this header among the level-0 rows.
					headerRow.Tag = "Demand";
					ds.PutValue(ds.Count - 1, "Name", SolTr.Translate("Architecture Elements from Input Demands Not Assigned to Project"));
					enableDemand = true;

					// All items go under the single header, without category subgroups.
					for (int j = 0; j < itemsDataSet.Count; j++)
					{
						AlfaDataSetRow childRow = aam.CreateSubRowWithBasicValues(ds, headerRow, itemsDataSet, j);
						if (relationHashtable[itemsDataSet[j].Reference] is AlfaIntArray relation)
						{
							// The column gets the reference of the first matching row of this
							// demand query.
							childRow[ds.GetColIndex("ProjectArch")].Set(relationsDataSet[relation[0]].Reference);
							if (objectColIndexInRel != -1)
							{
								// The Comments cell reads "Demand:" followed by the demand's name;
								// when there is no Comments column, nothing is written.
								string exPlain = SolTr.Translate("Demand:") + relationsDataSet.GetString(relation[0], "Demand.Name");
								childRow[objectColIndexInRel].Set(exPlain);
							}
						}
					}
				}

				// Add from parent projects
				bool enableParent = false;
				// Both Parent and SolutionOf count as source projects, and the group is built if
				// either is set.
				AlfaReference parentWBS = Cntx.GetRefValue(ProjectRef, "Parent");
				AlfaReference solutionOf = Cntx.GetRefValue(ProjectRef, "SolutionOf");
				if (!parentWBS.IsEmpty || !solutionOf.IsEmpty)
				{
					// First load all relations to do a one to many optimization
					showProps.Adjoin("ProjectArch.Object");
					AlfaRefArray projRefs = new AlfaRefArray();
					if (!parentWBS.IsEmpty)
					{
						projRefs.Adjoin(parentWBS);
					}
					if (!solutionOf.IsEmpty)
					{
						projRefs.Adjoin(solutionOf);
					}
					sql = new AlfaSql("ProjectArch", showProps.ToCommaString());
					sql.SetVersion5();
					sql.Where = "(AND ProjectArch.Type = 'Input' ProjectArch.Project CONTAINSOR '" + projRefs + "')";
					relationsDataSet = Cntx.GetDataSet(sql);
					relationHashtable = relationsDataSet.CreateHashTableForColumn("ProjectArch.Object");
					archElements = relationsDataSet.GetColumnRefArray("ProjectArch.Object");
					archElements.RemoveDuplications();
					// Only PRIM elements are subtracted, not the demand group, so an element can
					// appear in both the demand group and the parent group.
					archElements = archElements.Difference(primArch);
					showProps.Remove("ProjectArch.Object");
					if (archElements.Count > 0)
					{
						// Building Architecture Element data set
						itemsDataSet.Rows.Clear();
						(objects, categoryIndexes) = aam.FillObjectDataSet(itemsDataSet, archElements);

						// Tagged Parent for the AddAllParentElements and AddSelectedParentElements
						// actions.
						AlfaDataSetRow headerRow = ds.AddEmptyRow(GetDummyRef());
						headerRow.Tag = "Parent";
						headerRow.RowInfo = rowInfoPrim;
						ds.PutValue(ds.Count - 1, "Name", SolTr.Translate("Architecture Elements from Parent Project Not Assigned to Project"));
						enableParent = true;

						for (int j = 0; j < itemsDataSet.Count; j++)
						{
							AlfaDataSetRow childRow = aam.CreateSubRowWithBasicValues(ds, headerRow, itemsDataSet, j);
							if (relationHashtable[itemsDataSet[j].Reference] is AlfaIntArray relation)
							{
								childRow[ds.GetColIndex("ProjectArch")].Set(relationsDataSet[relation[0]].Reference);
								for (int k = 0; k < showProps.Count; k++)
								{
									AlfaValue val = relationsDataSet.GetValue(relation[0], showProps[k]);
									childRow[ds.GetColIndex(showProps[k])].Set(val);
								}
							}
						}
					}
				}

				// Compact mode keeps only the first column, Name, and collapses the tree;
				// otherwise every row starts expanded.
				if (anObject.View.ObjectViewMode == ObjectViewMode.Compact)
				{
					for (int j = ds.Info.Columns.Count - 1; j > 0; j--)
					{
						ds.Info.Columns.RemoveAt(j);
					}
					ds.CollapseAllRows();
				}
				else
				{
					ds.ExpandAllRows();
				}

				if (anObject.View.RescanMode == PORescanMode.Normal)
				{
					ds.CreateRefImageColumn("Object", "Name");
				}

				// The data set is attached only once it is complete. EnableButtons then shows the
				// demand and parent buttons only when their groups were added.
				anObject.DataSet = ds;

				EnableButtons(anObject, enableDemand, enableParent);
				iCount++;
			}

			catch (Exception ex)
			{
				// Failures are reported through the view's error state, and the view is left
				// without a data set.
				anObject.ErrorState.Set(ex);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// AddAllElementsFromProject takes the elements of the project in anInfo.Reference
				// and assigns nothing when it has none. Any other add assigns the block of
				// references the user picked.
				if (anInfo.Name == "AddAllElementsFromProject")
				{
					AlfaRefArray archElements = ProjectManager.GetArchitectureElements(Cntx, anInfo.Reference);
					if (archElements.Count > 0)
					{
						mngr.AssignAffectedArchitecture(anObject.BaseReference, archElements);
					}
				}
				else
				{
					mngr.AssignAffectedArchitecture(anObject.BaseReference, anInfo.RefBlock);
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
		public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// The row is found by the element reference. Only PRIM rows are detachable, and
				// detaching deletes the relation instance, not the element.
				AlfaDataSet iDS = ((PageableDataSetBasedPO)anObject).DataSet;
				int iRowNum = iDS.Rows.IndexOf(anInfo.Reference);
				if (iRowNum != -1 && "PRIM".Equals(iDS[iRowNum].Category))
				{
					AlfaReference rRef = iDS.GetReference(iRowNum, "ProjectArch");
					AlfaReference primaryObj = Cntx.GetRefValue(anObject.BaseReference, "PrimaryObject");
					// If the element is also the project's PrimaryObject, that link is removed
					// before the relation is deleted.
					if (anInfo.Reference.Equals(primaryObj))
					{
						Cntx.RemoveRelation(anObject.BaseReference, "PrimaryObject", anInfo.Reference);
					}
					Cntx.DeleteInstance(rRef);
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
		public override void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				AlfaDataSet iDS = ((PageableDataSetBasedPO)anObject).DataSet;
				// For SetChangeCategory the edit opens on the first selected relation, and the
				// full list is passed on through Globals under ARCH_REFS. Header rows have an
				// empty ProjectArch value and are skipped.
				if (anInfo.Name == "SetChangeCategory")
				{
					AlfaRefArray selectedArch = new AlfaRefArray();
					for (int i = 0; i < iDS.Count; i++)
					{
						if (iDS[i].IsSelected && !iDS[i].Reference.IsEmpty)
						{
							AlfaReference rRef = iDS.GetReference(i, "ProjectArch");
							if (!rRef.IsEmpty)
							{
								selectedArch.Add(rRef);
							}
						}
					}

					if (selectedArch.Count == 0)
					{
						throw new AlfaSolutionException(SolTr.Translate("No objects have been selected."));
					}

					anInfo.Reference = selectedArch[0];
					anObject.Globals["ARCH_REFS"] = selectedArch;
				}
				else
				{
					// Other edits are redirected from the element to its relation. If the row is
					// not found, the reference is left unchanged.
					int iRowNum = iDS.Rows.IndexOf(anInfo.Reference);
					if (iRowNum != -1)
					{
						AlfaReference rRef = iDS.GetReference(iRowNum, "ProjectArch");
						anInfo.Reference = rRef;
					}
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
		public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{

		}

		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				string sAction = anInfo.Name;
				// Each of the four Add actions takes the children of the first level-0 header
				// tagged Demand or Parent: the All variants take every child, the Selected
				// variants only selected ones. Parent elements go to
				// AssignAffectedArchitectureFromParent.
				switch (sAction)
				{
					case "AddAllDemandElements":
						{
							AlfaRefArray toAdd = new AlfaRefArray();
							AlfaDataSet iDS = ((PageableDataSetBasedPO)anObject).DataSet;
							if (iDS != null)
							{
								for (int i = 0; i < iDS.Count; i++)
								{
									// Tag is checked for null before the cast, and the loop stops
									// at the first match, since OnGetData adds at most one such
									// header.
									if (iDS[i].Level == 0 && iDS[i].Tag != null && (string)iDS[i].Tag == "Demand")
									{
										AlfaDataSetRowArray rows = new AlfaDataSetRowArray();
										iDS[i].GetAllChildRows(rows);
										rows.RemoveAt(0);
										for (int j = 0; j < rows.Count; j++)
										{
											toAdd.Adjoin(rows[j].Reference);
										}
										break;
									}
								}
							}
							// Runs with an empty array when no Demand header exists.
							mngr.AssignAffectedArchitecture(anObject.BaseReference, toAdd);
							break;
						}
					case "AddSelectedDemandElements":
						{
							AlfaRefArray selected = new AlfaRefArray();
							AlfaDataSet iDS = ((PageableDataSetBasedPO)anObject).DataSet;
							if (iDS != null)
							{
								for (int i = 0; i < iDS.Count; i++)
								{
									if (iDS[i].Level == 0 && iDS[i].Tag != null && (string)iDS[i].Tag == "Demand")
									{
										AlfaDataSetRowArray rows = new AlfaDataSetRowArray();
										iDS[i].GetAllChildRows(rows);
										rows.RemoveAt(0);
										for (int j = 0; j < rows.Count; j++)
										{
											if (rows[j].IsSelected)
											{
												selected.Adjoin(rows[j].Reference);
											}
										}
										break;
									}
								}
							}
							mngr.AssignAffectedArchitecture(anObject.BaseReference, selected);
							break;
						}
					case "AddAllParentElements":
						{
							AlfaRefArray toAdd = new AlfaRefArray();
							AlfaDataSet iDS = ((PageableDataSetBasedPO)anObject).DataSet;
							if (iDS != null)
							{
								for (int i = 0; i < iDS.Count; i++)
								{
									if (iDS[i].Level == 0 && iDS[i].Tag != null && (string)iDS[i].Tag == "Parent")
									{
										AlfaDataSetRowArray rows = new AlfaDataSetRowArray();
										iDS[i].GetAllChildRows(rows);
										rows.RemoveAt(0);
										for (int j = 0; j < rows.Count; j++)
										{
											toAdd.Adjoin(rows[j].Reference);
										}
										break;
									}
								}
							}
							mngr.AssignAffectedArchitectureFromParent(anObject.BaseReference, toAdd);
							break;
						}
					case "AddSelectedParentElements":
						{
							AlfaRefArray selected = new AlfaRefArray();
							AlfaDataSet iDS = ((PageableDataSetBasedPO)anObject).DataSet;
							if (iDS != null)
							{
								for (int i = 0; i < iDS.Count; i++)
								{
									if (iDS[i].Level == 0 && iDS[i].Tag != null && (string)iDS[i].Tag == "Parent")
									{
										AlfaDataSetRowArray rows = new AlfaDataSetRowArray();
										iDS[i].GetAllChildRows(rows);
										rows.RemoveAt(0);
										for (int j = 0; j < rows.Count; j++)
										{
											if (rows[j].IsSelected)
											{
												selected.Adjoin(rows[j].Reference);
											}
										}
										break;
									}
								}
							}
							mngr.AssignAffectedArchitectureFromParent(anObject.BaseReference, selected);
							break;
						}
					case "RemoveAll":
						// The whole removal for the project is left to the manager.
						mngr.RemoveAffectedArchitecture(anObject.BaseReference);
						break;
					default:
						base.OnExecuteAction(anObject, anInfo);
						break;
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
		public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Dynamic add buttons, created by UpdateButtons in OnInitObject, get their
				// selector from the helper.
				if (aam.IsDynamicAddButton(anInfo.Button))
				{
					aam.UpdateSelectorInfo(anInfo);
					return;
				}

				string name = anInfo.Button.Name;
				// Starts from the user's selection filtered by the Application class id and
				// expands it to applications connected through information flows in the chosen
				// direction. Applications already in the project's Applications are then dropped,
				// and each empty result stops with a message.
				if (name == "AddApplicationsViaInputs" || name == "AddApplicationsViaOutputs")
				{
					AlfaRefArray selected = anObject.GetSelection();
					int appClassId = Cntx.GetClassId("Application");
					selected.RemoveIfClass(appClassId, false);
					if (selected.Count == 0)
					{
						throw new AlfaSolutionException(SolTr.Translate("You must select an application."));
					}

					switch (anInfo.Name)
					{
						case "AddApplicationsViaInputs":
							selected = ApplicationManager.GetConnectedApplications(Cntx, selected, IF_Type.Input, "InformationFlow");
							break;
						case "AddApplicationsViaOutputs":
							selected = ApplicationManager.GetConnectedApplications(Cntx, selected, IF_Type.Output, "InformationFlow");
							break;
					}
					if (selected.Count == 0)
					{
						throw new AlfaSolutionException(SolTr.Translate("There are no applications to be selected."));
					}

					AlfaRefArray groupedApps = Cntx.GetRefArrayValue(anObject.BaseReference, "Applications");
					selected = selected.Difference(groupedApps);
					if (selected.Count == 0)
					{
						throw new AlfaSolutionException(SolTr.Translate("All applications are already in the group."));
					}
					// The remaining applications are offered in a multi-select list showing Name,
					// Version and ObjectState.
					anInfo.SelectorInfo.DataSet = Cntx.GetDataSet(selected, "Name,Version,ObjectState", "Name,Version,ObjectState");
					anInfo.SelectorInfo.MultiSelect = true;
					anInfo.SelectorInfo.Caption = "Select Application To Add";
					anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
				}
				else
				{
					base.OnGetSelector(anObject, anInfo);
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetDetailsHtml")]
		public string OnGetDetailsHtml(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			string res = "";

			try
			{
				return res;
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
				return "";
			}
		}

		/// <summary>
		/// Shows the demand buttons with separator Sep2 only when OnGetData built a demand group,
		/// and the parent buttons with Sep3 only when it built a parent group. Buttons missing from
		/// the view are skipped.
		/// </summary>
		private void EnableButtons(AlfaPresentationObject anObject, bool bDemand, bool bParent)
		{
			AlfaButton btn = anObject.FindButtonByName("AddAllDemandElements");
			if (btn != null)
			{
				btn.Visible = bDemand;
			}

			btn = anObject.FindButtonByName("AddSelectedDemandElements");
			if (btn != null)
			{
				btn.Visible = bDemand;
			}

			btn = anObject.FindButtonByName("Sep2");
			if (btn != null)
			{
				btn.Visible = bDemand;
			}

			btn = anObject.FindButtonByName("AddAllParentElements");
			if (btn != null)
			{
				btn.Visible = bParent;
			}

			btn = anObject.FindButtonByName("AddSelectedParentElements");
			if (btn != null)
			{
				btn.Visible = bParent;
			}

			btn = anObject.FindButtonByName("Sep3");
			if (btn != null)
			{
				btn.Visible = bParent;
			}
		}

		/// <summary>
		/// Header rows need distinct references. The second number rises per call, so the first
		/// three headers of a load get ids 1, 2 and 3.
		/// </summary>
		private AlfaReference GetDummyRef()
		{
			return new AlfaReference(1, dummyId++);
		}
	}
}
