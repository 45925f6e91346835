using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using MibeNor;
using System;
using System.Collections;
using System.Data;
using System.Text;



namespace ITPlanSolution
{
	/// <summary>
	/// A component usage lifecycle gantt diagram displays a selected component usage lifecycle by showing the 'Object evolution' 
	/// of the subscribed objects. For example you can create a component usage lifecycle of a Smartphone device to visualize the 
	/// lifecycles of the subscribed CPU, RAM, OS.
	/// </summary>
	[AlfaClassAttribute ("PresentationObjectHandler")]
	public class COM_UsageGantt : COM_Lifecycle
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		public COM_UsageGantt ()
		{
		}

		#region event handlers
		
		
		/// <summary>
		/// OnGetData gets the data for the gantt diagram. This data includes the base item, its vendor product
		/// and the lifecycles of the objects used by the base item.
		/// </summary>
		/// <param name="anObject">Selected diagram object in the model tree.</param>
		[AlfaMethodAttribute ("PresentationObjectHandler", "OnGetData")]
		public void OnGetData (AlfaPresentationGanttDiagram anObject)
		{
			try
			{
				// The object state filters the usage data; the time step sets the diagram scale.
				string sObjState = Cntx.GetStrValue (anObject.ContextReference, "ObjectState", false);
				string sTimeStep = Cntx.GetStrValue (anObject.ContextReference, "TimeStep");

																						// Reset cached diagram 
				anObject.GanttDiagram = null;

																						// First, read gantt definition context, build the utility stuff
				ReadGanttContext (anObject);
																						// Set button states
				SetGanttButtonState (anObject);
																							// Read base item data
				AlfaDataSet baseItemData = Cntx.GetDataSet (anObject.BaseReference, "Name,Version,VendorProduct,StartDate,EndDate", "");
																						// If not found then no lifecycle
				if (baseItemData.Count == 0)
					return;
																						// Read vendor product data if exists
				AlfaDataSet vendorProductData = null;
				AlfaReference vendorRef = baseItemData.GetReference (0, "VendorProduct");
				// The vendor product is optional; vendorProductData stays null when the reference
				// is empty, and later steps check for that.
				if (!vendorRef.IsEmpty) 
					vendorProductData = Cntx.GetDataSet (vendorRef, "Name,Version,StartDate,EndDate", "");

																						// Read usage data
				AlfaDataSet usageData = COM_UsageReport.GetUsageDataSet (Cntx, anObject.BaseReference, sObjState, false, false);
				// Expanding makes every nested usage row visible to Count and indexing, so the
				// loop below walks the whole tree in order.
				usageData.ExpandAllRows ();

																						// For the subscribed objects build up their life-cycles 
				string sLifeCycleName = SolTr.Translate ("Component Usage Lifecycle");
				SolutionCommonUtil.CreateDefaultGanttDiagram(Cntx, anObject, sLifeCycleName, sTimeStep, AlfaGanttStyle.DetailedGantt);
				AlfaGanttDiagram ganttDiagram = anObject.GanttDiagram;
				
																						// Find all interested endpoint classes
				AlfaStrArray sac = new AlfaStrArray ();
				// The class list decides which lifecycle definitions get built, so it must include
				// the base item's class and, when present, the vendor product's class as well as
				// the usage classes.
				sac = usageData.GetColumnStrArray ("ClassName", false);
				sac.RemoveDuplications ();
				sac.Adjoin (Cntx.GetClassName (anObject.BaseReference));
				if (vendorProductData != null)
					sac.Adjoin (Cntx.GetClassName (vendorRef));

																						// Collect involved objects references
				AlfaRefArray refArray = baseItemData.GetRowsReferences ();
				if (!AlfaDataSet.IsNullOrEmpty (vendorProductData))
					refArray.Add (vendorProductData.GetRowsReferences ());
				if (!AlfaDataSet.IsNullOrEmpty (usageData))
					refArray.Add (usageData.GetRowsReferences ());
				// Empty references are dropped and duplicates merged, so a component used several
				// times is looked up only once.
				refArray.RemoveEmpty ();
				refArray.RemoveDuplications ();

																						// Get the lifecycles of the involved objects
				Hashtable ht = ObjectLifeCycleManager.GetObjectsLifeCycleAsHash(Cntx, refArray);

																						// Create LifeCycleDef for each defined class type first
				for (int i = 0; i < sac.Count; i++)
				{
					string clsName = sac [i];
					int clsId = Cntx.GetClassId (clsName);
					ObjectLifeCycle lcDef = GetLifeCycleDef (clsId);
				}
				
																						// Create GanttDiagramRow for the base item
				AlfaRefImage parentRefImage = null;
				AlfaGanttDiagramRow baseItemRow = null, childItemRow = null;
				DateTime beginDate, endDate;

				parentRefImage = baseItemData.GetRefImage (0, "Name,Version", " v.");
				beginDate = baseItemData.GetDate (0, "StartDate");
				endDate = baseItemData.GetDate (0, "EndDate");

				baseItemRow = ganttDiagram.CreateRow (parentRefImage);						// Create GanttDiagramRow for base item (level 0)	
				objectColors.SetGanttRowStyle (baseItemRow, parentRefImage.Reference );
				ObjectLifeCycleManagerHelper.FillGanttRow (Cntx, baseItemRow, parentRefImage.Reference, beginDate, endDate, ht, true);

																						// Create GanttDiagramRow for vendor product (level 1)
				if (!AlfaDataSet.IsNullOrEmpty (vendorProductData))
				{
					parentRefImage = vendorProductData.GetRefImage  (0, "Name,Version", " v.");
					beginDate = vendorProductData.GetDate (0, "StartDate");
					endDate = vendorProductData.GetDate (0, "EndDate");

					// The vendor product becomes a child of the base item row, so it is drawn one
					// level below the item.
					childItemRow = baseItemRow.CreateRow (parentRefImage);
					
					objectColors.SetGanttRowStyle (childItemRow, parentRefImage.Reference  );
					ObjectLifeCycleManagerHelper.FillGanttRow (Cntx, childItemRow, parentRefImage.Reference, beginDate, endDate, ht, true);
				}

						                                            // Create Gantt rows for the usage data
				baseItemRow = null;

				// Level-0 usage rows act as group headers labelled by class and get no lifecycle;
				// deeper rows attach to the most recent header.
				for (int i = 0; i < usageData.Count; i++)
				{
					AlfaReference eachRef = usageData [i].Reference;
					string eachClass = usageData.GetString(i, "ClassName");

					if (usageData [i].Level == 0)
					{
						parentRefImage = usageData.GetRefImage (i, "Class", "");
						baseItemRow = ganttDiagram.CreateRow (parentRefImage);
						objectColors.SetGanttRowStyle (baseItemRow, parentRefImage.Reference );
					}
					else if (baseItemRow != null)
					{
						parentRefImage = usageData.GetRefImage (i, "Name", "");
						beginDate = usageData.GetDate (i, "StartDate");
						endDate = usageData.GetDate (i, "EndDate");

						childItemRow = baseItemRow.CreateRow (parentRefImage);

						// Component rows are styled by class name, whereas header rows are styled
						// by reference.
						objectColors.SetGanttRowStyle (childItemRow, eachClass);
						ObjectLifeCycleManagerHelper.FillGanttRow (Cntx, childItemRow, parentRefImage.Reference, beginDate, endDate, ht, true);

					}
				}
				

																						// Adjust start and end dates
				AdjustDiagramBeginEnd (anObject);
																						// Create the enterprise milestones 
				if (bShowEnterpriseMilestones)
					CreateEnterpriseMilestones (anObject);
				
				CreateGanttLegend (anObject);

			}
			catch (Exception exc)
			{
				// Any failure is recorded on the diagram as recoverable rather than thrown to the
				// caller.
				anObject.ErrorState.Set(exc,AppError.Error);
			}
		}
		#endregion//event handlers
	}
}
