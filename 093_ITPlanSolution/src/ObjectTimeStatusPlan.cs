/*
 * Builds a lifecycle Gantt report for a set of base objects in up to three levels: ICT objects at
 * the top, the selected objects (or their siblings under the same ICT objects) beneath them, and
 * vendor products referenced by those objects at the third level. OnGetData drives the flow.
 * CreateReportDataSets fills the fields dsICT, dsObjects, ds3Level and prop3Level, and FillGantt
 * then reads those fields to build the rows, so the data sets must be created before the diagram
 * is filled. Objects whose ICT object is not among the top rows are added as top-level rows of
 * their own. Any exception ends the run and is shown as a warning on the presentation object.
 */
using QuanoLix;
using PrideRen;
using AlfaCore;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class ObjectTimeStatusPlan : ObjectsTimeSchedule
	{
		/// <summary>
		/// Middle-level rows with Name, Version, StartDate, EndDate and, for some classes,
		/// ICTObject, which FillGantt uses to place each row under its ICT object.
		/// </summary>
		protected AlfaDataSet dsObjects;
		/// <summary>
		/// Top-level ICT object rows, created empty on every CreateReportDataSets call and filled
		/// only for classes that link to ICT objects.
		/// </summary>
		protected AlfaDataSet dsICT;
		/// <summary>
		/// Third-level rows, found by reference from the dsObjects column named in prop3Level.
		/// </summary>
		protected AlfaDataSet ds3Level;
		/// <summary>
		/// Name of the dsObjects column holding third-level references: VendorProduct for
		/// Component, VendorProducts for StandardPlatform.
		/// </summary>
		protected string prop3Level = "";

		public ObjectTimeStatusPlan()
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public virtual void OnGetData(AlfaPresentationGanttDiagram anObject)
		{
			try
			{
				string TimeStep = Cntx.GetStrValue(anObject.ContextReference, "TimeStep");
                ReadGanttContext(anObject);
                SetGanttButtonState(anObject);
				anObject.GanttDiagram = null;
				// Resolves the base reference into the class name and references the report is
				// drawn for.
				ReportBaseObjectsInfo aBaseObjectInfo = ReportUtility.GetReportBaseObjectsInfo(Cntx, anObject, anObject.BaseReference);
				AlfaRefArray refArray = aBaseObjectInfo.Refs;
				string className = aBaseObjectInfo.ClassName;
				EnableButtons(anObject, className);
				CreateReportDataSets(aBaseObjectInfo);
				string Title = "";
				anObject.GanttDiagram = null;

				SolutionCommonUtil.CreateDefaultGanttDiagram(Cntx, anObject, Title, TimeStep, default(AlfaGanttStyle));

				// In read-only view mode, FillGantt marks the ICT rows and object rows read-only.
				FillGantt(anObject.GanttDiagram, anObject.ViewMode == AppViewMode.ReadOnly);
				AdjustDiagramBeginEnd(anObject);

				if (bSortSchedule)
					GanttDiagramManager.SortSchedule(anObject.GanttDiagram, bSortByDate);

				if(bShowEnterpriseMilestones)
					CreateEnterpriseMilestones(anObject);

				for (int i = 0; i < anObject.GanttDiagram.Rows.Count; i++)
				{
					var currentItem = anObject.GanttDiagram.Rows[i];
					if (currentItem.Items != null)
					{
						var items = currentItem.Items.FindAll(item => item.ItemType == AlfaGanttItemType.Rectangle);
						if (items != null && items.Count > 0)
							currentItem.Categories.Add(DataWorkbenchCustomGanttReport.HasLifecycleCateogry);
					}
				}

				CreateGanttLegend(anObject);
			}
			catch (Exception e)
			{
				// The error is kept as a warning instead of being thrown, so a failing step leaves
				// the diagram in whatever state it had reached.
				anObject.ErrorState.Set(e, AppError.Warning);
			}
		}

		/// <summary>
		/// Only disables buttons: for a Project base, Delete and Edit are turned off, and for any
		/// other class the buttons keep their state. A button missing from the presentation object
		/// is skipped.
		/// </summary>
		protected void EnableButtons(AlfaPresentationObject anObject, string aClassName)
		{
			AlfaButton deleteButton = anObject.FindButtonByName("DeleteSchedule");
			AlfaButton editButton = anObject.FindButtonByName("Edit");
			if (aClassName == "Project")
			{
				if (deleteButton != null)
					deleteButton.Enabled = false;
				if (editButton != null)
					editButton.Enabled = false;

			}
		}

		/// <summary>
		/// Fills dsObjects, and for some classes dsICT and ds3Level. Project, Demand and the
		/// BusinessSupport classes return early when nothing is found, leaving dsObjects null.
		/// </summary>
		protected virtual void CreateReportDataSets(ReportBaseObjectsInfo anInfo)
		{
			// Reset on every call so data from an earlier base selection does not carry over.
			// dsObjects starts null so the check at the end can catch a class with no case.
			dsICT = Cntx.CreateDataSet("", "");
			ds3Level = Cntx.CreateDataSet("", "");
			dsObjects = null;
			AlfaRefArray refs = new AlfaRefArray();
			switch (anInfo.ClassName)
			{
				case "ICTObject":
					refs = ICTObjectManager.GetObjects(Cntx, anInfo.Refs);
					dsObjects = Cntx.GetDataSet(refs, "Name,Version,ICTObject,StartDate,EndDate", "Name,Version");
					dsICT = Cntx.GetDataSet(anInfo.Refs, "Name,StartDate,EndDate", "Name");
					break;

				case "Component":
					// Siblings: the ICT objects of the selected items are collected, then every
					// instance of the same class belonging to any of them is loaded. Example:
					// selecting component C1 under ICT object I1 also brings in C2 when C2 belongs
					// to I1.
					AlfaRefArray ictRefs = Cntx.GetDataSet(anInfo.Refs, "ICTObject", "").GetColumnRefArray("ICTObject");
					ictRefs.RemoveDuplications(); // Ha egy szetbontasban tobb ugyanarra vonatkozik
					if (ictRefs.Count > 0)
					{
						dsICT = Cntx.GetDataSet(ictRefs, "Name,StartDate,EndDate", "Name");
						AlfaSql sql = new AlfaSql(anInfo.ClassName, "", "");
						sql.Where = "ICTObject ContainsOR " + ictRefs.ToSqlString();
						refs = Cntx.GetDataSet(sql).GetRowsReferences();
					}
					// The selected items are adjoined so they still appear when none has an ICT
					// object and the query was skipped.
					refs.Adjoin(anInfo.Refs);
					dsObjects = Cntx.GetDataSet(refs, "Name,Version,ICTObject,StartDate,EndDate,VendorProduct", "Name,Version");
					// The vendor products of all loaded components, with empties and duplicates
					// removed, form the third level.
					refs = dsObjects.GetColumnRefArray("VendorProduct");
					refs.RemoveEmpty();
					refs.RemoveDuplications();
					ds3Level = Cntx.GetDataSet(refs, "Name,Version,ICTObject,StartDate,EndDate", "Name,Version");
					prop3Level = "VendorProduct";
					break;

				case "StandardPlatform":

					ictRefs = Cntx.GetDataSet(anInfo.Refs, "ICTObject", "").GetColumnRefArray("ICTObject");
					ictRefs.RemoveDuplications(); // Ha egy szetbontasban tobb ugyanarra vonatkozik
					if (ictRefs.Count > 0)
					{
						dsICT = Cntx.GetDataSet(ictRefs, "Name,StartDate,EndDate", "Name");
						AlfaSql sql = new AlfaSql(anInfo.ClassName, "", "");
						sql.Where = "ICTObject ContainsOR " + ictRefs.ToSqlString();
						refs = Cntx.GetDataSet(sql).GetRowsReferences();
					}
					refs.Adjoin(anInfo.Refs);
					dsObjects = Cntx.GetDataSet(refs, "Name,Version,ICTObject,StartDate,EndDate,VendorProducts", "Name,Version");
					refs = dsObjects.GetColumnRefArray("VendorProducts");
					refs.RemoveEmpty();
					refs.RemoveDuplications();
					ds3Level = Cntx.GetDataSet(refs, "Name,Version,ICTObject,StartDate,EndDate", "Name,Version");
					prop3Level = "VendorProducts";
					break;

				case "VendorProduct":
				case "Application":

					ictRefs = Cntx.GetDataSet(anInfo.Refs, "ICTObject", "").GetColumnRefArray("ICTObject");
					ictRefs.RemoveDuplications(); // Ha egy szetbontasban tobb ugyanarra vonatkozik
					if (ictRefs.Count > 0)
					{
						dsICT = Cntx.GetDataSet(ictRefs, "Name,StartDate,EndDate", "Name");
						AlfaSql sql = new AlfaSql(anInfo.ClassName, "", "");
						sql.Where = "ICTObject ContainsOR " + ictRefs.ToSqlString();
						refs = Cntx.GetDataSet(sql).GetRowsReferences();
					}
					refs.Adjoin(anInfo.Refs);
					dsObjects = Cntx.GetDataSet(refs, "Name,Version,ICTObject,StartDate,EndDate", "Name,Version");
					break;

				case "ComponentCatalogElement":
					// Catalog elements show the name and version of the referenced object. The
					// added ICTObject column is left unfilled, so FillGantt can read it and these
					// rows become top-level rows.
					dsObjects = Cntx.GetDataSet(anInfo.Refs, "Component.Name,Component.Version,StartDate,EndDate", "");
					dsObjects.RenameColumn("Component.Name", "Name");
					dsObjects.RenameColumn("Component.Version", "Version");
					dsObjects.AddColumn("ICTObject", AlfaValueType.Reference);
					break;

				case "PlatformCatalogElement":
					dsObjects = Cntx.GetDataSet(anInfo.Refs, "Platform.Name,Platform.Version,StartDate,EndDate", "");
					dsObjects.RenameColumn("Platform.Name", "Name");
					dsObjects.RenameColumn("Platform.Version", "Version");
					dsObjects.AddColumn("ICTObject", AlfaValueType.Reference);
					break;

				case "ICTObjectCatalogElement":
					dsObjects = Cntx.GetDataSet(anInfo.Refs, "ICTObject.Name,StartDate,EndDate", "");
					dsObjects.RenameColumn("ICTObject.Name", "Name");
					dsObjects.AddColumn("ICTObject", AlfaValueType.Reference);
					break;
				case "MasterPlatform":
				case "Device":
					dsObjects = Cntx.GetDataSet(anInfo.Refs, "Name,Version,ICTObject,StartDate,EndDate", "Name,Version");
					// Only the ICT objects these items belong to are loaded; unlike the Component
					// case, no siblings are added.
					AlfaRefArray ictObjectRef = dsObjects.GetColumnRefArray("ICTObject");
					ictObjectRef.RemoveDuplications();
					dsICT = Cntx.GetDataSet(ictObjectRef, "Name,StartDate,EndDate", "Name");
					break;
				case "MarketProduct":
					dsObjects = Cntx.GetDataSet(anInfo.Refs, "Name,Version,StartDate,EndDate", "Name,Version");
					break;
				case "Deployment":
					dsObjects = Cntx.GetDataSet(anInfo.Refs, "Name,StartDate,EndDate", "Name");
					break;
				case "ApplicationGroup":
					// Groups are expanded into their member applications, and the ICT objects of
					// those applications become the top level.
					refs = Cntx.GetDataSet(anInfo.Refs, "Applications", "").GetColumnRefArray("Applications");
					refs.RemoveDuplications();
					dsObjects = Cntx.GetDataSet(refs, "Name,Version,ICTObject,StartDate,EndDate", "Name,Version");
					AlfaRefArray iCTObjectRef = dsObjects.GetColumnRefArray("ICTObject");
					iCTObjectRef.RemoveDuplications();
					dsICT = Cntx.GetDataSet(iCTObjectRef, "Name,StartDate,EndDate", "Name");
					break;

				case "Project":
					// Applications linked to the given projects through ProjectArch records of
					// type Input.
					AlfaSql sql1 = new AlfaSql("Application", "");
					sql1.Join = "INNERJOIN ProjectArch ON ProjectArch.Object = Application.REFSTR";
					sql1.Where = "(AND ProjectArch.Type = 'Input' " +
						"ProjectArch.Project CONTAINSOR '" + anInfo.Refs.ToCommaString() + "')";
					AlfaDataSet ds = Cntx.GetDataSet(sql1);
					if (ds.Count == 0)
						return;
					refs = ds.GetRowsReferences();
					refs.RemoveDuplications();
					dsObjects = Cntx.GetDataSet(refs, "Name,Version,ICTObject,StartDate,EndDate", "Name,Version");
					// The class name on anInfo becomes Application after the query, since the rows
					// now hold applications.
					anInfo.ClassName = "Application";
					break;

				case "Demand":
					AlfaSql sql2 = new AlfaSql("Application", "");
					sql2.Join = "INNERJOIN DemandArch ON DemandArch.Object = Application.REFSTR";
					sql2.Where = "DemandArch.Demand CONTAINSOR '" + anInfo.Refs.ToCommaString() + "'";
					AlfaDataSet ds2 = Cntx.GetDataSet(sql2);
					if (ds2.Count == 0)
						return;
					refs = ds2.GetRowsReferences();
					refs.RemoveDuplications();
					dsObjects = Cntx.GetDataSet(refs, "Name,Version,ICTObject,StartDate,EndDate", "Name,Version");
					anInfo.ClassName = "Application";
					break;

				case "TacticalBusinessSupport":
				case "SolutionBusinessSupport":
				case "BusinessSupport":
					// Business support records show the name and version of their Object. The two
					// columns are joined into one Name column, and an unfilled ICTObject column is
					// added for FillGantt.
					dsObjects = Cntx.GetDataSet(anInfo.Refs, "Object.Name,Object.Version,StartDate,EndDate", "");
					if (dsObjects.Count == 0)
						return;
					dsObjects.AddColumn("ICTObject", AlfaValueType.Reference);
					dsObjects.JoinColumns("Object.Name,Object.Version", "Object.Name");
					dsObjects.RenameColumn("Object.Name", "Name");
					break;

				case "ProposedLocalComponent":
				case "SolutionLocalComponent":
				case "SolutionDevice":
				case "SolutionStandardPlatform":
				case "SolutionPeripheral":
				case "SolutionApplication":
				case "SolutionComponent":
					dsObjects = Cntx.GetDataSet(anInfo.Refs, "Name,Version,StartDate,EndDate", "Name,Version");
					break;
				case "Technology":
					dsObjects = Cntx.GetDataSet(anInfo.Refs, "Name,Version,StartDate,EndDate", "Name,Version");
					break;
				case "Stack":
					dsObjects = Cntx.GetDataSet(anInfo.Refs, "Name,Version,StartDate,EndDate", "Name,Version");
					break;

				case "OrgaUnit":
					dsObjects = Cntx.GetDataSet(anInfo.Refs, "Name,Version,StartDate,EndDate", "Name,Version");
					break;

				case "LocalComponent":
					dsObjects = Cntx.GetDataSet(anInfo.Refs, "Name,Version,StartDate,EndDate", "Name,Version");
					break;

				default:
					break;
			}
			// A class with no case leaves dsObjects null and ends here with a translated error
			// naming the class.
			if (dsObjects == null)
				throw new AlfaSolutionException(CommonUtil.GetClassTrCaption(Cntx, anInfo.ClassName) + ":" + SolTr.Translate("The relevant objects cannot be found for the lifecycle report."));
		}

		/// <summary>
		/// Builds rows in two passes over dsObjects: first under each ICT row, then as top-level
		/// rows for objects that no ICT row claims.
		/// </summary>
		protected void FillGantt(AlfaGanttDiagram aDiagram, bool bReadOnly = false)
		{
			if (dsObjects == null)
				return;
			// Lifecycle data for every object on every level is fetched in one call and passed to
			// each FillGanttRow. A null result marks the diagram as having no lifecycle.
			AlfaRefArray allRef = dsObjects.GetRowsReferences();
			if (!AlfaDataSet.IsNullOrEmpty(dsICT))
				allRef.Add(dsICT.GetRowsReferences());

			if (!AlfaDataSet.IsNullOrEmpty(ds3Level))
				allRef.Add(ds3Level.GetRowsReferences());

			allRef.RemoveDuplications();
			Hashtable objLifeCycles = ObjectLifeCycleManager.GetObjectsLifeCycleAsHash(Cntx, allRef);
			aDiagram.HasLifeCycle = objLifeCycles != null;

			for (int i = 0; i < dsICT.Count; i++)
			{
				AlfaRefImage ri = dsICT.GetRefImage(i, "Name", " ");
				DateTime st = dsICT.GetDate(i, "StartDate");
				DateTime et = dsICT.GetDate(i, "EndDate");
				GetLifeCycleDef(ri.ClassId);
				AlfaGanttDiagramRow irow = aDiagram.CreateRow(ri);
				objectColors.SetGanttRowStyle(irow, ri.Reference);

				/* Az ICT objektum idoszalagja */
				ObjectLifeCycleManagerHelper.FillGanttRow(Cntx, irow, ri.Reference, st, et, objLifeCycles, true);
				irow.IsReadOnly = bReadOnly;

				// Every object row is compared with this ICT row, so an object appears under the
				// ICT row whose reference equals its ICTObject value.
				for (int j = 0; j < dsObjects.Count; j++)
				{
					if (dsObjects.GetReference(j, "ICTObject").Equals(dsICT[i].Reference))
					{
						GetLifeCycleDef(dsObjects[j].Reference.ClassId);
						ri = dsObjects.GetRefImage(j, "Name,Version", " ");
						st = dsObjects.GetDate(j, "StartDate");
						et = dsObjects.GetDate(j, "EndDate");
						AlfaGanttDiagramRow row = irow.CreateRow(ri);
						objectColors.SetGanttRowStyle(row, dsObjects[j].Reference);
						row.IsReadOnly = bReadOnly;

						ObjectLifeCycleManagerHelper.FillGanttRow(Cntx, row, ri.Reference, st, et, objLifeCycles, true);

						if (ds3Level.Count > 0)
						{
							// The third-level value may hold several references. Each one is
							// looked up in ds3Level by reference, and references with no row there
							// are skipped.
							AlfaValue value = dsObjects.GetValue(j, prop3Level);
							if (value != null && value.Defined())
							{
								AlfaRefArray vps = value.GetReferences();
								for (int k = 0; k < vps.Count; k++)
								{
									AlfaReference vp = vps[k];
									GetLifeCycleDef(vp.ClassId);
									int m = ds3Level.Rows.IndexOf(vp);
									if (m != -1)
									{
										ri = ds3Level.GetRefImage(m, "Name,Version", " ");
										st = ds3Level.GetDate(m, "StartDate");
										et = ds3Level.GetDate(m, "EndDate");
										AlfaGanttDiagramRow vprow = row.CreateRow(ri);
										objectColors.SetGanttRowStyle(vprow, ri.Reference);
										ObjectLifeCycleManagerHelper.FillGanttRow(Cntx, vprow, ri.Reference, st, et, objLifeCycles, true);
									}
								}
							}
						}
					}
				}
			}

			// Second pass: objects whose ICTObject matches no dsICT row become top-level rows,
			// with third-level rows built as in the first pass.
			for (int i = 0; i < dsObjects.Count; i++)
			{
				AlfaReference ict = AlfaReference.Empty;
				// Data sets built without an ICTObject column keep the empty reference here.
				if (dsObjects.Columns.IndexOf("ICTObject") != -1)
					ict = dsObjects.GetReference(i, "ICTObject");

				if (dsICT.Rows.IndexOf(ict) == -1)
				{
					AlfaRefImage ri = dsObjects.GetRefImage(i, "Name,Version", " ");
					DateTime st = dsObjects.GetDate(i, "StartDate");
					DateTime et = dsObjects.GetDate(i, "EndDate");

					AlfaGanttDiagramRow row = aDiagram.CreateRow(ri);
					objectColors.SetGanttRowStyle(row, dsObjects[i].Reference);
					GetLifeCycleDef(row.RefImage.ClassId);
					row.IsReadOnly = bReadOnly;

					ObjectLifeCycleManagerHelper.FillGanttRow(Cntx, row, ri.Reference, st, et, objLifeCycles, true);

					if (ds3Level.Count > 0)
					{
						AlfaValue value = dsObjects.GetValue(i, prop3Level);
						if (value != null && value.Defined())
						{
							AlfaRefArray vps = value.GetReferences();
							for (int k = 0; k < vps.Count; k++)
							{
								AlfaReference vp = vps[k];
								GetLifeCycleDef(vp.ClassId);
								int m = ds3Level.Rows.IndexOf(vp);
								if (m != -1)
								{
									ri = ds3Level.GetRefImage(m, "Name,Version", " ");
									st = ds3Level.GetDate(m, "StartDate");
									et = ds3Level.GetDate(m, "EndDate");
									AlfaGanttDiagramRow vprow = row.CreateRow(ri);
									objectColors.SetGanttRowStyle(vprow, vprow.RefImage.Reference);
									ObjectLifeCycleManagerHelper.FillGanttRow(Cntx, vprow, ri.Reference, st, et, objLifeCycles, true);

								}
							}
						}
					}
				}
			}
		}
	}
}
