/*
 * Draws a horizontal bar chart that compares the operating costs of the year before the selected
 * year with those of the selected year. There is one bar pair per object reached through
 * ConsistsOf from the base object. Categories and groups are summed over the ICT objects gathered
 * beneath them, and a single ICT object over itself; any other class gets zero. Each year's figure
 * kind depends on where that year lies relative to today's fiscal year. Labels and both cost
 * arrays are filled in step, then turned into two series.
 */
using System;
using System.Globalization;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution 
{
	[AlfaClass("PresentationObjectHandler")]
	public class ICTO_OperatingCostsReportSvg : AlfaExecutable
	{
		public ICTO_OperatingCostsReportSvg()
		{
		}

		#region Executable Methods

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData (AlfaPresentationBusinessGraphics anObject)
		{
			try 
			{
				int fiscalYear = MonetaryManagerDef.GetDefinition(Cntx).GetFiscalYear(DateTime.Today);
				
				int selectedYear = fiscalYear;
				
				string year = Cntx.GetStrValue(anObject.ContextReference, "Year");
				
				// An empty or non-numeric Year makes int.Parse throw; the exception is swallowed
				// and selectedYear stays at today's fiscal year.
				try
				{
					selectedYear = int.Parse(year);
				}
				catch
				{
				}				
				
				AlfaRefArray refs = Cntx.GetAllObjectsRecursive(anObject.BaseReference, "ConsistsOf");

				AlfaDataSet ds = Cntx.GetDataSet(refs, "Name", "Name");
				
				string instanceCaption = Cntx.GetInstanceImage(anObject.BaseReference);
				
				int firstYear = selectedYear - 1;
				int secondYear = selectedYear;
				
				MonetaryCode mrYear = MonetaryCode.Request;
				MonetaryCode mrYear2 = MonetaryCode.Request;
				
				// With today's fiscal year F and Year = F, the first bar is F-1 using Current and
				// the second is F using Budget. With Year = F+2, both bars use Request.
				if (firstYear < fiscalYear)
					mrYear = MonetaryCode.Current;
				else if (firstYear == fiscalYear)
					mrYear = MonetaryCode.Budget;

				if (secondYear < fiscalYear)
					mrYear2 = MonetaryCode.Current;
				else if (secondYear == fiscalYear)
					mrYear2 = MonetaryCode.Budget;
				
				AlfaBarchartGraphics barchartGraphics = new AlfaBarchartGraphics();
				anObject.GraphicObject = barchartGraphics;
				barchartGraphics.Header = Tr.TranslateMM(anObject.Control.View.ViewDef.Caption);
				barchartGraphics.Horizontal = true;
				barchartGraphics.BarSeriesPlacement = AlfaBarchartGraphics.BarSeriesPlacementType.Beside;

				string xAxisLabel = SolTr.Translate("Operating Costs for {0} {1}/{2}");
				
				AlfaStrArray arrLabels = new AlfaStrArray();
				AlfaRealArray arrYearCosts = new AlfaRealArray();
				AlfaRealArray arrYear2Costs = new AlfaRealArray();
  				
				MonetaryObjectManager monetaryMgr = new MonetaryObjectManager(Cntx);

				for (int idx = 0; idx < ds.Count; idx++)
				{
					double yearCosts = 0;
					double yearCosts2 = 0;
																
					string className = Cntx.GetClassName(ds[idx].Reference);
					
					switch (className) 
					{
						case "ICTObjectCategory":
						case "ICTObjectGroup":
							// The recursive members are replaced by the ICT objects they
							// reference. Duplicates are removed so that an object shared by
							// several members is summed once.
							refs = Cntx.GetAllObjectsRecursive(ds[idx].Reference, "ConsistsOf");
							
							refs = Cntx.GetDataSet(refs, "ICTObjects", "").GetColumnRefArray("ICTObjects");
							refs.RemoveDuplications();
							
							// XAxisName is rewritten for each category, group or object row, so
							// the last such row decides whether the base object's caption appears.
							barchartGraphics.XAxisName = string.Format(xAxisLabel, instanceCaption, firstYear, secondYear);
							
							break;
							
						case "ICTObject":
							refs = new AlfaRefArray(ds[idx].Reference);
							
							barchartGraphics.XAxisName = string.Format(xAxisLabel, "", firstYear, secondYear);
							
							break;

						default:
							refs = new AlfaRefArray();

							break;
					}

					// The manager is reset and the context currency is reapplied for every row
					// before any cost is queried.
					monetaryMgr.Reset();

					AlfaReference objCurrency = Cntx.GetRefValue(anObject.ContextReference, "Currency");  
					if (!objCurrency.IsEmpty)
						monetaryMgr.SetDefaultCurrency(objCurrency);
					
					// Set the currency in the XAxisName
					barchartGraphics.XAxisName = barchartGraphics.XAxisName + " " + monetaryMgr.MonetaryManager.DefaultCurrency.Symbol;

					// Each call covers a single year, because from and to are equal, and uses that
					// year's monetary code.
					yearCosts = monetaryMgr.GetICTObjectsMaintenanceCosts(refs, firstYear, firstYear, mrYear);          
					yearCosts2 = monetaryMgr.GetICTObjectsMaintenanceCosts(refs, secondYear, secondYear, mrYear2);

					string name = ds.GetString(idx, "Name");
					
					arrLabels.Add(name);
					arrYearCosts.Add(yearCosts);
					arrYear2Costs.Add(yearCosts2);
				}
				
				barchartGraphics.BarchartData.Labels = arrLabels;
				
				// First series
				string serieHeader = firstYear.ToString(CultureInfo.InvariantCulture) + " (" + MonetaryColInfo.GetCaption(mrYear) + ")";
				AlfaBarchartSerie serie1 = new AlfaBarchartSerie(serieHeader);
				barchartGraphics.BarchartData.Series.Add(serie1);

				// Second series
				serieHeader = secondYear.ToString(CultureInfo.InvariantCulture) + " (" + MonetaryColInfo.GetCaption(mrYear2) + ")";
				AlfaBarchartSerie serie2 = new AlfaBarchartSerie(serieHeader);
				barchartGraphics.BarchartData.Series.Add(serie2);

				// Items are added by index, so position idx in both series lines up with label
				// idx.
				for (int idx = 0; idx < arrLabels.Count; idx++)
				{
					AlfaBarchartItem item = new AlfaBarchartItem(arrYearCosts[idx]);
					serie1.Items.Add(item);

					item = new AlfaBarchartItem(arrYear2Costs[idx]);
					serie2.Items.Add(item);
				}
			}
			catch (System.Exception ex) 
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
		#endregion
	}
}
