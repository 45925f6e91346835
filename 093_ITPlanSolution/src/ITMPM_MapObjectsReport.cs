/*
 * Builds a tree-shaped data set for a presentation view of an IT map, and handles that view's edit
 * and action events. OnGetData takes the ITMap from the view's globals and caches it in the map
 * field. It then adds category rows with sorted child rows for the X and Y objects, for object
 * classes referenced by the map states, for providers and for business support classes. The
 * private section helpers append to that same data set and share the refId counter and the
 * exclRefs list. The other handlers use the map cached by an earlier OnGetData call to create
 * demands, link objects to projects or demands, write or delete color rule results, and add
 * references to the view's HiddenObjects relation. Each handler stores exceptions in the
 * presentation object's ErrorState instead of rethrowing them.
 */
using System;
using System.Linq;
using System.Text;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution 
{
	/// <summary>
	/// The fields outlive a single call, so map and exclRefs, as set by OnGetData, carry over into
	/// the later event handlers of the same instance.
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class ITMPM_MapObjectsReport : AlfaExecutable 
	{
		/// <summary>
		/// Set only in OnGetData from Globals["ITMap"]; the action handlers dereference it without
		/// a null check, so they need OnGetData to have run with a map present.
		/// </summary>
		private ITMap map;
		/// <summary>
		/// Counter for the references of category rows; reset to 1 on each OnGetData and
		/// incremented once per category, so the categories of one data set get ids 1, 2, 3 and so
		/// on.
		/// </summary>
		private int refId = 1;
		/// <summary>
		/// Created on first use in OnGetData and reused by later calls on this instance.
		/// </summary>
		private DemandManager demMngr;
		/// <summary>
		/// References hidden in the current view; rows whose reference is in it are drawn dark
		/// gray. It is refreshed only when the base object is an ITMapView, otherwise it keeps its
		/// previous content, which starts out empty.
		/// </summary>
		private AlfaRefArray exclRefs = new AlfaRefArray();

		#region Constructors

		public ITMPM_MapObjectsReport()
		{
		}

		#endregion Constructors

		#region Event Handling

		/// <summary>
		/// Rebuilds the whole data set on each call: first the X/Y sections (not for ITMapView),
		/// then the state-based sections. Category rows are always added before their children.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public virtual void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				// Reset so the category numbering restarts for each rebuild.
				refId = 1;

				string aClassName = Cntx.GetClassName(anObject.BaseReference);

				if (aClassName == "ITMapView")
				{
					exclRefs = Cntx.GetRefArrayValue(anObject.BaseReference, "HiddenObjects");
				}

				// Cleared first, so an early return for a missing map, or an exception, leaves the
				// view without data rather than showing the previous data set.
				anObject.DataSet = null;

				map = (ITMap) anObject.Globals["ITMap"];
				if (map == null)
				{
					return;
				}

				if (demMngr == null)
				{
					demMngr = new DemandManager(Cntx);
					demMngr.Init();
				}

				demMngr.UpdateCreateButton(anObject, "");

				// On maps that are not ITMasterMap the edit menu and both create buttons are
				// hidden; a button that is not found by name is skipped.
				if(map is not ITMasterMap) 
				{
					AlfaButton aButton = anObject.FindButtonByName("EditMenu");
					if(aButton!=null) 
					{
						aButton.Visible = false;
					}

					aButton = anObject.FindButtonByName("CreateTacticalBusinessSupport");
					if(aButton!=null) 
					{
						aButton.Visible = false;
					}

					aButton = anObject.FindButtonByName("CreateOperationalBusinessSupport");
					if(aButton!=null) 
					{
						aButton.Visible = false;
					}
				}

				// Read must come before UseColorMap, XObjects, YObjects and States are used below.
				map.Read();

				if (!map.UseColorMap)
				{
					anObject.EnableButton("SetColor", false);
					anObject.EnableButton("ClearColor", false);
				}	// if (map.UseColorMap == false)

				// Prepares the colors that GetCustomColor looks up for every row further down, so
				// it must run before any section is built.
				map.CrateCustomColorMap(anObject.BaseReference);

				// The Color column exists only when the map uses a color map; every write to Color
				// below checks UseColorMap too, so none targets a missing column.
				AlfaDataSet aDS = Cntx.CreateDataSet("", "");

				aDS.AddColumn("ObjectType", AlfaValueType.String, false);
				aDS.AddColumn("Object", AlfaValueType.String, true);
				if (map.UseColorMap)
				{
					aDS.AddColumn("Color", AlfaValueType.String, false);
				}
				aDS.AddColumn("StartDate", AlfaValueType.Date, true);
				aDS.AddColumn("EndDate", AlfaValueType.Date, true);
				aDS.AddColumn("Status", AlfaValueType.String, true);

				AlfaDataSetRowInfo aRowInfo = DSStyle.GetCategoryInfo(aDS);

				// YArchitecture and XArchitecture
				if (aClassName != "ITMapView")
				{
					// The caption of the X category is taken only from the class of the first X
					// object.
					if (map.XObjects.Count> 0)
					{
					AlfaDataSetRow aCategory = aDS.AddEmptyRow();
					aCategory.Reference = new AlfaReference(9999, refId++);
					aCategory.IsExpanded = true;
					aCategory.RowInfo = aRowInfo;

					AlfaClass aClass = Cntx.ModelSource.FindClassById(map.XObjects[0].Reference.ClassId);
					aDS.PutValue(aDS.Count-1, "ObjectType", Tr.TranslateMM(aClass.Caption));

					// An empty copy with the same columns holds the rows so they can be sorted by
					// display text before being moved under the category.
					AlfaDataSet sortDS = aDS.CreateEmptyCopy(false);

					for (int i = 0; i < map.XObjects.Count; i++)
					{
						sortDS.AddEmptyRow().Reference = map.XObjects[i].Reference;
						sortDS.PutValue(sortDS.Count-1,"Object", map.XObjects.GetRefImage(i, " ").Image);
					}

					sortDS.SortByColumn("Object");
				
					for (int i = 0; i < sortDS.Rows.Count; i++)
					{
						AlfaDataSetRow row = sortDS.Rows[i];
						aCategory.AddRow(row);
						// After the row is added to aDS, aDS.Count - 1 is that row's index, so the
						// Color value lands on the right row.
						aDS.Rows.Add(row);
						if (map.UseColorMap)
						{
							System.Drawing.Color clr = map.GetCustomColor(row.Reference);
							// Color.Empty means no custom color, and the cell stays empty.
							// Otherwise ToHtml gives the cell text, e.g. a color built from ARGB
							// 255,0,0 becomes "#FF0000".
							if (clr != System.Drawing.Color.Empty)
							{
								aDS.PutValue(aDS.Count - 1, "Color", System.Drawing.ColorTranslator.ToHtml(clr));
							}
						}
					}
				}	// if (map.XObjects.Count > 0)

					// Same layout as the X section, with its caption taken from the class of the
					// first Y object.
					if (map.YObjects.Count > 0)
					{
						AlfaDataSetRow aCategory = aDS.AddEmptyRow();
						aCategory.Reference = new AlfaReference(9999, refId++);
						aCategory.IsExpanded = true;
						aCategory.RowInfo = aRowInfo;

						AlfaClass aClass = Cntx.ModelSource.FindClassById(map.YObjects[0].Reference.ClassId);
						aDS.PutValue(aDS.Count-1, "ObjectType", Tr.TranslateMM(aClass.Caption));

						AlfaDataSet sortDS = aDS.CreateEmptyCopy(false);

						for (int i = 0; i < map.YObjects.Count; i++)
						{
							sortDS.AddEmptyRow().Reference = map.YObjects[i].Reference;
							sortDS.PutValue(sortDS.Count-1,"Object", map.YObjects.GetRefImage(i, " ").Image);
						}

						sortDS.SortByColumn("Object");
				
						for (int i = 0; i < sortDS.Rows.Count; i++)
						{
							AlfaDataSetRow row = sortDS.Rows[i];
							aCategory.AddRow(row);
							aDS.Rows.Add(row);
							if (map.UseColorMap)
							{
								System.Drawing.Color clr = map.GetCustomColor(row.Reference);
								if (clr != System.Drawing.Color.Empty)
								{
									aDS.PutValue(aDS.Count - 1, "Color", System.Drawing.ColorTranslator.ToHtml(clr));
								}
							}
						}
					}	// if (map.YObjects.Count > 0)
				}

				// Without states, only the X/Y sections, if any, are shown.
				if (map.States != null)
				{
					// The distinct objects referenced by the states; the object sections list only
					// map objects contained in this array.
					AlfaRefArray objRefs = map.States.GetColumnRefArray("Object");
					objRefs.RemoveDuplications();

					// The sections are appended in this fixed order, and each one adds its
					// category only if it has at least one row.
					CreateObjectSection(aDS, objRefs, "ICTObject");
					CreateObjectSection(aDS, objRefs, "Application");
					CreateObjectSection(aDS, objRefs, "SolutionApplication");
					CreateObjectSection(aDS, objRefs, "SystemBuildingBlock");
					CreateObjectSection(aDS, objRefs, "OrgaUnit");

					if (aClassName == "ITMapView")
					{
						CreateProviderSection(aDS, objRefs);
					}

					CreateBusinessSupportSection(aDS, "StrategicBusinessSupport");
					CreateBusinessSupportSection(aDS, "TacticalBusinessSupport");
					CreateBusinessSupportSection(aDS, "SolutionBusinessSupport");
					CreateBusinessSupportSection(aDS, "BusinessSupport");
					CreateBusinessSupportSection(aDS, "BusinessAppraisal");
				}   // if (map.States != null)

				aDS.IsTree = true;
				aDS.Info = new AlfaDataSetInfo();
				aDS.Info.ShowRowNumbers = false;
				aDS.TreeInfoType = DSTreeInfoType.RowId;

				// The column widths are 20 for type, 50 for object and 10 for each of the others.
				aDS.Info.CreateColInfo(SolTr.Translate("Object Type"), aDS.GetColIndex("ObjectType"), 20);
				aDS.Info.CreateColInfo(SolTr.Translate("Object"), aDS.GetColIndex("Object"), 50);
				if (map.UseColorMap)
				{
					aDS.Info.CreateColInfo(SolTr.Translate("Color"), aDS.GetColIndex("Color"), 10).SubType = AlfaDataSetColSubType.Color;
				}
				aDS.Info.CreateColInfo(SolTr.Translate("Start Date"), aDS.GetColIndex("StartDate"), 10);
				aDS.Info.CreateColInfo(SolTr.Translate("End Date"), aDS.GetColIndex("EndDate"), 10);
				aDS.Info.CreateColInfo(SolTr.Translate("Release Status"), aDS.GetColIndex("Status"), 10);

				aDS.TreeInfoType = DSTreeInfoType.RowId;

				// Assigned only after the build succeeds, so the view never receives a half-built
				// data set.
				anObject.DataSet = aDS;
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		/// <summary>
		/// Only the CreateDemand action is handled; an empty selection creates nothing, and the
		/// selection goes to the cached map together with the action's reference.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
		public void OnCreateInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (anInfo.Name == "CreateDemand")
				{
					AlfaRefArray sel = anObject.GetSelection();
					if (sel.Count == 0)
					{
						return;
					}
					map.CreateDemand(anInfo.Reference, sel);
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		/// <summary>
		/// Dispatches on the action name; each case returns without change when nothing is
		/// selected.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public virtual void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				string aName = anInfo.Name;
				switch (aName)
				{
					// Both replace actions share one path: only the first selected reference is
					// replaced, using the reference carried by the action.
					case "ReplaceVirtualObjectWithICTObject":
					case "ReplaceVirtualObjectWithApplication":
						{
							AlfaRefArray selRefs = anObject.GetSelection();
							if (selRefs.Count == 0)
							{
								return;
							}
							map.ReplaceVirtualObject(selRefs[0], anInfo.Reference);
							break;
						}
					case "AssignBSToProject":
						{
							AlfaRefArray selRefs = anObject.GetSelection();
							if (selRefs.Count == 0)
							{
								return;
							}

							// Loads the objects already linked to this project as Input, so that
							// only missing links get a new ProjectArch instance.
							AlfaSql aSql = new AlfaSql("ProjectArch", "Object");
							aSql.Where = "(AND Type = 'Input' Project = '" + anInfo.Reference + "')";
							AlfaRefArray objRefs = Cntx.GetDataSet(aSql).GetColumnRefArray("Object");

							// For each selected business support, its Object, XObject and YObject
							// references are read.
							AlfaDataSet ds = Cntx.GetDataSet(selRefs, "Object,XObject,YObject", "");

							// Integrate Business Support and Integration
							for (int i = 0; i < ds.Count; i++)
							{
								// The selected support itself and its three linked objects are
								// candidates for the project.
								AlfaRefArray refs = new AlfaRefArray();

								refs.Adjoin(ds[i].Reference);
								refs.Adjoin(ds.GetReference(i, "Object"));
								refs.Adjoin(ds.GetReference(i, "XObject"));
								refs.Adjoin(ds.GetReference(i, "YObject"));

								for (int j = 0; j < refs.Count; j++)
								{
									// Each new reference is added to objRefs at once, so an object
									// shared by two selected supports, e.g. the same XObject, gets
									// only one ProjectArch instance.
									if (!objRefs.Contains(refs[j]))
									{
								objRefs.Add(refs[j]);
								AlfaInstance inst = Cntx.CreateInstance("ProjectArch");
								inst.PutValue("Object", refs[j]);
								inst.PutValue("Project", anInfo.Reference);
								inst.PutValue("Type", "Input");
							}
						}
					}

							break;
						}
					case "AssignBSToDemand":
						{
							AlfaRefArray selRefs = anObject.GetSelection();
							if (selRefs.Count == 0)
							{
								return;
							}

							// Refuses the whole operation if any selected object already appears
							// in any DemandArch, for any demand, not just the target one.
							AlfaSql aSql = new AlfaSql("DemandArch", "");
							aSql.Where = "Object IN " + selRefs.ToString_AQL();
							AlfaDataSet existDs = Cntx.GetDataSet(aSql);

							if (existDs.Count > 0)
							{
								throw new AlfaSolutionException(SolTr.Translate("One of the selected business supports is already assigned to the demand.") + "\r\n" + SolTr.Translate("Operation can not be completed."));
							}

							// Objects already linked to the target demand; used like the project
							// case to avoid creating duplicate links.
							aSql = new AlfaSql("DemandArch", "Object");
							aSql.Where = "Demand = '" + anInfo.Reference + "'";
							AlfaRefArray objRefs = Cntx.GetDataSet(aSql).GetColumnRefArray("Object");

							AlfaDataSet ds = Cntx.GetDataSet(selRefs, "Object,XObject,YObject", "");

							for (int i = 0; i < ds.Count; i++)
							{
								AlfaRefArray refs = new AlfaRefArray();

								refs.Adjoin(ds[i].Reference);
								refs.Adjoin(ds.GetReference(i, "Object"));
								refs.Adjoin(ds.GetReference(i, "XObject"));
								refs.Adjoin(ds.GetReference(i, "YObject"));

								for (int j = 0; j < refs.Count; j++)
								{
									// Same rule as the project branch: each reference gets at most
									// one new DemandArch instance per call.
									if (!objRefs.Contains(refs[j]))
									{
										objRefs.Add(refs[j]);
										AlfaInstance inst = Cntx.CreateInstance("DemandArch");
										inst.PutValue("Object", refs[j]);
										inst.PutValue("Demand", anInfo.Reference);
									}
								}
							}

							break;
						}
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		/// <summary>
		/// Runs before an editor opens; the create actions pass the cached map to the editor
		/// through Globals.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
		public void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				switch (anInfo.Name)
				{
					case "CreateTacticalBusinessSupport":
						{
							anObject.Globals["ITMap"] = map;
							break;
						}
					case "CreateOperationalBusinessSupport":
					{
						// If this check throws, the catch records the error and the map is not put
						// into Globals.
						map.CanCreateOperationalBusinessSupport(anInfo.Reference);
						anObject.Globals["ITMap"] = map;

						break;
					}
					case "BS_MultiEdit":
						{
							// Multi-edit reads row selection flags from the data set, so it does
							// nothing when no data set is loaded.
							if(anObject.DataSet==null) 
							{
								return;
							}

							PrepareBusinessSupportsForMultiEdit(anObject, anInfo);
							break;
						}
				}
			}
			catch(Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		/// <summary>
		/// Acts only when the edit was confirmed (bRes true); only SetColor is handled.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnAfterEdit")]
		public virtual void OnAfterEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo, bool bRes)
		{
			if(!bRes) 
			{
				return;
			}

			try
			{
				if (anInfo.Name == "SetColor")
				{
					AlfaRefArray sel = anObject.GetSelection();
					
					// Removes the color results this map already has for the selected objects, so
					// each object keeps at most one color from this map.
					AlfaDeleteSql dSql = new AlfaDeleteSql("ColorRuleResult");
					dSql.DeleteRelations = false;
					dSql.Where = "(AND Owner CONTAINS '" + map.MapRef + "' Object CONTAINSOR '" + sel.ToCommaString() + "')";
					Cntx.ModelSource.ExecuteCommandSqlDirect(dSql, true);

					// Name and Color are read from the edited instance before the record named by
					// anInfo.Reference is deleted below.
					string nm = Cntx.GetStrValue(anInfo.Instance, "Name");
					string clr = Cntx.GetStrValue(anInfo.Instance, "Color");

					dSql = new AlfaDeleteSql("ColorRuleResult");
					dSql.DeleteRelations = false;
					dSql.Where = "REFSTR = '" + anInfo.Reference + "'";
					Cntx.ModelSource.ExecuteCommandSqlDirect(dSql, true);
					
					// The new results are created inside a transaction; bOK is set only after the
					// loop finishes, so an exception ends the transaction with false.
					Cntx.StartTransaction();

					bool bOK = false;
					try 
					{
						for (int i = 0; i < sel.Count; i++) 
						{
							AlfaInstance inst = Cntx.CreateInstance("ColorRuleResult");
							inst.PutValue("Owner", map.MapRef);
							inst.PutValue("Name", nm);
							inst.PutValue("Color", clr);
							inst.PutValue("Object", sel[i]);
						}
						bOK = true;
					}
					finally
					{
						Cntx.EndTransaction(bOK);
					}
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		/// <summary>
		/// Dispatches toolbar actions by name; names without a case do nothing.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				string aName = anInfo.Name;

				switch (aName)
				{
					case "ClearColor":
						{
							AlfaRefArray sel = anObject.GetSelection();
					
							// Uses the same owner and object filter as SetColor, so it removes
							// exactly the color results this map holds for the selected objects.
							AlfaDeleteSql dSql = new AlfaDeleteSql("ColorRuleResult");
							dSql.DeleteRelations = false;
							dSql.Where = "(AND Owner CONTAINS '" + map.MapRef + "' Object CONTAINSOR '" + sel.ToCommaString() + "')";

							Cntx.ModelSource.ExecuteCommandSql(dSql);
							
							break;
						}
						
                    case "ExcludeBusinessSupports":
						{
							ViewExcludeByBusinessSupport(anObject);
							break;
						}
						
                    case "RemoveForICTObjects":
						{
							ViewExcludeByICTObject(anObject);
							break;
						}

					case "RemoveForApplications":
						{
							ViewExcludeByApplication(anObject);
							break;
						}
						
					case "RemoveForOrganizations":
						{
							ViewExcludeByProvider(anObject);
							break;
						}

					case "ShiftTime":
						{
							// ShiftTime is prepared by the lifecycle helper using the current
							// selection.
							ObjectLifeCycleManagerHelper.PrepareShiftOperation(Cntx, anObject.GetSelection(), anInfo);
							break;
						}
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		#endregion Event Handling

		#region Implementation

		/// <summary>
		/// Adds one category for the named class, labeled "(Provider)", listing the map objects of
		/// that class that also appear in objRefs, sorted by display text. An unknown class name
		/// adds nothing.
		/// </summary>
		private void CreateObjectSection(AlfaDataSet ds, AlfaRefArray objRefs, string aClassName)
		{
			AlfaClass aClass = Cntx.ModelSource.FindClassByName(aClassName);
			if (aClass == null)
			{
				return;
			}

			int classId = aClass.Id;

			AlfaDataSetRowInfo aRowInfo = DSStyle.GetCategoryInfo(ds);

			// The category row is added before it is known whether any children exist; if none are
			// found it is still the last row and is removed at the end.
			AlfaDataSetRow aCategory = ds.AddEmptyRow();
			aCategory.Reference = new AlfaReference(9999, refId++);
			aCategory.IsExpanded = true;
			aCategory.RowInfo = aRowInfo;

			ds.PutValue(ds.Count - 1, "ObjectType", string.Format("{0} (Provider)", Tr.TranslateMM(aClass.Caption)));

			bool bFound = false;

			AlfaDataSet sortDS = ds.CreateEmptyCopy(false);

			for (int i = 0; i < map.Objects.Count; i++)
			{
				if (map.Objects[i].Reference.ClassId != classId)
				{
					continue;
				}

				// Map objects of the right class that no state references are left out.
				if (!objRefs.Contains(map.Objects[i].Reference))
				{
					continue;
				}

				sortDS.AddEmptyRow().Reference = map.Objects[i].Reference;
				sortDS.PutValue(sortDS.Count - 1, "Object", map.Objects.GetRefImage(i, " ").Image);
			}

			sortDS.SortByColumn("Object");

			for (int i = 0; i < sortDS.Rows.Count; i++)
			{
				AlfaDataSetRow row = sortDS.Rows[i];

				aCategory.AddRow(row);
				ds.Rows.Add(row);

				// Objects hidden in the view stay listed but are drawn dark gray.
				if (exclRefs.Contains(sortDS[i].Reference))
				{
					row.RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.DarkGray);
				}

				if (map.UseColorMap)
				{
					System.Drawing.Color clr = map.GetCustomColor(row.Reference);
					if (clr != System.Drawing.Color.Empty)
					{
						ds.PutValue(ds.Count - 1, "Color", System.Drawing.ColorTranslator.ToHtml(clr));
					}
				}

				bFound = true;
			}

			if (bFound == false)
			{
				// No child was added, so the last row is this section's category row.
				ds.Rows.RemoveAt(ds.Count - 1);
			}
		}

		/// <summary>
		/// Adds one category for the business support class, with one row per state of that class,
		/// labeled "ObjectName / X image / Y image", plus "start - end" when both dates are set.
		/// </summary>
		private void CreateBusinessSupportSection(AlfaDataSet ds, string aClassName)
		{
			AlfaClass aClass = Cntx.ModelSource.FindClassByName(aClassName);
			if (aClass == null)
			{
				return;
			}

			int classId = aClass.Id;
			AlfaDataSetRowInfo aRowInfo = DSStyle.GetCategoryInfo(ds);

			// Rows are collected in a separate data set so they can be sorted and attached only
			// when at least one exists.
			AlfaDataSet aDS = Cntx.CreateDataSet("", "");
			aDS.AddColumn("ObjectType", AlfaValueType.String, false);
			aDS.AddColumn("Object", AlfaValueType.String, true);
			if (map.UseColorMap)
			{
				aDS.AddColumn("Color", AlfaValueType.String, true);
			}
			aDS.AddColumn("StartDate", AlfaValueType.Date, false);
			aDS.AddColumn("EndDate", AlfaValueType.Date, false);
			aDS.AddColumn("Status", AlfaValueType.String, false);

			// Order by Object Name
			map.States.SortByColumn("Object");

			// Only states whose own reference has the requested class id are used.
			for (int i = 0; i < map.States.Count; i++)
			{
				if (map.States[i].Reference.ClassId != classId)
				{
					continue;
				}

				string str = "";

				AlfaReference objRef = map.States.GetReference(i, "Object");

				str = map.States.GetString(i, "ObjectName");

				AlfaReference archRef = map.States.GetReference(i, "XObject");

				// A state whose XObject or YObject is not on the map's axes is skipped completely.
				int k = map.XObjects.Rows.IndexOf(archRef);
				if (k == -1)
				{
					continue;
				}

				str = str + " / " + map.XObjects.GetRefImage(k, " ").Image;

				archRef = map.States.GetReference(i, "YObject");
				k = map.YObjects.Rows.IndexOf(archRef);

				if (k == -1)
				{
					continue;
				}

				str = str + " / " + map.YObjects.GetRefImage(k, " ").Image;

				if (map.States.Columns.IndexOf("StartDate") != -1)
				{
					DateTime start = map.States.GetDate(i, "StartDate");
					DateTime end = map.States.GetDate(i, "EndDate");

					// DateTime.MinValue marks an unset date; the range text is added only when
					// both dates are set, formatted with the short date pattern of the current
					// culture.
					if (start != DateTime.MinValue && end != DateTime.MinValue)
					{
						str = str + " " + start.ToShortDateString() + " - " + end.ToShortDateString();
					}
				}

				aDS.AddEmptyRow();
				aDS[aDS.Count - 1].Reference = map.States[i].Reference;
				aDS.PutValue(aDS.Count - 1, "Object", str);

				// Graying depends on the state's Object reference, not on the state row itself.
				if (exclRefs.Contains(objRef))
				{
					aDS[aDS.Count - 1].RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.DarkGray);
				}

				if (map.UseColorMap)
				{
					System.Drawing.Color clr = map.GetCustomColor(map.States[i].Reference);
					if (clr != System.Drawing.Color.Empty)
					{
						aDS.PutValue(aDS.Count - 1, "Color", System.Drawing.ColorTranslator.ToHtml(clr));
					}
				}

				// Dates and status are copied only when the states data set has those columns.
				if (map.States.GetColIndex("StartDate") != -1)
				{
					aDS.PutValue(aDS.Count - 1, "StartDate", map.States.GetDate(i, "StartDate"));
				}
				if (map.States.GetColIndex("EndDate") != -1)
				{
					aDS.PutValue(aDS.Count - 1, "EndDate", map.States.GetDate(i, "EndDate"));
				}
				if (map.States.GetColIndex("Status") != -1)
				{
					aDS.PutValue(aDS.Count - 1, "Status", map.States.GetValue(i, "Status"));
				}
			}

			// The category row is created only here, so a class without usable states leaves no
			// empty category.
			if (aDS.Count > 0)
			{
				aDS.SortByColumn("Object");

				AlfaDataSetRow aCategory = ds.AddEmptyRow();
				aCategory.Reference = new AlfaReference(9999, refId++);
				aCategory.IsExpanded = true;
				aCategory.RowInfo = aRowInfo;

				ds.PutValue(ds.Count - 1, "ObjectType", Tr.TranslateMM(aClass.Caption));

				for (int i = 0; i < aDS.Count; i++)
				{
					ds.Rows.Add(aDS[i]);
					aCategory.AddRow(aDS[i]);
				}
			}
		}

		/// <summary>
		/// Adds a "Providing Organizations" category listing the owners of the objects in objRefs.
		/// Owners are read via ICTObject.Owner for the Application-filtered copy and via Owner for
		/// the ICTObject-filtered copy, then merged and made distinct.
		/// </summary>
		private void CreateProviderSection(AlfaDataSet ds, AlfaRefArray objRefs)
		{
			int typeId = Cntx.GetClassId("ICTObject");
			// Both arrays are copies of objRefs, filtered by RemoveIfClass against the ICTObject
			// and Application class ids, so objRefs itself is left unchanged.
			AlfaRefArray hwRefs = new AlfaRefArray(objRefs);
			hwRefs.RemoveIfClass(typeId, false);
			hwRefs.RemoveDuplications();

			typeId = Cntx.GetClassId("Application");
			AlfaRefArray swRefs = new AlfaRefArray(objRefs);
			swRefs.RemoveIfClass(typeId, false);
			swRefs.RemoveDuplications();

			AlfaDataSet aDS = Cntx.GetDataSet(swRefs, "ICTObject.Owner", "");
			AlfaRefArray resultRefs = aDS.GetColumnRefArray("ICTObject.Owner");

			aDS = CommonUtil.GetDataSetEx(Cntx, hwRefs, "Owner", "");
			resultRefs.Adjoin(aDS.GetColumnRefArray("Owner"));
			resultRefs.RemoveDuplications();

			if (resultRefs.Count > 0)
			{
				AlfaDataSetRowInfo aRowInfo = DSStyle.GetCategoryInfo(ds);

				// Names are loaded for the distinct owners only; nothing is added when no owner
				// was found.
				aDS = CommonUtil.GetDataSetEx(Cntx, resultRefs, "Name,ShortName", "Name");

				AlfaDataSetRow aCategory = ds.AddEmptyRow();
				aCategory.Reference = new AlfaReference(9999, refId++);
				aCategory.IsExpanded = true;
				aCategory.RowInfo = aRowInfo;
				ds.PutValue(ds.Count - 1, "ObjectType", "Providing Organizations");

				for (int i = 0; i < aDS.Count; i++)
				{
					// The row is created with the owner's reference and attached to the category;
					// each row's text is "Name - ShortName".
					AlfaDataSetRow row = ds.AddEmptyRow(aDS[i].Reference);
					aCategory.AddRow(row);
					ds.PutValue(ds.Count - 1, "Object", aDS.GetCombinedString(i, "Name,ShortName", " - ", true));
				}
			}
		}

		/// <summary>
		/// Collects the selected business supports of a single class for multi-edit. The first
		/// qualifying selected row fixes the class: selecting Tactical, Basic, Tactical keeps both
		/// Tactical rows and skips the Basic one.
		/// </summary>
		private void PrepareBusinessSupportsForMultiEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
					int classId_BS = -1;

					int tacticalBsClassId = Cntx.GetClassId("TacticalBusinessSupport");
					int basicBsClassId = Cntx.GetClassId("BusinessSupport");
					int solutionBsClassId = Cntx.GetClassId("SolutionBusinessSupport");
					int strategicBsClassId = Cntx.GetClassId("StrategicBusinessSupport");

					AlfaRefArray bsRefs = new AlfaRefArray();

					for (int i = 0; i < anObject.DataSet.Count; i++)
					{
						if (anObject.DataSet[i].IsSelected)
						{
							AlfaReference instRef = anObject.DataSet[i].Reference;

							// Once the class is fixed, selected rows of any other class are
							// skipped.
							if (classId_BS != -1 && instRef.ClassId != classId_BS)
							{
								continue;
							}

							// Only the four business support classes qualify; any other selected
							// row is ignored.
							if (instRef.ClassId != tacticalBsClassId && instRef.ClassId != basicBsClassId
								&& instRef.ClassId != solutionBsClassId && instRef.ClassId != strategicBsClassId)
							{
								continue;
							}

							classId_BS = instRef.ClassId;

							bsRefs.Add(instRef);
						}
					}

					// Throws when no selected row qualifies, so the editor never opens with an
					// empty list.
					if (bsRefs.Count == 0)
					{
						throw new AlfaSolutionException(SolTr.Translate("You cannot edit the selected business supports."));
					}

					// The editor receives the chosen references through Globals, and a temporary
					// instance holding the first support's values as the starting data.
					anObject.Globals["BSP_References"] = bsRefs;

					AlfaClass cntxClass = Cntx.ModelSource.FindClassByName("CntxBusinessSupport");
					AlfaInstance tmpObject = Cntx.ModelSource.CreateTmpInstance(cntxClass);
					AlfaInstance inst = Cntx.GetInstance(bsRefs[0]);

					// Only StartDate, EndDate, ObjectState and Relevance are copied from the first
					// selected support.
					Cntx.ModelSource.CopyInstance(inst, tmpObject, "StartDate,EndDate,ObjectState,Relevance");

					anInfo.Instance = tmpObject;

					string className = Cntx.GetClassName(classId_BS);

					// The editor view is chosen by the class that was fixed above.
					if (className == "BusinessSupport")
					{
						anInfo.View = "BSP_MultiEditor";
					}
					else if (className == "TacticalBusinessSupport")
					{
						anInfo.View = "BSP_Tactical_MultiEditor";
					}
					else if (className == "SolutionBusinessSupport")
					{
						anInfo.View = "BSP_Solution_MultiEditor";
					}
					else if (className == "StrategicBusinessSupport")
					{
						anInfo.View = "BSP_Strategic_MultiEditor";
					}
				}

		/// <summary>
		/// Hides the objects referenced by the selected rows, not the rows themselves; each
		/// distinct object is added once to the base object's HiddenObjects, which OnGetData reads
		/// back for ITMapView.
		/// </summary>
		private void ViewExcludeByBusinessSupport(AlfaPresentationDataSet anObject)
		{
						AlfaRefArray sel = anObject.GetSelection();

						AlfaDataSet aDS = CommonUtil.GetDataSetEx(Cntx, sel, "Object", "");
						AlfaRefArray  objRefs = aDS.GetColumnRefArray("Object");
						objRefs.RemoveDuplications();

						for (int i = 0; i < objRefs.Count; i++)
						{
							Cntx.AddRelation(anObject.BaseReference, "HiddenObjects", objRefs[i]);
						}
					}

		/// <summary>
		/// Hides the selected ICTObjects, then every Application whose ICTObject relation contains
		/// any of them.
		/// </summary>
		private void ViewExcludeByICTObject(AlfaPresentationDataSet anObject)
		{
						int ictoClassId = Cntx.GetClassId("ICTObject");
						AlfaRefArray sel = anObject.GetSelection();

						// Iterates backwards so RemoveAt does not shift entries that have not been
						// checked yet.
						for (int i = sel.Count - 1; i >= 0; i--)
						{
							if (sel[i].ClassId != ictoClassId)
							{
                            	sel.RemoveAt(i);
                            }
                        }

						// Nothing is hidden and no query runs when no ICTObject was selected.
						if (sel.Count == 0)
						{
                            return;
                        }

						for (int i = 0; i < sel.Count; i++)
						{
							Cntx.AddRelation(anObject.BaseReference, "HiddenObjects", sel[i]);
                        }

						AlfaSql aSql = new AlfaSql("Application", "ICTObject");
						aSql.Where = "ICTObject CONTAINSOR '" + sel.ToCommaString() + "'";
						// sel now holds the matching Application references, with duplicates
						// removed.
						sel = Cntx.GetDataSet(aSql).GetRowsReferences();
						sel.RemoveDuplications();

						for (int i = 0; i < sel.Count; i++)
						{
							Cntx.AddRelation(anObject.BaseReference, "HiddenObjects", sel[i]);
						}
					}

		/// <summary>
		/// Hides only the selected Applications; other selected rows are skipped, and no related
		/// objects are hidden.
		/// </summary>
		private void ViewExcludeByApplication(AlfaPresentationDataSet anObject)
		{
						int swoClassId = Cntx.GetClassId("Application");
						AlfaRefArray sel = anObject.GetSelection();

						for (int i = 0; i < sel.Count; i++)
						{
							if (sel[i].ClassId != swoClassId)
							{
                            	continue;
                            }

							Cntx.AddRelation(anObject.BaseReference, "HiddenObjects", sel[i]);
						}
        }

        /// <summary>
        /// Hides in two steps: the ICTObjects owned by the selected OrgaUnits, then the
        /// Applications linked to those ICTObjects.
        /// </summary>
        private void ViewExcludeByProvider(AlfaPresentationDataSet anObject)
        {
						int orgaClassId = Cntx.GetClassId("OrgaUnit");
						AlfaRefArray sel = anObject.GetSelection();

						for (int i = sel.Count - 1; i >= 0; i--)
						{
							if (sel[i].ClassId != orgaClassId)
							{
                            	sel.RemoveAt(i);
                            }
                        }

						if (sel.Count == 0)
						{
                            return;
                        }

						// The owned ICTObjects replace sel, so the Application query below matches
						// against them, not against the organizations.
						AlfaSql aSql = new AlfaSql("ICTObject", "");
						aSql.Where = "Owner CONTAINSOR '" + sel.ToCommaString() + "'";
						sel = Cntx.GetDataSet(aSql).GetRowsReferences();
						sel.RemoveDuplications();

						for (int i = 0; i < sel.Count; i++)
						{
							Cntx.AddRelation(anObject.BaseReference, "HiddenObjects", sel[i]);
						}

						aSql = new AlfaSql("Application", "ICTObject");
						aSql.Where = "ICTObject CONTAINSOR '" + sel.ToCommaString() + "'";
						sel = Cntx.GetDataSet(aSql).GetRowsReferences();
						sel.RemoveDuplications();

						for (int i = 0; i < sel.Count; i++)
						{
							Cntx.AddRelation(anObject.BaseReference, "HiddenObjects", sel[i]);
						}
        }

		#endregion Implementation
	}
}
