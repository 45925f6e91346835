/*
 * Builds a cost table as a tree of capability, function and application rows, with a total Cost
 * column and one Cost0…CostN column per chosen cost type. OnGetData reads the parameters, builds
 * the service usage and the application cost lookup, creates the rows, and then calls
 * GetServiceCosts on each row. A leaf application row takes its service's cost coverage percentage
 * of each application cost, and a parent row sums its children. The helpers read dsServices,
 * costTypeRefs, appCostsHash and the report fields, so they only work after OnGetData has set
 * these in the same call.
 */
using System;
using System.Globalization;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class CAPM_ICTCostReport : AlfaExecutable
	{
		#region 【F】 FIELDS
		/// <summary>
		/// Lookup of application costs by application, monetary code, year and cost type; it is
		/// built only when the usage has an application data set.
		/// </summary>
		private MonetaryValueHash appCostsHash = null;
		private AlfaDataSet dsServices = null;

		private AlfaRefArray costTypeRefs = new AlfaRefArray();
		private AlfaReference orgaRef = AlfaReference.Empty;
		private string reportMonetaryCodeId = "";
		/// <summary>
		/// Starts as the current year and is replaced whenever the context gives a StartYear.
		/// </summary>
		private int reportYear = DateTime.Today.Year;
		#endregion

		#region ○ CT ○  *** CONSTRUCTOR ***
		public CAPM_ICTCostReport() {}
		#endregion
		#region ■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■

		#region ○ OM MaHa  OnGetData
		[AlfaMethod("PresentationObjectHandler","OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject) 
		{
			try
			{
				//Init variables
				anObject.DataSet = null;
				dsServices = null;
				AlfaRefArray capabilities = (AlfaRefArray)anObject.Globals["Capabilities"];
				if (capabilities == null)
				{
					return;
				}
				//Get monetary values
				MonetaryManager values = new MonetaryManager(Cntx);
				AlfaReference defaultCurrencyRef = Cntx.GetRefValue(anObject.ContextReference,"Currency");
				values.SetDefaultCurrency(defaultCurrencyRef);
				Currency currency = values.DefaultCurrency;
				//Create functions dataset
				CapabilityUsage capUsage = new CapabilityUsage(Cntx);
				capUsage.ConsiderApplications = true;
				capUsage.ConsiderFunctions = true;
				capUsage.ConsiderServices = true;
				capUsage.Maturity = CapMaturity.Maturity2;
				capUsage.Create(capabilities);
				dsServices = capUsage.ServiceDataSet;
				//Get report parameters
				int year = Cntx.GetIntValue(anObject.ContextReference,"StartYear");
				// Int32.MinValue marks an unset StartYear, which keeps the previous reportYear.
				if (year != Int32.MinValue)
				{
					reportYear = year;
				}
				// This local shadows the field, and the field changes only when the context value
				// is non-empty.
				string reportMonetaryCodeId = Cntx.GetStrValue(anObject.ContextReference,"CostColumn");
				if (reportMonetaryCodeId != "")
				{
					this.reportMonetaryCodeId = reportMonetaryCodeId;
				}
				costTypeRefs = Cntx.GetRefArrayValue(anObject.ContextReference,"CostTypes");
				// With no cost types there are no cost columns to fill, so no data set is shown.
				if (costTypeRefs.Count == 0)
				{
					return;
				}
				AlfaDataSet dsgr = Cntx.GetDataSet(costTypeRefs, "Name", "Name");
				AlfaStrArray names = dsgr.GetColumnStrArray("Name", false);
				// The references are taken again from the name-sorted data set, so index i means
				// the same cost type in names, in the "Cost"+i columns and in costTypeRefs.
				costTypeRefs = dsgr.GetRowsReferences();
				//Create result dataset
				AlfaDataSet ds = Cntx.CreateDataSet("", "");
				ds.AddColumn("Capability", AlfaValueType.Reference, false);
				ds.AddColumn("Function", AlfaValueType.Reference, false);
				ds.AddColumn("Application", AlfaValueType.Reference, false);
				ds.AddColumn("CostCoverage", AlfaValueType.Real, false);
				ds.AddColumn("Cost", AlfaValueType.Real, false);
				for (int i = 0; i < names.Count; i++)
				{
					ds.AddColumn("Cost"+i, AlfaValueType.Real, false);
				}
				ds.Info = new AlfaDataSetInfo();
				string title = string.Format(SolTr.Translate("Currency values in {0}"), currency.Symbol);
				// A -1 index makes this a caption-only group over the first columns; header2 holds
				// the totals and cost types.
				AlfaDataSetColInfo header = ds.Info.CreateColInfo(title, -1, 40 );
				header.Height = 1;
				header.CaptionAlignment = HorizontalAlignment.Center;
				//Column captions
				AlfaDataSetColInfo header2 = ds.Info.CreateColInfo("");
				// The indices follow the AddColumn order: Capability 0, Function 1, Application 2,
				// CostCoverage 3, Cost 4, then Cost0 at 5.
				int colIndex = 0;
				header.CreateColInfo(SolTr.Translate("Business Capability"), colIndex++, 50).Height=3;
				header.CreateColInfo(SolTr.Translate("Business Function"), colIndex++, 40);
				header.CreateColInfo(SolTr.Translate("Application"), colIndex++, 40);
				header.CreateColInfo(SolTr.Translate("Cost Coverage %"), colIndex++, 12);
				header2.CreateColInfo(SolTr.Translate("Total Costs"), colIndex++, 15);
				for (int i = 0; i < names.Count; i++)
				{
					header2.CreateColInfo(names[i], colIndex++, 15);
				}
				//Calculate cost values
				if (capUsage.AppDataSet!=null)
				{
					AlfaRefArray appRefs = capUsage.AppDataSet.GetRowsReferences();
					values.Objects.Set(appRefs);
					values.StartYear = reportYear;
					values.EndYear = reportYear;
					AlfaDataSet dsValue = values.ReadValues();
					// Values are converted to the report currency before they are hashed, so every
					// summed cost shares one currency.
					values.ConvertValuesToCurrency(dsValue, currency.Reference);
					appCostsHash = new MonetaryValueHash(dsValue);
					appCostsHash.Fill();
				}
				AlfaRefImageArray capabilityref = capUsage.GetCapabilities();
				for (int i = 0; i < capabilityref.Count; i++)
				{
					AlfaRefImage cap = capabilityref[i];
					AlfaDataSetRow capRow = ds.AddEmptyRow(cap);
					ds.SetValue(capRow, "Capability", cap.Image);
					AlfaRefImageArray functions = capUsage.GetFunctionsByCapability(cap.Reference);
					for (int j = 0; j < functions.Count; j++)
					{
						AlfaRefImage fun = functions[j];
						AlfaDataSetRow funRow = ds.AddEmptyRow(fun);
						ds.SetValue(funRow, "Function", fun.Image);
						capRow.AddRow(funRow);
						AlfaRefImageArray applications = capUsage.GetApplicationsByFunction(fun.Reference);
						applications.SortByImage();
						AlfaIntArray funServiceIndexes = GetFunctionServices(fun.Reference);
						for (int k = 0; k < applications.Count; k++)
						{
							AlfaRefImage app = applications[k];
							// There is one application row per service linking this function and
							// application, so an application with two such services gets two rows.
							AlfaIntArray appFunServices = GetApplicationFunctionServices(funServiceIndexes, app.Reference);
							for (int m = 0; m < appFunServices.Count; m++)
							{
								int serviceIndex = appFunServices[m];
								AlfaDataSetRow appRow = ds.AddEmptyRow(app);
								ds.SetValue(appRow, "Application", app.Image);
								// Tag holds the dsServices row index that
								// GetApplicationServiceCosts reads back.
								appRow.Tag = serviceIndex;
								funRow.AddRow(appRow);
							}
						}
					}
				}
				// Every row at every level is visited, and parent rows compute their children
				// through recursion.
				for (int i = 0; i < ds.Count; i++)
				{
					AlfaDataSetRow row = ds[i];
					GetServiceCosts(row, ds);
				}
				anObject.DataSet = ds;
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}

		/// <summary>
		/// Returns the indices of dsServices rows whose Function equals the given reference.
		/// </summary>
		private AlfaIntArray GetFunctionServices(AlfaReference aFunRef)
		{
			AlfaIntArray result = new AlfaIntArray();
			for (int i = 0; i < dsServices.Count; i++)
			{
				if (dsServices.GetReference(i, "Function").Equals(aFunRef))
				{
					result.Add(i);
				}
			}
			return result;
		}

		/// <summary>
		/// Keeps only the given service indices whose Provider is the application.
		/// </summary>
		private AlfaIntArray GetApplicationFunctionServices(AlfaIntArray funServIndexes, AlfaReference anAppRef)
		{
			AlfaIntArray result = new AlfaIntArray();
			for (int i = 0; i < funServIndexes.Count; i++)
			{
				int index = funServIndexes[i];
				if (dsServices.GetReference(index, "Provider").Equals(anAppRef))
				{
					result.Add(index);
				}
			}
			return result;
		}

		/// <summary>
		/// A childless row takes its values from GetApplicationServiceCosts, and any other row adds
		/// its children's arrays position by position, skipping Double.MinValue. For example,
		/// children [10, 5] and [0, 3] give [10, 8] and a Cost of 18. Zero totals are left unset.
		/// </summary>
		private AlfaRealArray  GetServiceCosts(AlfaDataSetRow aRow, AlfaDataSet dsTmp)
		{
			AlfaRealArray result = new AlfaRealArray();
			if (aRow.Rows==null || aRow.Rows.Count==0)
			{
				result = GetApplicationServiceCosts(aRow, dsTmp);
			}
			else
			{
				for (int j = 0; j < costTypeRefs.Count; j++)
				{
					result.Add(0);
				}
				for (int k = 0; k < aRow.Rows.Count; k++)
				{
					AlfaRealArray appCosts = GetServiceCosts(aRow.Rows[k], dsTmp);
					for (int i = 0; i < appCosts.Count; i++)
					{
						double val = appCosts[i];
						if (val != Double.MinValue)
						{
							result[i] += val;
						}
					}
				} 
			}
			double totalCost = result.Sum();
			if (totalCost !=0  && totalCost != Double.MinValue)
			{
				dsTmp.SetValue(aRow, "Cost", totalCost);
			}
			for (int i = 0; i < result.Count; i++)
			{
				double val = result[i];
				if (val != 0  && val != Double.MinValue)
				{
					// The invariant culture yields the same "Cost0"-style names that were used
					// when the columns were added.
					dsTmp.SetValue(aRow, "Cost"+i.ToString(CultureInfo.InvariantCulture.NumberFormat), val);
				}
			}
			return result;
		}

		/// <summary>
		/// Returns one zero per cost type when the row has no service Tag or no cost lookup exists.
		/// </summary>
		private AlfaRealArray GetApplicationServiceCosts(AlfaDataSetRow anAppRow, AlfaDataSet dsTmp)
		{
			AlfaRealArray result = new AlfaRealArray();
			for (int i = 0; i < costTypeRefs.Count; i++)
			{
				result.Add(0);
			}
			if (anAppRow.Tag == null)
			{
				return result;
			}
			if (appCostsHash == null)
			{
				return result;
			}
			int serviceIndex = (int)anAppRow.Tag;
			double costCoverage =  dsServices.GetReal(serviceIndex, "CostCoverage");
			// A missing coverage counts as 0, which writes no costs for the row.
			if (costCoverage == Double.MinValue)
			{
				costCoverage = 0;
			}
			if (costCoverage!=0)
			{
				dsTmp.SetValue(anAppRow, "CostCoverage", costCoverage);
				double totalCost = 0;
				AlfaReference appRef = anAppRow.Reference;
				for (int i = 0; i < costTypeRefs.Count; i++)
				{
					double costValue = appCostsHash.GetValue(appRef, reportMonetaryCodeId, reportYear, costTypeRefs[i]);
					if (costValue != Double.MinValue && costValue != 0)
					{
						// An application cost of 2000 with 25 % coverage gives 500 for this cost
						// type.
						double costs = costValue * costCoverage/100;
						dsTmp.SetValue(anAppRow, "Cost"+i, costs);
						result[i] = costs;
						totalCost += costs;
					}
				}
				if (totalCost!= Double.MinValue && totalCost != 0)
				{
					dsTmp.SetValue(anAppRow, "Cost", totalCost);
				}
			}
			return result;
		}
		#endregion
		#endregion
	}
}
