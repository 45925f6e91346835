/*
 * Builds a Gantt diagram that shows which applications provide business services, either for one
 * business function or for every function in a domain. It also maintains the Successor relation of
 * the shown object. OnGetData first works out the function set and reads TimeStep and ProviderType
 * from the context. It then runs one of two query-and-build branches that nest rows as function,
 * application, optionally support, then service. FillRowItems fills application and support rows
 * with TimeStatus bars colored by lifecycle phase. Afterwards a single-function diagram is
 * flattened, and the inherited ObjectsTimeSchedule helpers adjust the time range and add
 * milestones and a legend. OnAddInstance adds the Successor relation and OnExecuteAction removes
 * it, and every handler records exceptions in the object's ErrorState.
 */
#region Using directives
using System ;
using QuanoLix ;
using AlfaCore ;
using PrideRen ;
#endregion // End of Using directives

namespace ITPlanSolution
{
	/// <summary>
	/// Support interface for automatic load of 'ServiceProviderLifecycle' specialized instances
	/// </summary>
	[AlfaClassAttribute("PresentationObjectHandler")]
	public class DOM_ServiceProviderLifecycle : ObjectsTimeSchedule
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DOM_ServiceProviderLifecycle" /> class.
		/// </summary>
		public DOM_ServiceProviderLifecycle() : base()
		{
		}

