/*
 * Builds a component lifecycle Gantt diagram and a platform element dependency table for the
 * presentation layer. SPL_ComponentsLifecycle starts from the base object's own row and recurses
 * through local components, platform elements, vendor products and sub-platforms via CreateSubRows
 * and BuildGanttRows. The catalogRef field, set at the start of OnGetData, is shared state: it
 * decides the SQL columns and joins and whether catalog dates override the model's own dates, so
 * it must be set before any sub-rows are built. SPL_ElementDependencies lists platform elements
 * with their dependencies and supports adding a PlatformElementDependency through a selector.
 */
using System;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using ObdaLix;
using System.Collections;
using ITPlanSolution;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class SPL_ComponentsLifecycle:ObjectsTimeSchedule
	{
		/// <summary>
		/// Catalog chosen in the context; empty means model dates are used and no CCE columns are
		/// selected.
		/// </summary>
		AlfaReference catalogRef=AlfaReference.Empty;
		
		public SPL_ComponentsLifecycle()
		{
		}
		
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationGanttDiagram anObject) 
		{
			try
			{
				string tmPeriod= Cntx.GetStrValue(anObject.ContextReference,"TimeStep");
				catalogRef=Cntx.GetRefValue(anObject.ContextReference,"ComponentCatalog");		
			
				// Reads the Gantt context before the button state is set; flags not declared here,
				// such as bSortByDate and bShowLocalComponentLifecycle, are read later in this
				// method and its helpers.
				ReadGanttContext(anObject);
				SetGanttButtonState(anObject);
				
				// The diagram is cleared first, so a class not handled below, or an empty data
				// set, leaves the presentation with no diagram.
				anObject.GanttDiagram=null;
				AlfaDataSet ds=null;
				string className=Cntx.GetClassName(anObject.BaseReference.ClassId);
				switch (className)
				{
					case "Application":
					case "Component":
					case "SolutionComponent":
					case "SolutionApplication":
						ds=Cntx.GetDataSet(anObject.BaseReference,"Name,Version,StartDate,EndDate","Name,Version");
					break;

					case "Platform":
					case "SolutionPlatform":
						// Platform wrappers are followed through their Object attribute, and the
						// diagram is built for the referenced object instead.
						AlfaReference r=Cntx.GetRefValue(anObject.BaseReference,"Object");
						ds=Cntx.GetDataSet(r,"Name,Version,StartDate,EndDate","Name,Version");
						Cntx.GetClassName(r);
					break;

					case "StandardPlatform":
						ds=Cntx.GetDataSet(anObject.BaseReference,"Name,Version,StartDate,EndDate","Name,Version");
						// Standard platforms have no local components, so the toggle for them is
						// hidden.
						AlfaButton button = anObject.FindButtonByName("ShowLocalComponentLifecycle");
						if (button != null)
						{
							button.Visible=false;
						}
					break;
				}

				if (AlfaDataSet.IsNullOrEmpty(ds ))
				{
					return;
				}
					
				// Must run before CreateRow below, because GanttDiagram was set to null above.
				SolutionCommonUtil.CreateDefaultGanttDiagram(Cntx,anObject,"",tmPeriod,AlfaGanttStyle.DetailedGantt);
				
				//Create and get all object life cycles hash table
				Hashtable clHash = ObjectLifeCycleManager.GetObjectsLifeCycleAsHash(Cntx, ds.GetRowsReferences());
				
				// Only the first row of the data set becomes the root row; it carries the base
				// object's lifecycle from clHash.
				AlfaRefImage ri=ds.GetRefImage(0,"Name,Version"," ");
				DateTime start=ds.GetDate(0,"StartDate");
				DateTime end=ds.GetDate(0,"EndDate");
				AlfaGanttDiagramRow row=anObject.GanttDiagram.CreateRow(ri);
				objectColors.SetGanttRowStyle(row,ri.Reference);
				ObjectLifeCycleManagerHelper.FillGanttRow (Cntx, row, ri.Reference, start,end, clHash, true);
				GetLifeCycleDef(((AlfaReference)ri).ClassId);
				// Recursively adds component, product and sub-platform rows under the root,
				// depending on the root's class.
				CreateSubRows(row,ri.Reference);

				GanttDiagramManager.SortSchedule(anObject.GanttDiagram, bSortByDate); 

				// Make sure self row is on top
				int index = -1;
				for (int i = 0; i < anObject.GanttDiagram.Rows.Count; i++)
				{
					if (anObject.GanttDiagram.Rows[i].RefImage.Reference.Equals(ri.Reference))
					{
						index = i;
						break;
					}
				}
				if (index != -1)
				{
					AlfaGanttDiagramRow r = anObject.GanttDiagram.Rows[index];
					anObject.GanttDiagram.Rows.RemoveAt(index);
					anObject.GanttDiagram.Rows.Insert(0, r);
				}
				// Rebuilds the diagram's row tree after the manual reorder of Rows.
				anObject.GanttDiagram.RescanRowsTree();

				AdjustDiagramBeginEnd(anObject);

				if(bShowEnterpriseMilestones)
				{
					CreateEnterpriseMilestones(anObject);
				}
				CreateGanttLegend(anObject);					
			}
			catch(Exception e)
			{
				// Any failure is reported through the presentation's error state and not rethrown.
				anObject.ErrorState.Set(e,AppError.None);
			}
		}

		/// <summary>
		/// Chooses the query by class: Application and Component use LOCALCOMPONENT and the
		/// Platform.ConsistsOf path, StandardPlatform uses PLATFORMELEMENT and its own ConsistsOf,
		/// and the Solution classes use SOLUTIONLOCALCOMPONENT; other classes get no sub-rows.
		/// </summary>
		private void CreateSubRows(AlfaGanttDiagramRow aParentRow,AlfaReference aRef )
		{
			string className=Cntx.GetClassName(aRef);
			switch (className)
			{
				case "Application":
				case "Component":
					if (bShowLocalComponentLifecycle)
					{
						CreateLocalComponentsRows(aParentRow,aRef);
					}
					// Every branch selects the same COMP_ and PROD_ aliases, which BuildGanttRows
					// reads by name.
					string sComp = "SELECT DISTINCT COMP.REFSTR COMP_REF,COMP.NAME COMP_NAME,COMP.VERSION COMP_VER,COMP.STARTDATE COMP_START,COMP.ENDDATE COMP_END,PROD.REFSTR PROD_REF,PROD.NAME PROD_NAME,PROD.VERSION PROD_VER,PROD.STARTDATE PROD_START,PROD.ENDDATE PROD_END";
					// CCE columns are added only when a catalog is set; ReviseComponentDataSet and
					// BuildGanttRows read CCE_REF only in that same case.
					if (!catalogRef.IsEmpty)
					{
						sComp += ",CCE.REFSTR CCE_REF,CCE.STARTDATE CCE_START,CCE.ENDDATE CCE_END\r\n";
					}
					else
					{
						sComp += "\r\n";
					}
					sComp += "FROM COMPONENT COMP\r\n" +
					"INNER JOIN LOCALCOMPONENT LC ON LC.COMPONENT = COMP.REFSTR\r\n" +
					"LEFT JOIN VENDORPRODUCT PROD ON COMP.VENDORPRODUCT = PROD.REFSTR\r\n";
					if (!catalogRef.IsEmpty)
					{
						sComp +=
						"LEFT JOIN COMPONENTCATALOGELEMENT CCE ON (CCE.COMPONENT = COMP.REFSTR AND CCE.CATALOG = '" + catalogRef + "')\r\n";
					}
					sComp += 
					"WHERE LC.OWNER = '" + aRef + "'";

					AlfaDataSet componentsDS = Cntx.ModelSource.GetDataSetSql(sComp);

					// Sub-platforms are reached through the object's Platform attribute; each
					// becomes a row that recurses through CreateSubRows.
					AlfaRefArray refArr = Cntx.GetRefArrayValue(aRef, "Platform.ConsistsOf");

					BuildGanttRows(aParentRow, componentsDS, refArr);
				break;

				case "StandardPlatform":
					string sPlat = "SELECT DISTINCT COMP.REFSTR COMP_REF,COMP.NAME COMP_NAME,COMP.VERSION COMP_VER,COMP.STARTDATE COMP_START,COMP.ENDDATE COMP_END,PROD.REFSTR PROD_REF,PROD.NAME PROD_NAME,PROD.VERSION PROD_VER,PROD.STARTDATE PROD_START,PROD.ENDDATE PROD_END";
					if (!catalogRef.IsEmpty)
					{
						sPlat += ",CCE.REFSTR CCE_REF,CCE.STARTDATE CCE_START,CCE.ENDDATE CCE_END\r\n";
					}
					else
					{
						sPlat += "\r\n";
					}
					sPlat += "FROM COMPONENT COMP\r\n" +
					"INNER JOIN PLATFORMELEMENT PE ON PE.COMPONENT = COMP.REFSTR\r\n" +
					"LEFT JOIN VENDORPRODUCT PROD ON COMP.VENDORPRODUCT = PROD.REFSTR\r\n";
					if (!catalogRef.IsEmpty)
					{
						sPlat +=
						"LEFT JOIN COMPONENTCATALOGELEMENT CCE ON (CCE.COMPONENT = COMP.REFSTR AND CCE.CATALOG = '" + catalogRef + "')\r\n";
					}
					sPlat += 
					"WHERE PE.OWNER = '" + aRef + "'";

					AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(sPlat);

					// A standard platform lists its sub-platforms directly in ConsistsOf.
					AlfaRefArray r = Cntx.GetRefArrayValue(aRef, "ConsistsOf");

					BuildGanttRows(aParentRow, ds, r);

				break;

				case "SolutionApplication":
				case "SolutionComponent":
					if (bShowLocalComponentLifecycle)
					{
						CreateLocalComponentsRows(aParentRow,aRef);
					}
					string sSolComp = "SELECT DISTINCT COMP.REFSTR COMP_REF,COMP.NAME COMP_NAME,COMP.VERSION COMP_VER,COMP.STARTDATE COMP_START,COMP.ENDDATE COMP_END,PROD.REFSTR PROD_REF,PROD.NAME PROD_NAME,PROD.VERSION PROD_VER,PROD.STARTDATE PROD_START,PROD.ENDDATE PROD_END";
					if (!catalogRef.IsEmpty)
					{
						sSolComp += ",CCE.REFSTR CCE_REF,CCE.STARTDATE CCE_START,CCE.ENDDATE CCE_END\r\n";
					}
					else
					{
						sSolComp += "\r\n";
					}
					sSolComp += "FROM COMPONENT COMP\r\n" +
					"INNER JOIN SOLUTIONLOCALCOMPONENT LC ON LC.COMPONENT = COMP.REFSTR\r\n" +
					"LEFT JOIN VENDORPRODUCT PROD ON COMP.VENDORPRODUCT = PROD.REFSTR\r\n";
					if (!catalogRef.IsEmpty)
					{
						sSolComp +=
						"LEFT JOIN COMPONENTCATALOGELEMENT CCE ON (CCE.COMPONENT = COMP.REFSTR AND CCE.CATALOG = '" + catalogRef + "')\r\n";
					}
					sSolComp += 
					"WHERE LC.OWNER = '" + aRef + "'";

					AlfaDataSet solComponentsDS = Cntx.ModelSource.GetDataSetSql(sSolComp);
					AlfaRefArray solRefArr = Cntx.GetRefArrayValue(aRef, "Platform.ConsistsOf");
					BuildGanttRows(aParentRow, solComponentsDS, solRefArr);
				break;

			}
		}

		/// <summary>
		/// Adds one row per component with an optional vendor product child, then one row per
		/// sub-platform, each recursing through CreateSubRows.
		/// </summary>
		private void BuildGanttRows(AlfaGanttDiagramRow aParentRow, AlfaDataSet ds, AlfaRefArray aSubPlatforms)
		{
			// Seeds the set with component refs, and catalog element refs when a catalog is set;
			// ReviseComponentDataSet also rewrites the component dates in ds, which the row loop
			// below reads.
			RefHashArray prodRefs = new RefHashArray(ReviseComponentDataSet(ds));
			for (int i = 0; i < ds.Count; i++)
			{
				AlfaReference r = ds.GetReference(i, "PROD_REF");
				if (!r.IsEmpty)
				{
					// Product refs are added so one lifecycle lookup covers components, catalog
					// elements and products together.
					prodRefs.Adjoin(r);
				}
			}
			Hashtable prodPhaseHash = ObjectLifeCycleManager.GetObjectsLifeCycleAsHash(Cntx, prodRefs.RefArray);

			for (int i = 0; i < ds.Count; i++)
			{
				AlfaReference r = ds.GetReference(i, "COMP_REF");
				string title = ds.GetCombinedString(i, "COMP_NAME,COMP_VER", " v." , true);
				DateTime start = ds.GetDate(i, "COMP_START");
				DateTime end = ds.GetDate(i, "COMP_END");
				AlfaRefImage ri = new AlfaRefImage(r, title);
				AlfaGanttDiagramRow row = aParentRow.CreateRow(ri);
				objectColors.SetGanttRowStyle(row, ri.Reference);
				// With a catalog, a component that has a catalog element shows that element's
				// lifecycle phases; otherwise it shows its own.
				if (catalogRef.IsEmpty)
				{
					ObjectLifeCycleManagerHelper.FillGanttRow (Cntx, row, r, start,end,prodPhaseHash,true);	
				}
				else
				{
					AlfaReference cceRef = ds.GetReference(i, "CCE_REF");
					if (cceRef.IsEmpty)
					{
						ObjectLifeCycleManagerHelper.FillGanttRow (Cntx, row, r, start,end,prodPhaseHash,true);	
					}
					else
					{
						ObjectLifeCycleManagerHelper.FillGanttRow (Cntx, row, cceRef, start,end,prodPhaseHash,true);	
					}

				}
				// Registers the lifecycle definition for each class that appears in the diagram.
				GetLifeCycleDef(r.ClassId);
				AlfaReference prodRef = ds.GetReference(i, "PROD_REF");
				// Components without a vendor product get no child row.
				if (!prodRef.IsEmpty)
				{
					title = ds.GetCombinedString(i, "PROD_NAME,PROD_VER", " v." , true);
					start = ds.GetDate(i, "PROD_START");
					end = ds.GetDate(i, "PROD_END");
					ri = new AlfaRefImage(prodRef, title);
					AlfaGanttDiagramRow prodRow = row.CreateRow(ri);
					objectColors.SetGanttRowStyle(prodRow, ri.Reference);
					ObjectLifeCycleManagerHelper.FillGanttRow (Cntx, prodRow, prodRef, start,end,prodPhaseHash,true);	
					GetLifeCycleDef(prodRef.ClassId);
				}
			}
			
			if (aSubPlatforms.Count > 0)
			{
				// ds and prodPhaseHash are replaced here, so the component data above is no longer
				// used for the sub-platform rows.
				ds = Cntx.GetDataSet(aSubPlatforms,"Name,Version,StartDate,EndDate","Name,Version");
				prodPhaseHash = ObjectLifeCycleManager.GetObjectsLifeCycleAsHash(Cntx, ds.GetRowsReferences());
				
				Hashtable platformCatalogHash = null;
				if (!catalogRef.IsEmpty)
				{
					// Replaces the platforms' lifecycle entries in prodPhaseHash with catalog
					// phases and returns the catalog start and end per platform.
					platformCatalogHash = GetPlatformCatalogLifeCycle(catalogRef, prodPhaseHash, aSubPlatforms);
				}
				
				for (int i = 0; i < ds.Count; i++)
				{
					AlfaRefImage ri = ds.GetRefImage(i,"Name,Version", " v.");
					DateTime start = ds.GetDate(i, "StartDate");
					DateTime end = ds.GetDate(i, "EndDate");	
					AlfaGanttDiagramRow row;
					
					if (!catalogRef.IsEmpty)
					{
						// The phase is null when the platform has no element in the catalog, and
						// its model dates are kept.
						ObjectPhase phase= (ObjectPhase)platformCatalogHash[ds[i].Reference];
						if (phase != null)
						{
							// A MinValue date counts as unset, so only the catalog dates that are
							// set override the model dates.
							start = phase.Start != DateTime.MinValue ? phase.Start : start;
							end = phase.End != DateTime.MinValue ? phase.End : end;
						}
					}
                    
					row = aParentRow.CreateRow(ri);
					objectColors.SetGanttRowStyle(row, ri.Reference);
					ObjectLifeCycleManagerHelper.FillGanttRow (Cntx, row, ri.Reference, start,end,prodPhaseHash,true);
					GetLifeCycleDef(ri.Reference.ClassId);
					CreateSubRows(row,ri.Reference );
				}
			}
		}
		
		/// <summary>
		/// Changes aHash in place, swapping a platform's lifecycle phases for the time statuses of
		/// its catalog element, and returns a separate hash of catalog element start and end dates
		/// keyed by platform.
		/// </summary>
		private Hashtable GetPlatformCatalogLifeCycle (AlfaReference aCatalogRef,Hashtable aHash,AlfaRefArray aPlatforms)
		{
			string sSql;

			// Only time statuses with a start, an end and a status are read; ordering by owner and
			// start date adds each element's phases in time order.
			sSql =
			"SELECT SP.REFSTR SPREFSTR, TS.REFSTR TSREFSTR, TS.OWNER TSOWNER, TS.STARTDATE TSSTARTDATE, TS.ENDDATE TSENDDATE, TS.STATUS TSSTATUS FROM TIMESTATUS TS\r\n"+
			"INNER JOIN PLATFORMCATALOGELEMENT CCE ON TS.OWNER = CCE.REFSTR\r\n"+
			"INNER JOIN STANDARDPLATFORM SP ON CCE.PLATFORM = SP.REFSTR\r\n"+
			"WHERE (CCE.CATALOG = '{0}' AND SP.REFSTR IN {1} AND TS.STARTDATE IS NOT NULL AND TS.ENDDATE IS NOT NULL AND TS.STATUS IS NOT NULL) ORDER BY TS.OWNER, TS.STARTDATE, TS.ENDDATE";

			sSql = string.Format(sSql, aCatalogRef ,aPlatforms.ToString_NativeSql());

			AlfaDataSet ds = base.Cntx.ModelSource.GetDataSetSql(sSql);

			// All phases of the matched platforms are removed in a separate pass first, so catalog
			// phases replace the model's lifecycle instead of being mixed into it.
			for (int i = 0; i < ds.Count; i++)
			{
				AlfaReference r = ds.GetReference(i, "SPREFSTR");
				if (aHash.ContainsKey(r))
				{
					aHash.Remove(r);
				}
			}

			for (int i = 0; i < ds.Count; i++)
			{
				ObjectPhase phase = new ObjectPhase();
				AlfaReference owner = ds.GetReference(i,"SPREFSTR");
				phase.Reference = ds.GetReference(i,"TSREFSTR");
				phase.Start =  ds.GetDate(i,"TSSTARTDATE");
				phase.End  =  ds.GetDate(i,"TSENDDATE");
				phase.Name =  ds.GetString(i,"TSSTATUS");
				// Phases are grouped per platform; a platform's first status row creates its
				// ObjectPhaseArray.
				ObjectPhaseArray arr = (ObjectPhaseArray)aHash[owner];
				if (arr == null)
				{
					arr = new ObjectPhaseArray();
					aHash[owner] = arr;
				}
				arr.Add(phase);
			}

			// Reads the catalog element's own date range, which BuildGanttRows uses for the
			// platform row's start and end.
			sSql = "SELECT CCE.PLATFORM CCEPLATFORM, CCE.STARTDATE CCESTARTDATE, CCE.ENDDATE CCEENDDATE FROM PLATFORMCATALOGELEMENT CCE WHERE CCE.CATALOG = '{0}' AND CCE.PLATFORM IN {1}";
			sSql = string.Format(sSql,aCatalogRef ,aPlatforms.ToString_NativeSql());

			AlfaDataSet cceds = base.Cntx.ModelSource.GetDataSetSql(sSql);
			Hashtable hash = new Hashtable();
			for (int i = 0; i < cceds.Count; i++)
			{
				ObjectPhase phase = new ObjectPhase();
				AlfaReference r = cceds.GetReference(i, "CCEPLATFORM");
				phase.Start =  cceds.GetDate(i,"CCESTARTDATE");
				phase.End  =  cceds.GetDate(i,"CCEENDDATE");
				// If a platform has several catalog elements in the catalog, the last row read
				// wins.
				hash[r]= phase;
			}
			return hash;	
		}

		/// <summary>
		/// Returns the refs whose lifecycles are needed and, when a catalog is set, writes catalog
		/// dates over COMP_START and COMP_END in ds for rows that have a catalog element.
		/// </summary>
		private AlfaRefArray ReviseComponentDataSet(AlfaDataSet ds)
		{
			if (catalogRef.IsEmpty)
			{
				// Without a catalog there are no CCE columns, so only component refs are returned
				// and ds is left unchanged.
				return ds.GetColumnRefArray("COMP_REF");
			}
			int startColIndex = ds.GetColIndex("COMP_START");
			int endColIndex = ds.GetColIndex("COMP_END");
			
			AlfaRefArray refArr = new AlfaRefArray();
			for (int i = 0; i < ds.Count; i++)
			{
				AlfaReference r = ds.GetReference(i, "COMP_REF");
				refArr.Adjoin(r);
				AlfaReference r2 = ds.GetReference(i, "CCE_REF");
				if (!r2.IsEmpty)
				{
					refArr.Adjoin(r2);
					DateTime start = ds.GetDate(i, "CCE_START");
					DateTime end = ds.GetDate(i, "CCE_END");
					// Each bound is overridden on its own; if CCE_START is set but CCE_END is
					// MinValue, only the start changes.
					if (start != DateTime.MinValue)
					{
						ds[i][startColIndex].Set(start);
					}
					if (end != DateTime.MinValue)
					{
						ds[i][endColIndex].Set(end);
					}
				}

			}
			return refArr;
		}

		/// <summary>
		/// Adds a child row for each local component returned by ApplicationManager, each filled
		/// with its lifecycle phases from one batched lookup.
		/// </summary>
		private void CreateLocalComponentsRows(AlfaGanttDiagramRow aParentRow, AlfaReference aRef)
		{
			AlfaRefArray loclaCompRefs=ApplicationManager.GetLocalComponents(Cntx,aRef);

			AlfaDataSet ds=Cntx.GetDataSet(loclaCompRefs ,"Name,Version,StartDate,EndDate","Name,Version");
			Hashtable clHash=AlfaCore.ObjectLifeCycleManager.GetObjectsLifeCycleAsHash(Cntx,loclaCompRefs);
			for (int i=0;i<ds.Count;i++)
			{
				AlfaReference ref1=ds[i].Reference;
				string the_name=ds.GetCombinedString(i,"Name,Version"," v.",true);
				DateTime start = ds.GetDate(i, "StartDate");
				DateTime end = ds.GetDate(i, "EndDate");
				
				AlfaRefImage ri=new AlfaRefImage(ref1,the_name);
				AlfaGanttDiagramRow row=aParentRow.CreateRow(ri);
				objectColors.SetGanttRowStyle(row,ri.Reference);
				ObjectLifeCycleManagerHelper.FillGanttRow(Cntx,row,ref1,start,end,clHash,true);
				GetLifeCycleDef(ref1.ClassId);
			}
		}
	}
	
	/// <summary>
	/// Registered as a presentation handler with no members of its own; all behaviour comes from
	/// ObjectDiagramsDataSet.
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class SPL_DiagramsDataSet :  ObjectDiagramsDataSet
	{
		public SPL_DiagramsDataSet()
		{
		
		}	
		
	}
	
	/// <summary>
	/// Lists the platform elements of the base object with their dependencies, and creates a
	/// dependency from the selected element to one picked in a selector.
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class SPL_ElementDependencies:AlfaExecutable
	{
		AlfaReference baseRef=AlfaReference.Empty;

		public SPL_ElementDependencies()
		{
			
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject) 
		{
			try
			{
				anObject.MultiSelect=false;
				baseRef=anObject.BaseReference;
				string className=Cntx.GetClassName(anObject.BaseReference);
				
				// Left joins keep elements that have no component, tier or layer.
				AlfaSql sql=new AlfaSql("PlatformElement","PlatformElement.Name,PlatformElement.Version,Component.Name,Component.Version,PlatformTier.Name,PlatformLayer.Name","Component.Name,Component.Version");
				sql.Join=
				"LEFTJOIN Component ON Component.REFSTR = PlatformElement.Component\r\n"+
				"LEFTJOIN PlatformTier ON PlatformTier.REFSTR = PlatformElement.Tier\r\n"+
				"LEFTJOIN PlatformLayer ON PlatformLayer.REFSTR = PlatformElement.Layer";

				sql.Where="PlatformElement.Owner = '"+anObject.BaseReference + "'"; 

				AlfaDataSet ds=Cntx.GetDataSet(sql);

				AlfaDataSet resDs=Cntx.CreateDataSet("","");
				resDs.AddColumn("Component",AlfaValueType.String,false);
				resDs.AddColumn("Tier",AlfaValueType.String,false);
				resDs.AddColumn("Layer",AlfaValueType.String,false);
				resDs.AddColumn("DependentComponent",AlfaValueType.String,false);
				resDs.AddColumn("Description",AlfaValueType.String,false);

				for (int i = 0; i < ds.Count; i++)
				{
					AlfaDataSetRow row=resDs.AddEmptyRow();
					row.Reference=ds[i].Reference;
					string comp=ds.GetCombinedString(i,"PlatformElement.Name,PlatformElement.Version"," v.",true);
					// The element's own name and version label the row; the component's name and
					// version are used only when that label is empty.
					if (string.IsNullOrEmpty(comp))
					{
						comp=ds.GetCombinedString(i,"Component.Name,Component.Version"," v.",true);
					}
					row[resDs.GetColIndex("Component")].Set(comp);
					row[resDs.GetColIndex("Tier")].Set(ds.GetString(i,"PlatformTier.Name"));
					row[resDs.GetColIndex("Layer")].Set(ds.GetString(i,"PlatformLayer.Name"));
					
					//Get dependencies
					AlfaSql subSql=new AlfaSql("PlatformElementDependency","PlatformElementDependency.Description,Component.Name,Component.Version","Component.Name,Component.Version");
					subSql.Join=
					"INNERJOIN PlatformElement AS PE1 ON PE1.REFSTR = PlatformElementDependency.Element\r\n"+
					"INNERJOIN PlatformElement AS PE2 ON PE2.REFSTR = PlatformElementDependency.DependentElement\r\n"+
					"INNERJOIN Component ON Component.REFSTR = PE2.Component";
					
					// row still holds the element row here; it is reassigned only inside the loop
					// below.
					subSql.Where = "PE1.REFSTR = '" + row.Reference + "'"; 
					AlfaDataSet subDs=Cntx.GetDataSet(subSql);

					for (int j = 0; j < subDs.Count; j++)
					{
						row = resDs.AddEmptyRow();
						row.Reference =subDs[j].Reference;
						row[resDs.GetColIndex("DependentComponent")].Set(subDs.GetCombinedString(j,"Component.Name,Component.Version"," v.",true));
						row[resDs.GetColIndex("Description")].Set(subDs.GetString(j,"PlatformElementDependency.Description"));
					}
				}

				// create DataSetInfo
				resDs.Info = new AlfaDataSetInfo();
				// Column captions are translated, and each column gets the same width of 30.
				resDs.Info.CreateColInfo(SolTr.Translate("Component"),resDs.GetColIndex("Component"),30,true);
				resDs.Info.CreateColInfo(SolTr.Translate("Tier"), resDs.GetColIndex("Tier"),30,true);
				resDs.Info.CreateColInfo(SolTr.Translate("Layer"), resDs.GetColIndex("Layer"),30,true);
				resDs.Info.CreateColInfo(SolTr.Translate("Dependent Component"), resDs.GetColIndex("DependentComponent"),30,true);
				resDs.Info.CreateColInfo(SolTr.Translate("Description"), resDs.GetColIndex("Description"),30,true);

				anObject.DataSet=resDs;
			}
			catch(Exception e)
			{
				anObject.ErrorState.Set(e,AppError.None);
			}
		}

		/// <summary>
		/// Uses only the first selected row as the element; anInfo.Reference is the dependent
		/// element picked in the selector.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public void OnAddInstance(AlfaPresentationObject anObject,AlfaActionInfo anInfo)
		{
			try
			{
				AlfaRefArray selectedRefs=anObject.GetSelection();
				if (selectedRefs.Count==0)
				{
					return;
				}

				// An element may not depend on itself.
				if (selectedRefs[0].Equals(anInfo.Reference))
				{
					throw new AlfaSolutionException(SolTr.Translate("A dependency cannot be created for itself."));
				}

				AlfaInstance instance=Cntx.CreateInstance("PlatformElementDependency");
				if (instance == null)
				{
					throw new AlfaSolutionException(SolTr.Translate("You cannot create the object."));
				}
				instance.PutValue("Element",selectedRefs[0]);
				instance.PutValue("DependentElement",anInfo.Reference);
				// The new instance is handed back through anInfo and is not saved here.
				anInfo.Instance=instance;
			}
			catch(Exception e)
			{
				anObject.ErrorState.Set(e,AppError.None);
			}
		} 

		/// <summary>
		/// Requires exactly one PlatformElement to be selected, then offers the other elements of
		/// the same owner as dependency candidates.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
		public void OnGetSelector(AlfaPresentationObject anObject,AlfaActionInfo anInfo)
		{
			try
			{
				AlfaRefArray selection = anObject.GetSelection();
				if ( selection.Count!=1 )
				{
					throw new AlfaSolutionException(SolTr.Translate("You must select a component."));
				}
				string className=Cntx.GetClassName(selection[0]);
				if (className != "PlatformElement")
				{
					throw new AlfaSolutionException(SolTr.Translate("You must select a component."));
				}
				// The inner join to Component leaves out elements that have no component.
				AlfaSql sql=new AlfaSql("PlatformElement","Component.Name,Component.Version,PlatformTier.Name,PlatformLayer.Name","Component.Name,Component.Version");
				sql.Join=
				"INNERJOIN Component ON Component.REFSTR = PlatformElement.Component\r\n"+
				"LEFTJOIN PlatformTier ON PlatformTier.REFSTR = PlatformElement.Tier\r\n"+
				"LEFTJOIN PlatformLayer ON PlatformLayer.REFSTR = PlatformElement.Layer";

				sql.Where="PlatformElement.Owner = '"+anObject.BaseReference + "'"; 

				AlfaDataSet ds=Cntx.GetDataSet(sql);
				// Name and version are merged into the Component.Name column, joined by " v.".
				ds.JoinColumns("Component.Name,Component.Version","Component.Name"," v.");
				// The selected element is removed from the candidates, so it cannot be chosen as
				// its own dependent.
				ds.Rows.Remove(selection[0]);

				anInfo.SelectorInfo.SelectableClasses.Set("PlatformElement");
				anInfo.SelectorInfo.DataSet = ds;
				anInfo.SelectorInfo.MultiSelect = false;
				anInfo.SelectorInfo.Caption = "Select Dependent Element"; 
				anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
			}
			catch(Exception e)
			{
				anObject.ErrorState.Set(e,AppError.None);
			}
		}	
	}
}
