/*
 * Builds a Gantt diagram of the StandardPlatform objects in the base domain, with one row per
 * platform. OnGetData gets the domain's platforms through DomainManager and loads their name,
 * version, dates and state, sorted by name and version. It drops any platform that does not match
 * the context's ObjectState filter. ObjectLifeCycleManagerHelper fills each remaining row from a
 * lifecycle table built once for all platforms. The inherited helpers then adjust the range and
 * optionally sort the rows, add milestones and draw a legend.
 */
#region Using directives
using System ;
using System.Collections ;
using QuanoLix ;
using AlfaCore ;
using PrideRen ;
#endregion // End of Using directives

namespace ITPlanSolution
{
	/// <summary>
	/// Support interface for automatic load of 'StandardPlatformsLifecycle' specialized instances
	/// </summary>
	[AlfaClassAttribute("PresentationObjectHandler")]
	public class DOM_StandardPlatformsLifecycle : ObjectsTimeSchedule
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DOM_StandardPlatformsLifecycle" /> class.
		/// </summary>
		public DOM_StandardPlatformsLifecycle() : base()
		{
		}

		/// <summary>
		/// Responds to the OnGetData instance event.
		///</summary>
		[AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationGanttDiagram anObject)
		{
			try
			{
				string strTimeStep = Cntx.GetStrValue(anObject.ContextReference, "TimeStep");
				string strObjState = Cntx.GetStrValue(anObject.ContextReference, "ObjectState", false);

				ReadGanttContext(anObject);
				SetGanttButtonState(anObject);
					
				anObject.GanttDiagram =	null;		
					
				DomainManager	dm = new DomainManager(Cntx);
				AlfaDataSet sortedDs = dm.GetDomainObjectsDataSet(anObject.BaseReference, "StandardPlatform", false, null, null); 
								
				// Returns with no diagram when the domain has no platforms.
				if( AlfaDataSet.IsNullOrEmpty(sortedDs) == true )
					return ;
					
				AlfaRefArray refArray = sortedDs.GetRowsReferences(); 
				if(refArray.Count == 0 )
					return ;

				AlfaDataSet	ds = Cntx.GetDataSet(refArray, "Name,Version,StartDate,EndDate,ObjectState", "Name,Version");
						
				// Iterating backwards keeps the indexes valid while rows are removed; an empty
				// ObjectState keeps every row.
				for(int	i =	ds.Count - 1; i	>= 0; --i)
				{
					if(strObjState != "" && strObjState != ds.GetString(i, "ObjectState", false))
						ds.Rows.RemoveAt(i);
				}
		
				// The lifecycle table is built once for every remaining platform and passed to
				// each row fill.
				Hashtable symbolTable = ObjectLifeCycleManager.GetObjectsLifeCycleAsHash(Cntx, ds.GetRowsReferences());
				string strDiagramName =	"";
				anObject.GanttDiagram =	null;
				SolutionCommonUtil.CreateDefaultGanttDiagram(Cntx, anObject, strDiagramName, strTimeStep, AlfaGanttStyle.DetailedGantt);
				
				for(int	i =	0; i < ds.Count; ++i)
				{
					// Labels join name and version with " v.", so Name "Base" and Version "2" give
					// "Base v.2".
					AlfaRefImage refImage =	ds.GetRefImage(i, "Name,Version", " v.");
					DateTime startDate=	ds.GetDate(i, "StartDate");
					DateTime	endDate	= ds.GetDate(i, "EndDate");	
						
					GetLifeCycleDef(refImage.ClassId);
					
					AlfaGanttDiagramRow last_row = anObject.GanttDiagram.CreateRow(refImage);
					objectColors.SetGanttRowStyle(last_row, last_row.RefImage.Reference);
					ObjectLifeCycleManagerHelper.FillGanttRow(Cntx, last_row, refImage.Reference, startDate, endDate, symbolTable, true);
				}
							
				AdjustDiagramBeginEnd(anObject);
				if(bSortSchedule)
					GanttDiagramManager.SortSchedule(anObject.GanttDiagram, bSortByDate);
				if(bShowEnterpriseMilestones)
					CreateEnterpriseMilestones(anObject);
				CreateGanttLegend(anObject);
			}
			catch(Exception anEx)
			{
				anObject.ErrorState.Set(anEx, AppError.Error);
			}
		}
	}
}
