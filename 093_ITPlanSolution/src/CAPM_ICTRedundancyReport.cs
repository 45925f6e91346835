/*
 * Draws a horizontal bar chart that compares, for each business function of the capabilities in
 * Globals["Capabilities"], how many ICT objects serve it in a reference year and in the year
 * after. GetFunctionHash reruns one shared CapabilityUsage with a given application date and
 * groups its service rows by function. OnGetData calls it twice, merges the function keys of both
 * runs, sorts them by display name and turns the two counts into two bar series. The reference
 * date is the context's Date, or today when none is set.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class CAPM_ICTRedundancyReport : AlfaExecutable
	{
		/// <summary>
		/// Reconfigured and rerun by each GetFunctionHash call, so it holds the results for the
		/// last date computed.
		/// </summary>
		private CapabilityUsage capUsage;

		public CAPM_ICTRedundancyReport()
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationBusinessGraphics anObject)
		{
			try
			{
				string appState = Cntx.GetStrValue(anObject.ContextReference, "ApplicationState");
				DateTime thisYear = Cntx.GetDateTimeValue(anObject.ContextReference, "Date");
				if (thisYear == DateTime.MinValue)
				{
					thisYear = DateTime.Today;
				}
				AlfaRefArray capRefs = (AlfaRefArray)anObject.Globals["Capabilities"];
				if (capRefs == null)
				{
					return;
				}
				capUsage = new CapabilityUsage(Cntx);
				capUsage.ConsiderApplications = true;
				capUsage.ConsiderFunctions = true;
				capUsage.ConsiderICTObjects = true;
				capUsage.ConsiderServices = true;
				capUsage.AppDate = thisYear;
				capUsage.BusinessSupportDate = thisYear;
				capUsage.AppState = appState;
				// Computed for thisYear first and then one year later; afterwards AppDate stays at
				// the later date while BusinessSupportDate remains thisYear.
				Hashtable thisYearFHash = GetFunctionHash(capUsage, capRefs, thisYear);
				Hashtable nextYearFHash = GetFunctionHash(capUsage, capRefs, thisYear.AddYears(1));
				// Union of the function keys of both years, so a function present in only one year
				// still gets a bar.
				AlfaRefImageArray functionArray = new AlfaRefImageArray();
				IDictionaryEnumerator enumerator = thisYearFHash.GetEnumerator();
				while (enumerator.MoveNext())
				{
					functionArray.Adjoin((AlfaRefImage)enumerator.Key);
				}
				enumerator = nextYearFHash.GetEnumerator();
				while (enumerator.MoveNext())
				{
					functionArray.Adjoin((AlfaRefImage)enumerator.Key);
				}
				functionArray.SortByImage();
				AlfaStrArray yearNames = new AlfaStrArray();
                // Series names follow the value indices 0 and 1 used below; a Date of 2024-05-01
                // yields the series 2024 and 2025.
                yearNames.Add(thisYear.Year.ToString());
                yearNames.Add(thisYear.AddYears(1).Year.ToString());
                EasyBarChart barChart = new EasyBarChart(Tr.TranslateMM(anObject.Control.View.ViewDef.Caption), yearNames);
				for (int i = 0; i < ((ArrayList)functionArray).Count; i++)
				{
					AlfaRefArray thisYearFArray = (AlfaRefArray)thisYearFHash[functionArray[i]];
					AlfaRefArray nextYearFArray = (AlfaRefArray)nextYearFHash[functionArray[i]];
					EasyBarChartItem barItem = barChart.CreateItem(functionArray[i].Image.ToString());
					// A function absent from one year's hash gets no value for that series.
					if (thisYearFArray != null)
					{
						barItem.SetValue(0, checked((double)((ArrayList)thisYearFArray).Count));
					}
					if (nextYearFArray != null)
					{
						barItem.SetValue(1, checked((double)((ArrayList)nextYearFArray).Count));
					}
				}
				AlfaBarchartGraphics graphicObject = barChart.CreateGraphicObject();
				graphicObject.Horizontal = true;
				graphicObject.BarSeriesPlacement = AlfaBarchartGraphics.BarSeriesPlacementType.Beside;
				graphicObject.XAxisName = SolTr.Translate("Number of ICT objects");
				anObject.GraphicObject = graphicObject;
			}
			catch (Exception ex)
			{
				Exception ex2 = ex;
				anObject.ErrorState.Set(ex2, AppError.Error);
			}
		}

		private Hashtable GetFunctionHash(CapabilityUsage usage, AlfaRefArray capRefs, DateTime aDate)
		{
			Hashtable functionHash = new Hashtable();
			// AppDate is set before Create so that each run is made with the date passed in.
			usage.AppDate = aDate;
			usage.Create(capRefs);
			if (usage.ServiceDataSet != null)
			{
				AlfaDataSet src = usage.ServiceDataSet;
				for (int i = 0; i < src.Count; i++)
				{
					AlfaReference funRef = src.GetReference(i, "Function");
					AlfaReference oRef = src.GetReference(i, "ICTObject");
					AlfaRefImage funImage = new AlfaRefImage(funRef, src.GetString(i, "FunctionName"));
					// Rows are grouped under a key built from the function reference and name; the
					// first row of a function creates its list and later rows add their ICT object
					// to it.
					AlfaRefArray oArray = (AlfaRefArray)functionHash[funImage];
					if (oArray == null)
					{
						oArray = new AlfaRefArray();
						functionHash.Add(funImage, oArray);
					}
					oArray.Adjoin(oRef);
				}
			}
			// The table is empty when the usage has no service data.
			return functionHash;
		}
	}
}
