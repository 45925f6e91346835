/*
 * Builds a table of business processes, optionally listing under each process the services it
 * provides and the applications that provide or consume those services. OnGetData reads the report
 * type, application state and depth from the context. It then gathers the starting processes by
 * the class of the base object and lays out one column per process level plus service and
 * application columns. Finally it calls BuildProcessRow for each starting process, which appends
 * the process row, its service and application rows, then recurses into sub-processes until the
 * depth is reached.
 */
using System;
using AlfaCore;
using PrideRen;
using QuanoLix;

namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
	public class PROC_ServicesReport : AlfaExecutable 
	{
		public PROC_ServicesReport()
		{
		}

		//Create report
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				string repType = Cntx.GetStrValue(((AlfaPresentationObject)anObject).ContextReference, "ProcessReportType");
				string status = Cntx.GetStrValue(((AlfaPresentationObject)anObject).ContextReference, "ObjectState", false);
				// Only the part before the first dot picks the report type.
				AlfaStrArray repTypes = new AlfaStrArray(repType, '.');
				if (repTypes.Count > 0)
					repType = repTypes[0];

				// false - process descriptor; true - qrocess services true - process services and application 
				bool isServices = false;
				// The types build on each other: 2 shows services, 3 also shows providing
				// applications, and 4 takes the applications from the providers of consumed
				// services instead. Any other value shows processes only.
				bool isApplications = false;
				bool isConsumedServices = false;
				// display services
				if (repType == "2")
				{
					isServices = true;
				}
				// show Services and Apllications produced this services
				if (repType == "3")
				{
					isServices = true;
					isApplications = true;
				}
				// show Services and Apllications consummed this services
				if (repType == "4")
				{
					isServices = true;
					isApplications = true;
					isConsumedServices = true;
				}

				int level = Cntx.GetIntValue(((AlfaPresentationObject)anObject).ContextReference, "ProcessLevel");
				// A missing value (Int32.MinValue) and any value below 1 both give depth 1, so at
				// least the starting processes are shown.
				if (level == Int32.MinValue)
					level = 1;
				if (level < 1)
					level = 1;
				
				// Get list of business processes references
				AlfaRefArray procRefs = new AlfaRefArray();
				string baseObjClass = Cntx.GetClassName(((AlfaPresentationObject)anObject).BaseReference);
				// An org unit uses its Processes directly, and a process model expands its
				// Processes through ConsistsOf into the whole tree. A single process is used
				// alone, and any other class leaves the list empty.
				switch (baseObjClass)
				{
					case "OrgaUnit":
					{
						procRefs = Cntx.GetRefArrayValue(((AlfaPresentationObject)anObject).BaseReference, "Processes");
					}
					break;
					case "BusinessProcessModel":
					{
						procRefs = Cntx.GetRefArrayValue(((AlfaPresentationObject)anObject).BaseReference, "Processes");
						AlfaDataTree processTree = new AlfaDataTree();
						processTree.AddClassEntry("BusinessProcess", "ConsistsOf", "");
						Cntx.GetDataTree(procRefs, processTree);
						procRefs = processTree.GetAllNodes().GetReferences();
					}
					break;
					case "BusinessProcess":
					{
						// add oject selected by the user in context menu
						procRefs.Add(((AlfaPresentationObject)anObject).BaseReference);
					}
					break;
				}
					
				// BuildProcessRow reads LevelID, Name and ConsistsOf by index 1, 2 and 3, so this
				// column order must stay.
				AlfaDataSet processesDS = Cntx.GetDataSet(procRefs, "LevelIDNum,LevelID,Name,ConsistsOf", "LevelIDNum");

				// configure process report dataset
				AlfaDataSet ds = Cntx.CreateDataSet("", "");
				// With depth 2 the columns are "1. Process" and "2. Process", then Services at
				// index 2 and Application at index 3, matching the column infos created below.
				for (int i = 0; i < level; i++)
					ds.AddColumn((i + 1) + ". Process", AlfaValueType.String, false);
				ds.AddColumn("Services", AlfaValueType.String, false);
				ds.AddColumn("Application", AlfaValueType.String, false);
				ds.Info = new AlfaDataSetInfo();
				// Row numbers are shown only when the view is not embedded.
				ds.Info.ShowRowNumbers = ((AlfaPresentationObject)anObject).View.HostingContentAreaItemType == PrideRen.AlfaView.HostingContentAreaItemTypes.NotEmbedded;
				for (int i = 0; i < level; i++)
					ds.Info.CreateColInfo(SolTr.Translate("Business Process"), i, 40);
				if (repType == "2")
					ds.Info.CreateColInfo(SolTr.Translate("Business Services"), level, 40);
				if (repType == "3" || repType == "4")
				{
					ds.Info.CreateColInfo(SolTr.Translate("Business Services"), level, 40);
					ds.Info.CreateColInfo(SolTr.Translate("Application"), level + 1, 40);
				}
				
				for (int i = 0; i < processesDS.Count; i++)
				{
					BuildProcessRow(ds, processesDS[i], level, 0, isServices, isApplications, isConsumedServices, status);
				}
				// Sorting is cleared so rows keep the order they were appended in, which keeps
				// service and application rows under their process.
				ds.SortColumns.Clear();
				((PageableDataSetBasedPO)anObject).DataSet = ds; 
			}
			
			catch (Exception ex)
			{
				((AlfaPresentationObject)anObject).ErrorState.Set(ex, AppError.Error);
			}

		}

		/// <summary>
		/// Appends rows for one process and its sub-processes. The level is the 0-based depth and
		/// also the column for the process text, and recursion stops once it equals maxLevel, so
		/// maxLevel 1 lists only the starting processes. Service rows always use column maxLevel
		/// and application rows maxLevel + 1, whatever the process depth.
		/// </summary>
		private void BuildProcessRow(AlfaDataSet ds, AlfaDataSetRow aRow, int maxLevel, int level, bool bShowServices, bool bShowApplications, bool bConsumedServices, string anAppState)
		{
			if (level == maxLevel)
				return;
			int applicationClassId = Cntx.GetClassId("Application");
			String sLevelID = aRow.GetString(1, true);
			string sName = aRow.GetString(2, true);
			// Each row has only this one cell filled, so the hierarchy shows by which column holds
			// text.
			ds.AddEmptyRow(aRow.Reference)[level].Set(sLevelID + " " + sName);
			if (bShowServices)
			{
				AlfaDataSet dsServices = BusinessServiceManager.GetObjectProvidedServices(Cntx, aRow.Reference);
				// The provided services are read again by reference with the columns needed here.
				// The consumed variant also reads the providers of consumed services.
				AlfaRefArray functRefArr = dsServices.GetRowsReferences();
				if (bConsumedServices)
					dsServices = Cntx.GetDataSet(functRefArr, "Name,Caption,Function,ConsumedServices.Provider", "Name");
				else
					dsServices = Cntx.GetDataSet(functRefArr, "Name,Caption,Function", "Name");
				BusinessServiceManager.ReplaceNameWithCaption(Cntx, dsServices, "Name", "Caption");
				for (int i = 0; i < dsServices.Count; i++)
				{
					ds.AddEmptyRow(dsServices[i].Reference)[maxLevel].Set(dsServices.GetString(i, "Name"));
					AlfaReference functRef = dsServices.GetReference(i, "Function");
					if (bShowApplications)
					{
						AlfaRefArray providingAppRefs = new AlfaRefArray();
						if (bConsumedServices)
							providingAppRefs = dsServices.GetRefArray(i, "ConsumedServices.Provider");
						else
						{
							AlfaSql s1 = new AlfaSql("BusinessService", "Provider", "");
							// Takes the providers of services for the same function whose provider
							// is of the Application class.
							s1.Where = "(AND Function Contains '" + functRef + "' Provider TypeOf '" + applicationClassId.ToString() + "')";
							providingAppRefs = Cntx.GetDataSet(s1).GetColumnRefArray("Provider");
						}
						// An application providing the function through several services is listed
						// once.
						providingAppRefs.RemoveDuplications();
						AlfaDataSet providingAppDs = Cntx.GetDataSet(providingAppRefs, "Name,Version,ObjectState", "Name,Version");
						for (int j = 0; j < providingAppDs.Count; j++)
						{
							String appObjectState = providingAppDs.GetString(j, "ObjectState", false);
							// An empty state filter keeps every application.
							if (anAppState != "" && appObjectState != anAppState)
								continue;
							ds.AddEmptyRow(providingAppDs[j].Reference)[maxLevel + 1].Set(providingAppDs.GetString(j, "Name") + " " + providingAppDs.GetString(j, "Version") + " " + appObjectState);
						}
					}
				}
			}
			// Column 3 is ConsistsOf, the direct sub-processes.
			AlfaRefArray subProcRefs = aRow.GetRefArray(3); 
			if (subProcRefs.Count == 0)
				return;
			AlfaDataSet subProcesses = Cntx.GetDataSet(subProcRefs, "LevelIDNum,LevelID,Name,ConsistsOf", "LevelIDNum");
			for (int i = 0; i < subProcesses.Count; i++)
				BuildProcessRow(ds, subProcesses[i], maxLevel, level + 1, bShowServices, bShowApplications, bConsumedServices, anAppState);
		}
	}
}