		/// <summary>
		/// Responds to the OnGetData instance event.
		///</summary>
		[AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationGanttDiagram anObject)
		{
			// Any exception, including a failed query, is caught at the end and stored in
			// anObject.ErrorState, so the presentation gets an error state and nothing is thrown
			// to the caller.
			try
			{
				// The class of the base object decides the function set; for any class other than
				// BusinessFunction or Domain the array stays empty and the method returns at the
				// count check without building a diagram.
				string strClass = Cntx.GetClassName(anObject.BaseReference);
				AlfaRefArray baseRefArray = new AlfaRefArray();
				// When false, the diagram covers a single function, and the final step removes
				// that function level so its applications become top-level rows.
				bool bAllBusFunctions = false;

				switch(strClass)
				{
					case "BusinessFunction":
						baseRefArray.Add(anObject.BaseReference);
						bAllBusFunctions = false;
						break;
					case "Domain":
						AlfaSql bfSql =	new	AlfaSql("BusinessFunction"); 
						// Selects every BusinessFunction whose Domain relation contains the base
						// object, with the reference inlined into the filter text.
						bfSql.Where = "Domain CONTAINS '" + anObject.BaseReference + "'";
						baseRefArray =	Cntx.GetDataSet(bfSql).GetRowsReferences();
						bAllBusFunctions = true;
						break;
				}
				
				if(baseRefArray.Count == 0)
					return ;

				// An empty TimeStep defaults to Yearly.
				string strTimeStep = Cntx.GetStrValue(anObject.ContextReference, "TimeStep");
				if(strTimeStep == "")
					strTimeStep = "Yearly";
	
				string strProviderType = Cntx.GetStrValue(anObject.ContextReference, "ProviderType");
				// An empty ProviderType defaults to Potential; any value other than Potential or
				// Actual matches neither branch below, leaves GanttDiagram null and so produces no
				// diagram.
				if(strProviderType == "")
					strProviderType = "Potential";
	
				ReadGanttContext(anObject);
				SetGanttButtonState(anObject);
	
				// Cleared before building so that the null check at the end only sees a diagram
				// created by one of the branches.
				anObject.GanttDiagram =	null;
				ObjectLifeCycle	plannedLifeCycle = null;
				ObjectLifeCycle	supportLifeCycle = null;
	
				if(strProviderType == "Potential")
				{
					// Application lifecycle phases supply the colors of the TimeStatus bars on
					// application rows.
					plannedLifeCycle =	ObjectLifeCycleManager.GetClassLifeCycle(Cntx, "Application");
				
					// Sorting by function name, application name and version puts rows of the same
					// function and application next to each other, which the change-detection loop
					// below relies on to group them under one parent row.
					AlfaSql	servicesSql	= new AlfaSql("BusinessService", 
						"BusinessService.Name," +
						"BusinessService.Caption," +
						"BusinessService.Function," +
						"BusinessFunction.Name," +
						"Application.Name," +
						"Application.Version," +
						"Application.StartDate," +
						"Application.EndDate," +
						"Application.RefStr",
						"BusinessFunction.Name,Application.Name,Application.Version");
					// The inner joins drop services that have no providing application or no
					// function.
					servicesSql.Join =	" INNERJOIN Application ON BusinessService.Provider = Application.RefStr\r\n " +
						" INNERJOIN BusinessFunction ON BusinessService.Function = BusinessFunction.RefStr\r\n";
				
					// ContainsOR keeps services whose Function is any of the collected function
					// references.
					servicesSql.Where =	" BusinessService.Function ContainsOR " + baseRefArray.ToSqlString(); 	
					AlfaDataSet	servicesDataSet	=	Cntx.GetDataSet(servicesSql);
					BusinessServiceManager.ReplaceNameWithCaption(Cntx, servicesDataSet, "BusinessService.Name", "BusinessService.Caption");
					// The version is joined onto Application.Name with a space separator, so
					// application row labels read as name then version.
					servicesDataSet.JoinColumns("Application.Name,Application.Version", "Application.Name", " ");
					
					string strDiagramName =	"";
					SolutionCommonUtil.CreateDefaultGanttDiagram(Cntx, anObject, strDiagramName, strTimeStep,	AlfaGanttStyle.DetailedGantt);
			
					// TimeStatus rows are queried only when at least one application reference
					// exists; otherwise planDataSet stays null and FillRowItems adds no bars.
					AlfaRefArray refArray =	servicesDataSet.GetColumnRefArray("Application.RefStr");
					AlfaDataSet	planDataSet	=	null;
					if(refArray.Count >	0)
					{
						AlfaSql	planSql =	new	AlfaSql("TimeStatus", "StartDate,EndDate,Status,Owner", "StartDate"); 
						planSql.Where =	"Owner ContainsOR " + refArray.ToSqlString(); 
						planDataSet	=	Cntx.GetDataSet(planSql);
					}
			
					AlfaGanttDiagramRow currBusFunctionRow =	null;
					AlfaGanttDiagramRow currBusApplicationRow =	null;
					string strName = "";
					AlfaRefImage refImage = new AlfaRefImage();
					AlfaGanttItem itemApp = null;
			
					// Each dataset row is one service. For sorted rows F1/A1/S1, F1/A1/S2,
					// F1/A2/S3 the loop builds F1 > A1 > S1,S2 and F1 > A2 > S3, opening a new
					// parent row whenever the reference at that level changes.
					for(int	i =	0; i < servicesDataSet.Count;	++i)
					{
						AlfaReference busFunctionRef =	servicesDataSet.GetReference(i,	"BusinessService.Function");
	
						if(currBusFunctionRow == null ||
							!currBusFunctionRow.RefImage.Reference.Equals(busFunctionRef))
						{
							strName	= servicesDataSet.GetString(i, "BusinessFunction.Name"); 
							refImage = new AlfaRefImage(busFunctionRef);
							refImage.Image = strName;
							currBusFunctionRow = anObject.GanttDiagram.CreateRow(refImage);	
							objectColors.SetGanttRowStyle(currBusFunctionRow, refImage.Reference);
							currBusFunctionRow.Tag = busFunctionRef;
							// Resetting the current application forces a new application row under
							// the new function, even when the same application also served the
							// previous function.
							currBusApplicationRow = null;
						}
				
						AlfaReference busApplicationRef =	servicesDataSet.GetReference(i,	"Application.RefStr");
	
						if(currBusApplicationRow == null ||	!currBusApplicationRow.RefImage.Reference.Equals(busApplicationRef))
						{
							strName	=	servicesDataSet.GetString(i, "Application.Name"); 
							refImage =	new	AlfaRefImage(busApplicationRef);
							refImage.Image = strName;
						
							currBusApplicationRow =	currBusFunctionRow.CreateRow(refImage);
							objectColors.SetGanttRowStyle(currBusApplicationRow, refImage.Reference);
							// Application and service rows carry the function reference as Tag,
							// and the pruning pass compares that Tag with the function row's Tag.
							currBusApplicationRow.Tag = busFunctionRef;
	
							// Lifecycle status bars are added first, then a plain start-to-end
							// line for the application's own dates.
							FillRowItems(currBusApplicationRow,	planDataSet, busApplicationRef,	plannedLifeCycle);
					
							GetLifeCycleDef(busApplicationRef.ClassId);
				
							DateTime startDate	= servicesDataSet.GetDate(i, "Application.StartDate");
							DateTime endDate	= servicesDataSet.GetDate(i, "Application.EndDate");	
				
							// DateTime.MinValue marks an unset date, so the line is added only
							// when both start and end are set.
							if(startDate !=	DateTime.MinValue && endDate !=	DateTime.MinValue)
							{
								itemApp	= new AlfaGanttItem(Cntx.ModelSource.GuiScheme,
									startDate,
									endDate);
								itemApp.ItemType =	AlfaGanttItemType.StartEndLine;
								itemApp.SetDefaultTimeLineColor(Cntx, null);
								currBusApplicationRow.Items.Add(itemApp);
							}
						}
				
						// Add one row for each service 
						AlfaReference serviceRef =	servicesDataSet[i].Reference;
						strName =	servicesDataSet.GetString(i, "BusinessService.Name"); 
						refImage =	new	AlfaRefImage(serviceRef);
						refImage.Image = strName;
			
						// currBusApplicationRow cannot be null here because the application check
						// above creates one whenever it is null.
						AlfaGanttDiagramRow	busServiceRow =	currBusApplicationRow.CreateRow(refImage);
						busServiceRow.Tag =	busFunctionRef;
						objectColors.SetGanttRowStyle(busServiceRow, refImage.Reference);
					}
			
					// Remove all rows (applications) with only one row (service) and the same owner business function  
					for(int	j =	0; j < anObject.GanttDiagram.Rows.Count; ++j)
					{
						AlfaGanttDiagramRow	busFunctionRow = anObject.GanttDiagram.Rows[j];
						for(int	k =	0; k < busFunctionRow.Rows.Count; ++k)
						{
							AlfaGanttDiagramRow	busApplRow = busFunctionRow.Rows[k];
							// An application with exactly one service whose Tag matches the
							// function's Tag loses that child and is marked childless, so A1 with
							// only S1 collapses to the single row A1, while A1 with S1 and S2
							// keeps both.
							if(busApplRow.Rows.Count == 1)
							{
								AlfaGanttDiagramRow busServRow = busApplRow.Rows[0]; 
								if(busFunctionRow.Tag.Equals(busServRow.Tag))
								{
									// Only the child is removed, so the application row stays in
									// busFunctionRow.Rows and index k remains valid.
									busApplRow.Rows.RemoveAt(0);
									busApplRow.HasChildren = false;
								}
							}
						}
					}
				}
		
				if(strProviderType == "Actual")
				{
					// The Actual branch adds a BusinessSupport level between application and
					// service, with its bars colored by the BusinessSupport lifecycle.
					plannedLifeCycle =	ObjectLifeCycleManager.GetClassLifeCycle(Cntx, "Application");
					supportLifeCycle =	ObjectLifeCycleManager.GetClassLifeCycle(Cntx, "BusinessSupport");
				
					AlfaSql	servicesSql	= new AlfaSql("BusinessService", 
						"BusinessService.Name," +
						"BusinessService.Caption," +
						"BusinessService.Function," +
						"BusinessFunction.Name," +
						"Application.Name," +
						"Application.Version," +
						"Application.StartDate," +
						"Application.EndDate," +
						"Application.RefStr," +
						"BusinessSupport.XObject," +
						"BusinessSupport.YObject," +
						"BusinessSupport.StartDate," +
						"BusinessSupport.EndDate," +
						"BusinessSupport.RefStr",
						"BusinessFunction.Name,Application.Name,Application.Version,BusinessSupport.RefStr");

					// The third join keeps only services that have a BusinessSupport whose Object
					// is the providing application and whose BusinessServices includes the
					// service. The trailing BusinessSupport.RefStr sort key keeps rows of the same
					// support together.
					servicesSql.Join =	" INNERJOIN Application ON BusinessService.Provider = Application.RefStr\r\n " +
						" INNERJOIN BusinessFunction ON BusinessService.Function = BusinessFunction.RefStr\r\n " +
						" INNERJOIN BusinessSupport ON (AND BusinessSupport.Object = Application.RefStr BusinessSupport.BusinessServices = BusinessService.RefStr)\r\n";

					servicesSql.Where =	" BusinessService.Function ContainsOR " + baseRefArray.ToSqlString(); 	
					AlfaDataSet	servicesDataSet	=	Cntx.GetDataSet(servicesSql);
					BusinessServiceManager.ReplaceNameWithCaption(Cntx, servicesDataSet, "BusinessService.Name", "BusinessService.Caption");

					servicesDataSet.JoinColumns("Application.Name,Application.Version", "Application.Name", " ");
				
					// Unlike the Potential branch, this one passes a translated diagram name.
					string strDiagramName =	SolTr.Translate("Business Service Provider Lifecycle");
					SolutionCommonUtil.CreateDefaultGanttDiagram(Cntx, anObject, strDiagramName, strTimeStep, AlfaGanttStyle.DetailedGantt);
				
					AlfaRefArray refArray =	servicesDataSet.GetColumnRefArray("Application.RefStr");
					AlfaDataSet	planDataSet	=	null;
					if(refArray.Count >	0)
					{
						AlfaSql	planSql =	new	AlfaSql("TimeStatus", "StartDate,EndDate,Status,Owner", "StartDate"); 
						planSql.Where =	"Owner ContainsOR " + refArray.ToSqlString(); 
						planDataSet	=	Cntx.GetDataSet(planSql);
					}
			
					// Support TimeStatus rows are queried separately, so support rows get their
					// own phase bars.
					AlfaRefArray supportArray = servicesDataSet.GetColumnRefArray("BusinessSupport.RefStr");
					AlfaDataSet	supportDataSet	= null;
					// Get the timespan of the support
					if(supportArray.Count > 0)
					{
						AlfaSql	supportSql = new AlfaSql("TimeStatus", "StartDate,EndDate,Status,Owner", "StartDate"); 
						supportSql.Where = "Owner ContainsOR " + supportArray.ToSqlString(); 
						supportDataSet = Cntx.GetDataSet(supportSql);
					}
				
					// Get names of related persons (Name, Position)
					AlfaRefArray xObjectArray = servicesDataSet.GetColumnRefArray("BusinessSupport.XObject");
					// Empty and duplicate references are removed before the names are fetched, so
					// each person or position is read once.
					xObjectArray.RemoveEmpty();
					xObjectArray.RemoveDuplications();
					AlfaRefArray yObjectArray = servicesDataSet.GetColumnRefArray("BusinessSupport.YObject");
					yObjectArray.RemoveEmpty();
					yObjectArray.RemoveDuplications();
					AlfaDataSet	xObjectDataSet = Cntx.GetDataSet(xObjectArray, "Name", "Name");
					AlfaDataSet	yObjectDataSet = Cntx.GetDataSet(yObjectArray, "Name", "Name");
					// The computed support label goes into a new column, so the building loop can
					// read it like any other field.
					servicesDataSet.AddColumn("BusinessSupport.Name", AlfaValueType.String, false);
				
					string strSupportName = "";
					// Each label joins the X name and the Y name: with both present it is "X / Y",
					// with one present it is that name alone, and with neither the column is left
					// unset. A reference not found gives index -1 and adds nothing.
					for(int	i =	0; i < servicesDataSet.Count;	++i)
					{
						strSupportName = "";

						// Get X (Person)
						AlfaReference xObject = servicesDataSet.GetReference(i, "BusinessSupport.XObject");
						int iRow = xObjectDataSet.Rows.IndexOf(xObject);
						if(iRow != -1)
							strSupportName = xObjectDataSet.GetString(iRow,"Name");
					
						// Get Y (Position)
						xObject = servicesDataSet.GetReference(i, "BusinessSupport.YObject");
						iRow = yObjectDataSet.Rows.IndexOf(xObject);
						if(iRow != -1)
						{
							string aYObject = yObjectDataSet.GetString(iRow, "Name");
							// An empty Y name is skipped, so no dangling separator is produced.
							if(aYObject != "")
							{
								if(strSupportName != "")
									strSupportName += " / ";
								strSupportName += aYObject;
							}
						}
						
						if(strSupportName != "")
							servicesDataSet.SetValue(i, "BusinessSupport.Name", strSupportName);
					}
				
			
					AlfaGanttDiagramRow currBusFunctionRow =	null;
					AlfaGanttDiagramRow currBusApplicationRow =	null;
					AlfaGanttDiagramRow currBusSupportRow =	null;
					string strName = "";
					AlfaRefImage refImage = new AlfaRefImage();
					AlfaGanttItem itemApp = null;
						
					// This uses the same grouping as the Potential branch with a third level. A
					// new row is opened for function, application and support whenever that
					// reference changes from the current row at the same level.
					for(int	i =	0; i < servicesDataSet.Count;	++i)
					{
						AlfaReference busFunctionRef = servicesDataSet.GetReference(i, "BusinessService.Function");
	
						if(currBusFunctionRow == null ||
							!currBusFunctionRow.RefImage.Reference.Equals(busFunctionRef))
						{
							strName	=	servicesDataSet.GetString(i, "BusinessFunction.Name"); 
							refImage =	new	AlfaRefImage(busFunctionRef);
							refImage.Image = strName;
							currBusFunctionRow = anObject.GanttDiagram.CreateRow(refImage);	
							objectColors.SetGanttRowStyle(currBusFunctionRow, refImage.Reference);
							currBusFunctionRow.Tag = busFunctionRef;
							currBusApplicationRow = null;
							// Clearing the lower current rows forces fresh application and support
							// rows under a new parent, so a support shared by two applications
							// appears under each of them.
							currBusSupportRow = null;
						}
				
						AlfaReference busApplicationRef	=	servicesDataSet.GetReference(i, "Application.RefStr");
	
						if(currBusApplicationRow == null ||
							!currBusApplicationRow.RefImage.Reference.Equals(busApplicationRef))
						{
							strName =	servicesDataSet.GetString(i, "Application.Name"); 
							refImage = new AlfaRefImage(busApplicationRef);
							refImage.Image = strName;
							currBusApplicationRow =	currBusFunctionRow.CreateRow(refImage);
							objectColors.SetGanttRowStyle(currBusApplicationRow, refImage.Reference);
							currBusApplicationRow.Tag = busFunctionRef;

							FillRowItems(currBusApplicationRow, planDataSet, busApplicationRef, plannedLifeCycle);
				
							DateTime startDate = servicesDataSet.GetDate(i, "Application.StartDate");
							DateTime endDate = servicesDataSet.GetDate(i, "Application.EndDate");	
				
							if(startDate != DateTime.MinValue && endDate != DateTime.MinValue)
							{
								itemApp	= new AlfaGanttItem(Cntx.ModelSource.GuiScheme,
									startDate,
									endDate);
								itemApp.ItemType = AlfaGanttItemType.StartEndLine;
								itemApp.SetDefaultTimeLineColor(Cntx, null);
								currBusApplicationRow.Items.Add(itemApp);
							}
							currBusSupportRow = null;
						}
				
						// Add one row for each business support
						AlfaReference supportRef = servicesDataSet.GetReference(i, "BusinessSupport.RefStr");
						// Support rows are labelled with the computed name and filled with support
						// TimeStatus bars. They also get a start-to-end line when both support
						// dates are set.
						if(currBusSupportRow == null ||
							!currBusSupportRow.RefImage.Reference.Equals(supportRef))
						{
							strName = servicesDataSet.GetString(i,"BusinessSupport.Name"); 
							refImage = new AlfaRefImage(supportRef);
							refImage.Image = strName;
							currBusSupportRow =	currBusApplicationRow.CreateRow(refImage);
							objectColors.SetGanttRowStyle(currBusSupportRow, refImage.Reference);
							currBusSupportRow.Tag = busFunctionRef;

							FillRowItems(currBusSupportRow, supportDataSet, supportRef, supportLifeCycle);

							DateTime startDate = servicesDataSet.GetDate(i, "BusinessSupport.StartDate");
							DateTime endDate = servicesDataSet.GetDate(i, "BusinessSupport.EndDate");	
				
							if(startDate != DateTime.MinValue && endDate != DateTime.MinValue)
							{
								itemApp	= new AlfaGanttItem(Cntx.ModelSource.GuiScheme,
									startDate,
									endDate);
								itemApp.ItemType = AlfaGanttItemType.StartEndLine;
								itemApp.SetDefaultTimeLineColor(Cntx, null);
								currBusSupportRow.Items.Add(itemApp);
							}
						}
											
						// Add one row for each service 
						AlfaReference serviceRef =	servicesDataSet[i].Reference;
						strName =	servicesDataSet.GetString(i, "BusinessService.Name"); 
						refImage =	new	AlfaRefImage(serviceRef);
						refImage.Image = strName;
			
						// The support check above sets currBusSupportRow whenever it is null, so
						// every service gets a support parent.
						AlfaGanttDiagramRow	busServiceRow =	currBusSupportRow.CreateRow(refImage);
						busServiceRow.Tag =	busFunctionRef;
						objectColors.SetGanttRowStyle(busServiceRow, refImage.Reference);
					}
			
					// Remove all rows (business supports) with only one row (service) and the same owner business function  
					for(int	j =	0; j < anObject.GanttDiagram.Rows.Count; ++j)
					{
						AlfaGanttDiagramRow	busFunctionRow = anObject.GanttDiagram.Rows[j];
						for(int	k =	0; k < busFunctionRow.Rows.Count; ++k)
						{
							AlfaGanttDiagramRow	busApplRow = busFunctionRow.Rows[k];
							
							for(int	m =	0; m < busApplRow.Rows.Count; ++m)
							{
								AlfaGanttDiagramRow busServRow = busApplRow.Rows[m]; 
								// Pruning here works one level deeper: a support row with exactly
								// one service of the same function loses that service row, and
								// application rows are left as they are.
								if(busServRow.Rows.Count == 1)
								{
									AlfaGanttDiagramRow busServRow2 = busServRow.Rows[0]; 
									if(busFunctionRow.Tag.Equals(busServRow2.Tag))
									{
										busServRow.Rows.RemoveAt(0);
										busServRow.HasChildren = false;
									}
								}
							}
						}
					}
				}
								
				// This is skipped when ProviderType matched neither branch.
				if(anObject.GanttDiagram !=	null)
				{
					// For a single BusinessFunction, the top-level rows are copied out, the top
					// level is cleared, and their children are re-added as top-level rows. For
					// example, one function with applications A1 and A2 ends up as two top rows,
					// A1 and A2. The copy is needed because Rows is cleared before the children
					// are re-added.
					if(!bAllBusFunctions)
					{
						AlfaGanttDiagramRowArray rowArray = new	AlfaGanttDiagramRowArray();
						int	iRowCount = anObject.GanttDiagram.Rows.Count; 
						for(int	i =	0; i < iRowCount; ++i)
							rowArray.Add(anObject.GanttDiagram.Rows[i]);
		
						anObject.GanttDiagram.Rows.Clear();
						for(int	i =	0; i < rowArray.Count; ++i)
						{
							AlfaGanttDiagramRow	row	= rowArray[i];
							int	iRowCount1 = row.Rows.Count; 
							for(int	j =	0; j < iRowCount1; ++j)
								anObject.GanttDiagram.Rows.Add(row.Rows[j]);
						}
		
						// RescanRowsTree is called after the rows have been re-parented.
						anObject.GanttDiagram.RescanRowsTree();
					}
				
					// Range adjustment runs first, then the optional enterprise milestones, then
					// the legend.
					AdjustDiagramBeginEnd(anObject);
					
					if(bShowEnterpriseMilestones)
						CreateEnterpriseMilestones(anObject);
				
					CreateGanttLegend(anObject);
				}
			}
			catch(Exception anEx)
			{
				anObject.ErrorState.Set(anEx, AppError.Error);
			}
		}

