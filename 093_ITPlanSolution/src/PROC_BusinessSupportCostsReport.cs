/*
 * Builds a business support cost table for the business process at the base reference and stores
 * it in the presentation data set. It first walks down the ConsistsOf hierarchy to the level
 * chosen in the context. It then queries the business supports that tie applications to those
 * processes in the chosen year and reads each application's costs for that year through the
 * monetary manager. Each support row gets an application's cost divided by how many supports use
 * that application, or split by business service cost coverage when that setting is on. A bold
 * totals row for the base process is put on top.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;


namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class PROC_BusinessSupportCostsReport : AlfaExecutable
	{
		public PROC_BusinessSupportCostsReport() : base() { }

		#region OnGetData
		[AlfaMethod("PresentationObjectHandler", nameof(OnGetData))]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				// Cleared first so that any return before the table is assigned leaves no data set
				// at all.
				anObject.DataSet = null;
				MonetaryManagerDef monetaryManagerDef = MonetaryManagerDef.GetDefinition(Cntx);
				MonetaryManager monetaryManager = new MonetaryManager(Cntx);
				// The context currency becomes the manager's default, and every cost read later is
				// converted into it.
				AlfaReference currencyFromContext = Cntx.GetRefValue(anObject.ContextReference, "Currency");
				monetaryManager.SetDefaultCurrency(currencyFromContext);
				Currency resultCurrency = monetaryManager.DefaultCurrency;

				AlfaReference aRef = anObject.BaseReference;
				string className = Cntx.GetClassName(aRef);
				AlfaReference orgaRef = Cntx.GetRefValue(anObject.ContextReference, "OrgaUnit");

				// check at which year to retrieve the BS calc
				int startYear = Cntx.GetIntValue(anObject.ContextReference, "StartYear");
				// int.MinValue is the unset marker, so a missing StartYear falls back to the
				// current calendar year.
				if(startYear == int.MinValue)
					startYear = DateTime.Today.Year;

				// context values: cost column and list of cost types
				string costColumn = Cntx.GetStrValue(anObject.ContextReference, "CostColumn");
				AlfaRefArray refs = Cntx.GetRefArrayValue(anObject.ContextReference, "CostTypes");
				// The cost type names are only used as column captions; the cost type references
				// in refs drive the BSCostN columns and the cost lookups.
				AlfaStrArray costTypes = Cntx.GetDataSet(refs, "Name", "").GetColumnStrArray("Name", true);

				// check the level for the rows to be included in the report
				int level = 3;
				string strLevel = Cntx.GetStrValue(anObject.ContextReference, "Level");
				// A missing or non-numeric Level keeps the default of 3.
				try { level = int.Parse(strLevel); }
				catch { }

				AlfaDataSet aDS = Cntx.GetDataSet(anObject.BaseReference, "LevelID,Name,ConsistsOf,ExecutingOrganizations", "");
				// An empty result means the base reference could not be read; the report is left
				// with no data set.
				if(aDS.Count == 0)
					return;

				// level of this business process
				int processLevel = Cntx.GetAllObjectsRecursive(anObject.BaseReference, "BelongsTo").Count;
				// if it is below the wanted level, we don't report on it
				if(processLevel > level)
					return;

				// collect all the reference of the processes that are needed to calculate business support costs on
				// the selected level
				AlfaDataSet ds = aDS;
				// If the process already sits at the wanted level, this single base reference is
				// what the support query searches.
				AlfaRefArray refArr = new AlfaRefArray(1);
				refArr.Add(anObject.BaseReference);

				// Each pass replaces refArr with the ConsistsOf children of the previous set; for
				// example, processLevel 1 and level 3 run two passes and end on the grandchildren
				// of the base process.
				for(int i = processLevel; i < level; i++)
				{
					AlfaRefArray consistOf = ds.GetColumnRefArray("ConsistsOf");
					ds = Cntx.GetDataSet(consistOf, "ConsistsOf,ExecutingOrganizations", "");
					refArr = ds.GetRowsReferences();
				}

				// Column order matters: the caption ordinals assigned through cnt below must match
				// these columns one to one.
				AlfaDataSet processDS = Cntx.CreateDataSet("", "");

				processDS.AddColumn("ProcessLevel", AlfaValueType.String, false);
				processDS.AddColumn("Process", AlfaValueType.String, false);
				processDS.AddColumn("OrgaUnit", AlfaValueType.String, false);
				processDS.AddColumn("Application", AlfaValueType.String, false);
				processDS.AddColumn("AllBSCount", AlfaValueType.Integer, false);
				// The optional Service column shifts every later ordinal, so it is added under the
				// same setting as its caption.
				if(monetaryManagerDef.BusinessSupportServiceCosts)
					processDS.AddColumn("Service", AlfaValueType.String, false);
				processDS.AddColumn("BSCost", AlfaValueType.Real, false);
				for(int alfa = 0; alfa < refs.Count; alfa++)
					processDS.AddColumn("BSCost" + alfa.ToString(), AlfaValueType.Real, false);

				processDS.Info = new AlfaDataSetInfo();

				// info
				AlfaDataSetColInfo aColInfo =
												processDS.Info.CreateColInfo(String.Format(SolTr.Translate("Currency values in {0}"), resultCurrency.Symbol), -1, 40);
				aColInfo.CaptionFont = processDS.GetFont(DSStyle.BoldFont);
				aColInfo.Height = 1;
				aColInfo.CaptionAlignment = HorizontalAlignment.Left;
				AlfaDataSetColInfo valueColsInfo =
												processDS.Info.CreateColInfo("", -1);

				// cnt is the shared column ordinal; the first captions hang under the currency
				// header and the cost captions under a blank header group.
				int cnt = 0;
				aColInfo.CreateColInfo(SolTr.Translate("Level"), cnt++, 20);
				aColInfo.CreateColInfo(SolTr.Translate("Business Process"), cnt++, 30).Height = 3;
				aColInfo.CreateColInfo(SolTr.Translate("Organization"), cnt++, 30);
				aColInfo.CreateColInfo(SolTr.Translate("Application"), cnt++, 30);
				aColInfo.CreateColInfo(SolTr.Translate("Business Support Number"), cnt++, 10);
				if(monetaryManagerDef.BusinessSupportServiceCosts)
					aColInfo.CreateColInfo(SolTr.Translate("Business Service"), cnt++, 20);
				valueColsInfo.CreateColInfo(SolTr.Translate("Total Costs"), cnt++, 15);
				// for each cost type, create a column
				for(int c = 0; c < costTypes.Count; c++)
					valueColsInfo.CreateColInfo(costTypes[c], cnt++, 15);

				// Assigned before the remaining early returns, so those returns still show the
				// header layout with no rows.
				anObject.DataSet = processDS;

				// no cost type -> return as it is
				if(refs.Count == 0)
					return;

				// no processes return as it is
				if(refArr.Count == 0)
					return;

				// then search for business support for that process
				AlfaClass classApplication = Cntx.ModelSource.FindClassByName("Application");
				AlfaSql aSql;
				
				// Rows are sorted by process level number, organization, application name and
				// version, which gives the order of the detail rows.
				aSql = new AlfaSql("BusinessSupport", "BusinessSupport.Object," +
												"BusinessProcess.LevelIDNum,BusinessProcess.LevelID,BusinessProcess.Name,BusinessProcess.RefStr," +
												"Application.Name,Application.Version,Application.RefStr," +
												"OrgaUnit.Name,OrgaUnit.RefStr",
													"BusinessProcess.LevelIDNum,OrgaUnit.Name,Application.Name,Application.Version");
				aSql.Join =		"InnerJoin Application ON Application.RefStr = BusinessSupport.Object " +
										"InnerJoin BusinessProcess ON BusinessProcess.RefStr = BusinessSupport.XObject " +
										"InnerJoin OrgaUnit ON OrgaUnit.RefStr = BusinessSupport.YObject";

				// Keeps supports whose Object is an Application, whose XObject is one of the
				// collected processes, and whose StartDate to EndDate range overlaps the chosen
				// year.
				string where = " (AND BusinessSupport.Object TypeOf '" + classApplication.Id
														+ "'  BusinessSupport.XObject ContainsOR "
																+ refArr.ToSqlString()
																+ " BusinessSupport.StartDate <= '" + Cntx.GetDateSqlString(monetaryManagerDef.GetYearEnd(startYear))
																+ "' BusinessSupport.EndDate >= '" + Cntx.GetDateSqlString(monetaryManagerDef.GetYearStart(startYear)) + "'";

				// An organization in the context further limits the supports to that YObject.
				if(!orgaRef.IsEmpty)
				{
					where += " BusinessSupport.YObject Contains " + orgaRef.ToSqlString();
				}

				where += " )";

				aSql.Where = where;
				AlfaDataSet allDS = Cntx.GetDataSet(aSql);

				// Each application counts once even when it supports several processes, so its
				// costs are read a single time.
				AlfaStrArray array = allDS.GetColumnStrArray("Application.RefStr", false);
				array.RemoveDuplications();
				AlfaRefArray	rObjects = new AlfaRefArray(array);
				if(rObjects.Count == 0)
					return;

				monetaryManager.Objects.Set(rObjects);

				// Start and end year are the same, so only that one year's values are read.
				monetaryManager.StartYear = startYear;
				monetaryManager.EndYear = startYear; // to consider only the start year here
				AlfaDataSet values = monetaryManager.ReadValues();
				monetaryManager.ConvertValuesToCurrency(values, resultCurrency.Reference);

				// The hash answers the per application, cost column, year and cost type lookups
				// made in the row loop.
				MonetaryValueHash vHash = new MonetaryValueHash(values);
				vHash.Fill();

				// retrieve the also the info about how many other objects are used byt this business support.
				// we need to divide the cost to all depending on the business support.
				// retrieve also the cost coverage if business services are used for the cost calculation.
				aSql = new AlfaSql("BusinessSupport", "Object" + (monetaryManagerDef.BusinessSupportServiceCosts ? ",BusinessServices" : ""), "");
				where = "(AND Object ContainsOR " + rObjects.ToSqlString() + " StartDate <= '" + Cntx.GetDateSqlString(monetaryManagerDef.GetYearEnd(startYear)) +
										"' EndDate >= '" + Cntx.GetDateSqlString(monetaryManagerDef.GetYearStart(startYear)) + "')";
				aSql.Where = where;
				// This second query covers every support of the applications in the year
				// regardless of process, so an application's cost is shared across all of its
				// supports, not just the ones in this report.
				AlfaDataSet allBSDS = Cntx.GetDataSet(aSql);

				// business services, if selected
				AlfaDataSet services = null;
				// Services are loaded only in service mode; otherwise services stays null and is
				// never read.
				if(monetaryManagerDef.BusinessSupportServiceCosts)
				{
					aSql = new AlfaSql("BusinessService", "Name,Caption,Object,CostCoverage", "");
					aSql.Where = "Object ContainsOR " + rObjects.ToSqlString();
					services = Cntx.GetDataSet(aSql);
					BusinessServiceManager.ReplaceNameWithCaption(Cntx, services, "Name", "Caption");
				}

				// total amount for the costs
				AlfaRealArray totalCosts = new AlfaRealArray();
				// Grand totals per cost type, summed from the support rows and written into the
				// top row at the end.
				for(int i = 0; i < refs.Count; i++)
					totalCosts.Add(0.0);
	
				AlfaRealArray currCosts = new AlfaRealArray();

				AlfaDataSetRow cRow = null;
				// Each result row is one business support and gets one report row, keyed by the
				// support's reference.
				for(int theRow = 0; theRow < allDS.Count; theRow++)
				{
					AlfaReference rowReference = allDS[theRow].Reference;
					AlfaReference app = allDS.GetReference(theRow, "BusinessSupport.Object");

					cRow = processDS.AddEmptyRow(rowReference);
					int countProcess = processDS.Count;
					processDS.SetValue(cRow, "ProcessLevel", allDS.GetString(theRow, "BusinessProcess.LevelID"));
					processDS.SetValue(cRow, "Process", allDS.GetString(theRow, "BusinessProcess.Name"));
					processDS.SetValue(cRow, "OrgaUnit", allDS.GetString(theRow, "OrgaUnit.Name"));
					processDS.SetValue(cRow, "Application", allDS.GetCombinedString(theRow, "Application.Name,Application.Version", " "));

					currCosts.Clear();
					for(int i = 0; i < refs.Count; i++)
						currCosts.Add(0.0);

					// count the business supports of the application
					AlfaDataSetRowArray rows = allBSDS.FindRowsByValue("Object", app);
					// The count of the application's supports is the divisor; it is raised to 1
					// when none are found, so the division never uses zero.
					int theCount = rows.Count;
					if(theCount == 0)
						theCount = 1;
					processDS.SetValue(cRow, "AllBSCount", theCount);

					// services
					if(monetaryManagerDef.BusinessSupportServiceCosts)
					{
						// In service mode a support row gets costs only through its service sub
						// rows; the continues below leave that support row without costs.
						AlfaDataSetRowArray servicesRows = services.FindRowsByValue("Object", app);
						AlfaRefArray servicesRefs = new AlfaRefArray();
						for(int i = 0; i < servicesRows.Count; i++)
							servicesRefs.Add(servicesRows[i].Reference);

						if(servicesRefs.Count == 0)
							continue;

						// The current support must be found among the application's supports to
						// read which services it uses.
						int index = rows.IndexOf(rowReference);
						if(index == -1)
							continue;

						AlfaDataSetRow row = rows[index];
						int usedServicesOrd = allBSDS.Columns.IndexOf("BusinessServices");
						AlfaRefArray usedServices = row.GetRefArray(usedServicesOrd);
						// An empty BusinessServices list means the support uses all services of
						// the application.
						if(usedServices.Count == 0)
							usedServices.Set(servicesRefs);

						for(int i = 0; i < usedServices.Count; i++)
						{
							AlfaReference service = usedServices[i];
							AlfaDataSetRow serviceRow = servicesRows.FindRowByReference(service);
							if(serviceRow == null)
								continue;
							// countServices counts how many of the application's supports use this
							// service, with the same rule that an empty list means all services.
							int countServices = 0;

							for(int j = 0; j < rows.Count; j++)
							{
								AlfaRefArray tmpArray = rows[j].GetRefArray(usedServicesOrd);
								if(tmpArray.Count == 0)
									tmpArray = servicesRefs;
								if(tmpArray.IndexOf(service) != -1)
									countServices++;
							}

							// Each service gets its own sub row directly after the support row,
							// keyed by the service reference.
							AlfaDataSetRow serviceProcessRow = processDS.AddEmptyRow(service);
							processDS.SetValue(serviceProcessRow, "Service", serviceRow.GetString(services.Columns.IndexOf("Name"), true));
							processDS.SetValue(serviceProcessRow, "AllBSCount", countServices);

							// A missing CostCoverage is treated as 0, which gives the service no
							// cost.
							double pp = serviceRow.GetReal(services.Columns.IndexOf("CostCoverage"));
							if(pp == double.MinValue)
								pp = 0.0;

							if(countServices > 0 && pp > 0)
							{
								double totRefCosts = 0.0;
								for(int j = 0; j < refs.Count; j++)
								{
									double costValue = vHash.GetValue(app, costColumn, startYear, refs[j]);
									if(costValue == double.MinValue)
										continue;
									// Example: a cost of 1000 with 40 percent coverage shared by 2
									// supports gives 1000 × 0.4 / 2 = 200 on this service row, and
									// that amount is also added to the support row.
									costValue = (costValue * (pp / 100.0)) / countServices;
									processDS.SetValue(serviceProcessRow, "BSCost" + j.ToString(), costValue);
									totRefCosts += costValue;
									currCosts[j] += costValue;
								}
								if(totRefCosts != 0.0)
									processDS.SetValue(serviceProcessRow, "BSCost", totRefCosts);
							}
						}
					}
					else
					{
						// no services, only costs
						for(int i = 0; i < refs.Count; i++)
						{
							double currValue = vHash.GetValue(app, costColumn, startYear, refs[i]);
							if(currValue != double.MinValue)
							{
								// Example: an application cost of 1200 with 3 supports gives 400
								// on this support row.
								currValue = currValue / theCount;
								currCosts[i] = currValue;
							}
						}
					}

					// Only non-zero amounts are written, so cost cells with nothing to show stay
					// empty.
					double totCosts = 0.0;
					for(int i = 0; i < refs.Count; i++)
					{
						double currValue = currCosts[i];
						if(currValue == double.MinValue)
							continue;
						if(currValue != 0.0)
						{
							processDS.SetValue(cRow, "BSCost" + i.ToString(), currValue);
							totCosts += currValue;
							totalCosts[i] += currValue;
						}
					}
					if(totCosts != 0.0)
						processDS.SetValue(cRow, "BSCost", totCosts);
				}

				// The second insert at index 0 pushes the first inserted row down; cRow becomes
				// the top totals row and the row below it stays blank as a separator.
				cRow = processDS.InsertRow(0);
				cRow = processDS.InsertRow(0);

				if(aDS.Count > 0)
				{
					processDS.SetValue(cRow, "ProcessLevel", aDS.GetString(0, "LevelID"));
					processDS.SetValue(cRow, "Process", aDS.GetString(0, "Name"));
				}
				// The totals row is bold and carries the base process level and name.
				cRow.RowInfo = new AlfaDataSetRowInfo(processDS.GetFont(DSStyle.BoldFont));
				double totalCost1 = 0.0;
				for(int i = 0; i < refs.Count; i++)
				{
					double currValue = totalCosts[i];
					if(currValue != 0.0)
					{
						processDS.SetValue(cRow, "BSCost" + i.ToString(), currValue);
						totalCost1 += currValue;
					}
				}
				if(totalCost1 != 0.0)
					processDS.SetValue(cRow, "BSCost", totalCost1);
			}
			catch(Exception e)
			{
				// Errors are put into the presentation object's error state; any rows built so far
				// stay in the assigned data set.
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}
		#endregion
	}

}
