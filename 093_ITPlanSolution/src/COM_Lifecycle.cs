/*
 * Draws a Gantt diagram of a component's lifecycle and its related objects, and handles the
 * actions that change what it shows. OnGetData first loads the display flags from the context
 * instance through ReadGanttContext. It then queries the component, its versions sharing the same
 * ICTObject, its successor, their vendor products and the catalog elements that list them.
 * Lifecycle states for every object that gets a row are fetched in one hashtable before any row is
 * filled. Rows nest as: the ICTObject row (if any), version rows, then vendor product, successor
 * and catalog rows under each version. OnExecuteAction flips flags stored in the context, and
 * OnAddInstance links a selected component to a successor.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections;
using System.Text;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class COM_Lifecycle : ObjectsTimeSchedule
	{
		/// <summary>
		/// Defaults only; ReadGanttContext overwrites all three from the context instance at the
		/// start of every OnGetData.
		/// </summary>
		protected bool bShowSuccessor = true;
		protected bool bShowCatalogElement = true;
		protected bool bShowVendorProduct = true;

		public COM_Lifecycle() { }


		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationGanttDiagram anObject)
		{
			try
			{
				string className = Cntx.GetClassName(anObject.BaseReference);
				ReadGanttContext(anObject);
				SetGanttButtonState(anObject);
				string anTimeStep = Cntx.GetStrValue(anObject.ContextReference, "TimeStep");

				// Cleared up front so that an early return below leaves no stale diagram.
				anObject.GanttDiagram = null;

				// Only row 0 is read; when the base object yields no row, nothing is drawn.
				AlfaDataSet baseDataSet = Cntx.GetDataSet(anObject.BaseReference, "ICTObject,Successor,VendorProduct", "");
				if (baseDataSet.Count == 0)
				{
					return;
				}

				AlfaDataSet versions = null;
				// Created empty rather than null so the Count checks further down work when there
				// is no ICTObject or vendor products are hidden.
				AlfaDataSet bbVendorProducts = Cntx.CreateDataSet("", "");
				AlfaDataSet elementsContext = Cntx.CreateDataSet("", "");
				AlfaDataSet elementsContextComp = null;
				AlfaDataSet elementsContextRef = null;
				// Holds only the base reference unless an ICTObject exists, in which case the
				// query result replaces it.
				AlfaRefArray versionRefs = new AlfaRefArray(anObject.BaseReference);

				var ictReference = baseDataSet.GetReference(0, "ICTObject");
				if (!ictReference.IsEmpty)
				{
					// get the data of the defining entity
					bbVendorProducts = Cntx.GetDataSet(ictReference, "Name,StartDate,EndDate", "");

					// get all versions of the current building block
					var query = new AlfaSql(className, "", "")
					{
						Where = "ICTObject Contains " + ictReference.ToSqlString()
					};
					// The base component is among these results only because it matches its own
					// ICTObject; if it is missing, the check on baseRowIndex returns.
					versionRefs = Cntx.GetDataSet(query).GetRowsReferences();
				}

				var successorReference = baseDataSet.GetReference(0, "Successor");
				if (!successorReference.IsEmpty)
				{
					// The successor is loaded with the versions even when the ICTObject query did
					// not return it.
					versionRefs.Adjoin(successorReference);
				}

				// Sorting by Name,Version fixes the order in which version rows appear in the
				// diagram.
				versions = Cntx.GetDataSet(versionRefs, "Name,Version,ICTObject,StartDate,EndDate,VendorProduct", "Name,Version");

				// Used later to hang the successor row under the base version's row.
				var baseRowIndex = versions.Rows.IndexOf(anObject.BaseReference);
				int successorIndex = -1;
				if (baseRowIndex == -1)
				{
					// should never happen
					return;
				}

				// Stays -1 when the successor is not among the loaded rows, which disables all
				// successor handling below.
				successorIndex = versions.Rows.IndexOf(successorReference);

				if (successorIndex != -1)
				{
					// The successor's label is extended in the data set itself, e.g. version "2.0"
					// becomes "2.0 (Successor)" with the suffix translated.
					versions.SetValue(successorIndex, "Version", versions.GetString(successorIndex, "Version") + " (" + SolTr.Translate("Successor") + ")");
				}

				if (bShowVendorProduct)
				{
					// Vendor products of all versions are loaded in one call and looked up per
					// version in the row loop.
					var refs = versions.GetColumnRefArray("VendorProduct");
					if (refs.Count > 0)
					{
						elementsContext = Cntx.GetDataSet(refs, "Name,Version,StartDate,EndDate", "");
					}
				}

				if (bShowCatalogElement)
				{

					// Selects catalog elements whose Component is any of the version references.
					var catalogQuery = new AlfaSql("ComponentCatalogElement", "StartDate,EndDate,Catalog,Component")
					{
						Where = "Component ContainsOR " + versionRefs.ToSqlString()
					};

					elementsContextComp = Cntx.GetDataSet(catalogQuery);

					if (elementsContextComp.Count > 0)
					{
						var catRefs = elementsContextComp.GetColumnRefArray("Catalog");
						// Catalog names are loaded once per distinct catalog, even when several
						// elements share it.
						catRefs.RemoveDuplications();
						elementsContextRef = Cntx.GetDataSet(catRefs, "Name", "Name");
					}
				}

				// Cleared again so CreateDefaultGanttDiagram starts from an empty diagram.
				anObject.GanttDiagram = null;


				var parentLevel = "";
				SolutionCommonUtil.CreateDefaultGanttDiagram(Cntx, anObject, parentLevel, anTimeStep, AlfaGanttStyle.DetailedGantt);

				var diagram = anObject.GanttDiagram;

				// Collects every object that will get a row, so their lifecycle states come from a
				// single GetObjectsLifeCycleAsHash call that FillGanttRow then reads from.
				var allReferences = versions.GetRowsReferences();
				allReferences.RemoveDuplications();

				if (bbVendorProducts is not null && bbVendorProducts.Count > 0)
					allReferences.Adjoin(bbVendorProducts.GetRowsReferences());

				if (elementsContext is not null && elementsContext.Count > 0)
					allReferences.Adjoin(elementsContext.GetRowsReferences());

                if (elementsContextComp is not null && elementsContextComp.Count > 0)
					allReferences.Adjoin(elementsContextComp.GetRowsReferences());

				Hashtable lifeCyclestate = ObjectLifeCycleManager.GetObjectsLifeCycleAsHash(Cntx, allReferences);

				AlfaRefImage rowImage = null;
				AlfaGanttDiagramRow baseDiagramRow = null;

				// With no ICTObject, baseDiagramRow stays null and version rows become top-level
				// rows.
				if (bbVendorProducts.Count > 0)
				{
					GetLifeCycleDef(bbVendorProducts[0].Reference.ClassId);

					rowImage = bbVendorProducts.GetRefImage(0, "Name", " ");
					baseDiagramRow = diagram.CreateRow(rowImage);
					objectColors.SetGanttRowStyle(baseDiagramRow, rowImage.Reference);
					DateTime beginDate = bbVendorProducts.GetDate(0, "StartDate");
					DateTime endDate = bbVendorProducts.GetDate(0, "EndDate");
					ObjectLifeCycleManagerHelper.FillGanttRow(Cntx, baseDiagramRow, rowImage.Reference, beginDate, endDate, lifeCyclestate, true);
				}

				for (int i = 0; i < versions.Count; i++)
				{
					// The successor never gets its own top-level version row; it appears only
					// under the base version, and only while bShowSuccessor is set.
					if (i != successorIndex)
					{
						GetLifeCycleDef(versions[i].Reference.ClassId);
						// Label joins name and version, e.g. "App" and "3" give "App v.3";
						// ictTitle keeps it to prefix catalog rows.
						rowImage = versions.GetRefImage(i, "Name,Version", " v.");
						string ictTitle = rowImage.Image;
						AlfaGanttDiagramRow versionRow = null;
						if (baseDiagramRow is null)
						{
							versionRow = diagram.CreateRow(rowImage);
						}
						else
						{
							versionRow = baseDiagramRow.CreateRow(rowImage);
						}
						objectColors.SetGanttRowStyle(versionRow, rowImage.Reference);
						DateTime beginDate = versions.GetDate(i, "StartDate");
						DateTime endDate = versions.GetDate(i, "EndDate");
						ObjectLifeCycleManagerHelper.FillGanttRow(Cntx, versionRow, versions[i].Reference, beginDate, endDate, lifeCyclestate, true);


						// Count is above zero only when the toggle was on and some version had a
						// vendor product, so elementsContext is never the empty placeholder here
						// by accident.
						if (bShowVendorProduct && elementsContext.Count > 0)
						{
							var vpref = versions.GetReference(i, "VendorProduct");
							GetLifeCycleDef(vpref.ClassId);
							if (!vpref.IsEmpty)
							{
								// The version's vendor product is looked up by reference; a
								// product missing from the loaded set gets no row.
								int index = elementsContext.Rows.IndexOf(vpref);
								if (index != -1)
								{
									rowImage = elementsContext.GetRefImage(index, "Name,Version", " v.");
									AlfaGanttDiagramRow VPDiagramRow = null;
									VPDiagramRow = versionRow.CreateRow(rowImage);
									objectColors.SetGanttRowStyle(VPDiagramRow, vpref);
									beginDate = elementsContext.GetDate(index, "StartDate");
									endDate = elementsContext.GetDate(index, "EndDate");
									ObjectLifeCycleManagerHelper.FillGanttRow(Cntx, VPDiagramRow, rowImage.Reference, beginDate, endDate, lifeCyclestate, true);
								}
							}
						}

						if (i == baseRowIndex && successorIndex != -1 && bShowSuccessor)
						{
							rowImage = versions.GetRefImage(successorIndex, "Name,Version", " v.");
							beginDate = versions.GetDate(successorIndex, "StartDate");
							endDate = versions.GetDate(successorIndex, "EndDate");
							AlfaGanttDiagramRow versionDiagramRow = null;
							versionDiagramRow = versionRow.CreateRow(rowImage);
							objectColors.SetGanttRowStyle(versionDiagramRow, rowImage.Reference);
							ObjectLifeCycleManagerHelper.FillGanttRow(Cntx, versionDiagramRow, rowImage.Reference, beginDate, endDate, lifeCyclestate, true);
						}

						if (bShowCatalogElement)
						{
							// Every catalog element is checked against every version, matching its
							// Component to this version row's reference.
							for (int j = 0; j < elementsContextComp.Count; j++)
							{
								var compref = elementsContextComp[j].Reference;
								var compId = elementsContextComp.GetReference(j, "Component");
								if (compId.Equals(versionRow.RefImage.Reference))
								{
									GetLifeCycleDef(compId.ClassId);
									compId = elementsContextComp.GetReference(j, "Catalog");
									var index = elementsContextRef.Rows.IndexOf(compId);
									if (index != -1)
									{
										// Catalog rows show the version label and the catalog
										// name, e.g. "App v.3 - Main Catalog".
										rowImage = new AlfaRefImage(compref, ictTitle + " - " + elementsContextRef.GetString(index, "Name"));
										beginDate = elementsContextComp.GetDate(j, "StartDate");
										endDate = elementsContextComp.GetDate(j, "EndDate");
										AlfaGanttDiagramRow catDiagramRow = null;
										catDiagramRow = versionRow.CreateRow(rowImage);
										objectColors.SetGanttRowStyle(catDiagramRow, compref);
										ObjectLifeCycleManagerHelper.FillGanttRow(Cntx, catDiagramRow, rowImage.Reference, beginDate, endDate, lifeCyclestate, true);
									}
								}
							}
						}
					}
				}

				// Run after all rows exist, since the range, milestones and legend depend on the
				// filled diagram.
				AdjustDiagramBeginEnd(anObject);

				if (bShowEnterpriseMilestones)
				{
					CreateEnterpriseMilestones(anObject);
				}

				CreateGanttLegend(anObject);

			}
			catch (Exception ex)
			{
				// Any failure is reported on the presentation object instead of being thrown to
				// the caller.
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}


		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				var selRefs = anObject.GetSelection();
				// Acts only with exactly one selected component; any other selection count writes
				// nothing.
				if (selRefs.Count == 1)
				{
					// Rejects setting the selected component as its own successor before any
					// relation is written.
					if (anInfo.Reference.Equals(selRefs[0]))
					{
						throw new AlfaSolutionException(SolTr.Translate("A component cannot be a successor version of itself. Please redefine the successor version of the selected component."));
					}
					// anInfo.Reference is the object chosen as successor.
					Cntx.AddRelation(selRefs[0], "Successor", anInfo.Reference);
				}

			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				var actionName = anInfo.Name;
				switch (actionName)
				{
					case "RemoveSuccessor":

						var refValue = Cntx.GetRefValue(anInfo.Reference, "Successor");
						// With no successor set, the action ends without a refresh or message.
						if (refValue.IsEmpty)
							break;

						Cntx.RemoveRelation(anInfo.Reference, "Successor", refValue);

						anInfo.NextOperation = ButtonOperation.Refresh;
						anInfo.Message = SolTr.Translate("The successor has been removed.");

						break;

					case "ShowSuccessors":
						// Each toggle reads the stored value and writes its negation; the field
						// keeps the old value until ReadGanttContext rereads it on the next
						// OnGetData.
						bShowSuccessor = Cntx.GetBoolValue(anObject.ContextReference, "ShowSuccessor");
						Cntx.PutValue(anObject.ContextReference, "ShowSuccessor", !bShowSuccessor);
						anObject.View.UpdateContextInstance();
						break;

					case "ShowCatalogElements":
						bShowCatalogElement = Cntx.GetBoolValue(anObject.ContextReference, "ShowCatalogElement");
						Cntx.PutValue(anObject.ContextReference, "ShowCatalogElement", !bShowCatalogElement);
						anObject.View.UpdateContextInstance();
						break;

					case "ShowVendorProducts":
						bShowVendorProduct = Cntx.GetBoolValue(anObject.ContextReference, "ShowVendorProduct");
						Cntx.PutValue(anObject.ContextReference, "ShowVendorProduct", !bShowVendorProduct);
						anObject.View.UpdateContextInstance();
						break;

					default:
						base.OnExecuteAction(anObject, anInfo);
						break;

				}

			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		protected override void ReadGanttContext(AlfaPresentationObject anObject)
		{
			base.ReadGanttContext(anObject);

			// These context values decide which row kinds OnGetData builds.
			bShowCatalogElement = Cntx.GetBoolValue(anObject.ContextReference, "ShowCatalogElement");
			bShowVendorProduct = Cntx.GetBoolValue(anObject.ContextReference, "ShowVendorProduct");
			bShowSuccessor = Cntx.GetBoolValue(anObject.ContextReference, "ShowSuccessor");
		}

		protected override void SetGanttButtonState(AlfaPresentationObject anObject)
		{
			base.SetGanttButtonState(anObject);
			// Keeps the toolbar check marks in line with the flags just read.
			anObject.SetButtonCheckState("ShowCatalogElements", bShowCatalogElement);
			anObject.SetButtonCheckState("ShowVendorProducts", bShowVendorProduct);
			anObject.SetButtonCheckState("ShowSuccessors", bShowSuccessor);
		}

	}
}