		/// <summary>
		/// Fills the gantt row by predefined color items.
		/// </summary>
		/// <param name="aGanttRow"> The SOM gantt row.</param>
		/// <param name="dsPlan"> The data set plan.</param>
		/// <param name="anObjRef">The reference to the object.</param>
		private void FillRowItems(AlfaGanttDiagramRow aGanttRow, AlfaDataSet dsPlan, AlfaReference anObjRef, ObjectLifeCycle aPlanDef)
		{
			AlfaGanttItem ganttItem = null;
			// A null plan set means no TimeStatus query ran, so the row gets no status bars.
			if( dsPlan != null )
			{
				// Retrieve plans of the organisation
				AlfaDataSetRowArray dsRowArray = dsPlan.FindRowsByValue("Owner", new AlfaRefValue(anObjRef) );
				// Each TimeStatus row owned by anObjRef becomes one bar from StartDate to EndDate,
				// and the column indexes are looked up once before the loop.
				if( dsRowArray != null && dsRowArray.Count > 0)
				{
					int iStartDateIndex = dsPlan.GetColIndex("StartDate");
					int	iEndDateIndex = dsPlan.GetColIndex("EndDate");
					int iStatusIndex = dsPlan.GetColIndex("Status");
					for( int i = 0; i < dsRowArray.Count; ++i )
					{
						AlfaDataSetRow dsRow = dsRowArray[i] as AlfaDataSetRow;
						DateTime	dtStartDate	= dsRow.GetDate(iStartDateIndex);
						DateTime	dtEndDate =	dsRow.GetDate(iEndDateIndex);
						string		strStatus = dsRow.GetString(iStatusIndex, true);
						// The bar label uses the translated status, while the color lookup below
						// uses the untranslated value.
						AlfaRefImage	refImage = new AlfaRefImage(dsRow.Reference,Tr.TranslateMM(strStatus));
						ganttItem = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, refImage, dtStartDate, dtEndDate);

						// The color comes from the lifecycle phase that matches the status;
						// without a lifecycle or a matching phase the item keeps its default
						// color.
						if( aPlanDef != null )
						{
							ObjectPhase objectPlan = aPlanDef.GetObjectStatusDef(strStatus);
							if( objectPlan != null )
								ganttItem.Color = objectPlan.Color;
						}
						aGanttRow.Items.Add(ganttItem);
					}
				}
			}
		}

		/// <summary>
		/// Responds to the OnAddInstance instance event.
		///</summary>
		[AlfaMethodAttribute("PresentationObjectHandler", "OnAddInstance")]
		public void OnAddInstance(
			AlfaPresentationObject anObject,
			AlfaActionInfo	anInfo)
		{
			try
			{
				// Making the shown object its own successor is rejected with a translated message;
				// the exception is caught below and surfaces through ErrorState, so no relation is
				// added.
				if(anInfo.Reference.Equals(anObject.BaseReference))
					throw new AlfaSolutionException(SolTr.Translate("A component cannot be a successor version of itself. Please redefine the successor version of the selected component."));
			
				// Add a new element to the gantt diagram (successor) 
				Cntx.AddRelation(anObject.BaseReference, "Successor", anInfo.Reference);

			}
			catch(Exception anEx)
			{
				anObject.ErrorState.Set(anEx, AppError.Error);
			}
		}

		[AlfaMethodAttribute("PresentationObjectHandler", "OnExecuteAction")]
		public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Only RemoveSuccessor is handled here, and every other action goes to the base
				// handler.
				if(anInfo.Name == "RemoveSuccessor")
				{
					AlfaReference successorRef = Cntx.GetRefValue(anObject.BaseReference, "Successor");
					// When no Successor is set, nothing changes and no message is set.
					if(! successorRef.IsEmpty)
					{
						// Remove the successor relation
						Cntx.RemoveRelation(anObject.BaseReference, "Successor", successorRef);

						// Reinsert the object into the table or gantt diagram
						anInfo.NextOperation = ButtonOperation.Operation_Insert;
						anInfo.Message = SolTr.Translate("The successor has been removed.");
					}
				}
				else
				{
					base.OnExecuteAction(anObject, anInfo);
				}
			}
			catch(Exception anEx)
			{
				anObject.ErrorState.Set(anEx, AppError.Error);
			}
		}
	}
}
