using QuanoLix;
using System;
using AlfaCore;
using PrideRen;
using MibeNor;
using System.Text;
using System.Collections;
using FlexCel.Core;
using QuanoLix.Cryptography;
using ObdaLix;

namespace ITPlanSolution
{
  /// <summary>
  /// Report handler that lists the services an object needs, each with the applications providing
  /// the same function as child rows, rated by the available business service evaluation types.
  /// </summary>
  [AlfaClass("PresentationObjectHandler")]
	public class PROC_ServiceProviderReport  : AlfaExecutable 
	{
		public PROC_ServiceProviderReport()
		{
		}

		//Create report
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				((PageableDataSetBasedPO)anObject).DataSet = null;

				AlfaReference objRef = ((AlfaPresentationObject)anObject).BaseReference;
				string status = Cntx.GetStrValue(((AlfaPresentationObject)anObject).ContextReference, "Status", false);

				// Get provided services of business terms 
				AlfaDataSet servicesDS = BusinessServiceManager.GetObjectProvidedServices(Cntx, objRef);
				// Get collection of business terms funtions consumed by application
				AlfaRefArray funcRefs = servicesDS.GetColumnRefArray("Function");

				// Get requested business functions 
				AlfaSql s1 = new AlfaSql("BusinessSupport", "Object");
				// Applications linked through business support on this object; they are merged
				// below with the object's own Applications relation.
				s1.Where = "XObject Contains '" + objRef + "'";
				AlfaDataSet functionDS = Cntx.GetDataSet(s1);

				// Get unrepeatable collection of applications 
				AlfaRefArray appRefs = functionDS.GetColumnRefArray("Object");
				appRefs.Adjoin(Cntx.GetRefArrayValue(objRef, "Applications"));
				// An application can arrive through both sources, so duplicates are removed to
				// avoid listing its services twice.
				appRefs.RemoveDuplications();

				// Get information of applications
				AlfaDataSet appsDS = Cntx.GetDataSet(appRefs, "Name,Version,ObjectState", "Name,Version");
				
				// Row collection providing business term functions
				AlfaDataSetRowArray providerRows;

				// dictionary for getting rows by function reference
				Hashtable providerRowsDict = new Hashtable();
				// Column indexes are taken from the last non-empty services set and reused for
				// every provider row, so all such sets must share one column layout.
				int provColRefId = -1;
				int provColNameIndex = -1;
				// Get business term services rows grouping them by functions and creating columun to holde provider name
				for (int i = 0; i < appsDS.Count; i++)
				{
					// If data set of applications is filtered by state, remove row which doesn't correspond to the state
					if (status != "" && appsDS.GetString(i, "ObjectState", false) != status)
					{
						// Removing the row shifts the next one into index i, so i is stepped back
						// to avoid skipping it.
						appsDS.Rows.RemoveAt(i);
						i--;
						continue;
					}

					// Get all services provided by application
					AlfaDataSet ds = BusinessServiceManager.GetObjectProvidedServices(Cntx, appsDS[i].Reference);
					if (!AlfaDataSet.IsNullOrEmpty(ds))
					{
						ds.AddColumn("ProviderName", AlfaValueType.String, false);
						provColRefId = ds.GetColIndex("Provider");
						provColNameIndex = ds.GetColIndex("ProviderName");
						// Every row of this set gets the same label, such as "Name v.Version", so
						// each provider row carries its application's name.
						ds.SetColumnValue("ProviderName", appsDS.GetCombinedString(i, "Name,Version", " v.", true));
					}

					// Filtering rows by functions
					for (int j = 0; j < ds.Count; j++)
					{
						AlfaReference functionRef = ds.GetReference(j, "Function");
						// Skip row if function not found in requested functions 
						if (!funcRefs.Contains(functionRef))
							continue;

						// Get array of services for function filtering services provided by other applcation
						providerRows = (AlfaDataSetRowArray)providerRowsDict[functionRef];
						// If array is not yet created, create and save it in dictionary
						if (providerRows == null)
						{
							providerRows = new AlfaDataSetRowArray();
							providerRowsDict[functionRef] = providerRows;
						}
						// Add row to function services array
						providerRows.Add(ds[j]);
					}
				}

				// Create combination of requested services and providers application
				EvaluationManager evalManager = new EvaluationManager(Cntx);
				AlfaDataSet evalTypesDS = evalManager.GetAvaliableEvaluationTypes("BusinessService");
				// Exit if no avaliable evaluations type found 
				if (evalTypesDS == null)
					return;
				AlfaRefArray evalTypesRefs = evalTypesDS.GetRowsReferences();
				// Create DataSet object with candidates possible to evaluate and evaluation types avaliable for candidates
				AlfaDataSet candidatesDS = evalManager.CreateObjectsIndicatorDataSet(servicesDS, evalTypesRefs, false);
				// If candidates to evaluation  not found exit
				if (candidatesDS == null || candidatesDS.Count == 0)
					return;

				// Add child multifunction business application rows
				for (int i = 0; i < candidatesDS.Count; i++)
				{
					AlfaReference objectRef = candidatesDS[i].Reference;

					// Candidate rows are looked up in the services set by reference; a candidate
					// that is not a service keeps its original Object value and gets no providers.
					int row = servicesDS.Rows.IndexOf(objectRef);
					// Skip rows not found in services
					if (row == -1)
						continue;

					// Replace candidate reference with service name
					candidatesDS.SetValue(i, "Object", servicesDS.GetString(row, "Name"));
					// Get candida function references
					AlfaReference funcRef = servicesDS.GetReference(row, "Function");
					// Get row for business application list of services providing candidate function.
					// If exist append this provider rows to evaluation row 
					providerRows = (AlfaDataSetRowArray)providerRowsDict[funcRef];
					if (providerRows != null)
					{
						for (int j = 0; j < providerRows.Count; j++)
						{
							// A one-row set is built per provider so it gets the same evaluation
							// columns as the candidate it is nested under.
							AlfaDataSet appDS = Cntx.CreateDataSet("Name", "");
							appDS.AddEmptyRow(providerRows[j].Reference);
							appDS = evalManager.CreateObjectsIndicatorDataSet(appDS, evalTypesRefs, false);
							if (appDS == null || appDS.Count == 0)
								continue;
							// The row reference is switched from the service to its provider, so
							// the child row stands for the application.
							appDS[0].Reference = providerRows[j].GetReference(provColRefId);
							appDS.SetValue(0, "Object", providerRows[j].GetString(provColNameIndex, true));
							candidatesDS[i].AddRow(appDS[0]);
						}
					}
				}
				// Marks the set as a tree so the provider rows added as children show nested under
				// their service.
				candidatesDS.IsTree = true;
				candidatesDS.Info.Columns[0].Columns[0].ShowName = "Service";
				candidatesDS.Info.ShowRowNumbers = false;

				((PageableDataSetBasedPO)anObject).DataSet = candidatesDS; 
			}
			
			catch (Exception ex)
			{
				((AlfaPresentationObject)anObject).ErrorState.Set(ex, AppError.Error);
			}
		}
	}
}
