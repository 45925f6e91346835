/*
 * Builds license-usage presentations (a table, a doughnut chart and a bar chart) from the policy
 * rows held in _anSelPolicyDetails, with _anPolicyItemType choosing between per-user login figures
 * and per-class object-creation figures. Each of the three presentation handlers first checks that
 * those rows exist; if they don't, it shows the no-data caption and stops. The table builders and
 * GetCountDetails count rows into the current calendar month and into rolling 3, 6 and 12 month
 * windows ending now. The bar chart counts rows per month from the date in edtFromDate, and the
 * doughnut groups rows by days since their date, using the bounds in _lstNumberofLogins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	/// <summary>
	/// Keeps the selected policy rows, the policy type and the bar-chart start month as instance
	/// state, so the handlers and helpers read the same data between calls.
	/// </summary>
	[AlfaCore.AlfaClass("ViewHandler")]
	public class ADMIN_LicenseUsageViewHandler : AlfaCore.AlfaExecutable 
	{
		/// <summary>
		/// Every builder reads this; when it is null or has no rows, the handlers show
		/// _NoDataToDisplay instead of building output.
		/// </summary>
		private AlfaDataSet _anSelPolicyDetails = null;
		/// <summary>
		/// Only UserLoginPolicy and ObjectCreationPolicy produce output; any other value leaves the
		/// DataSet or GraphicObject unset.
		/// </summary>
		private AlfaCore.Licensing.AlfaLicensePolicyTypes _anPolicyItemType;
		/// <summary>
		/// Column index passed to GetDate for user-login rows; the object-creation overload of
		/// GetCountDetails reads column 1 instead.
		/// </summary>
		private int _iLastLoginIdx = -1;
		private string _NoDataToDisplay = SolTr.Translate("There are no license usage data available.");
		/// <summary>
		/// First month of the bar chart; DateTime.MinValue means a fixed twelve-month span ending
		/// with the current month.
		/// </summary>
		private DateTime _dtSelectedDate = DateTime.MinValue;
		private string _colUserName = SolTr.Translate("User Name");
		private string _colLastLoginDate = SolTr.Translate("Last Login Date");
		private string _colCurrentMonth = SolTr.Translate("Current Month");
		private string _colLast3Month = SolTr.Translate("Last 3 Months");
		private string _colLast6Month = SolTr.Translate("Last 6 Months");
		private string _colLast12Month = SolTr.Translate("Last 12 Months");
		private string _colClassName = SolTr.Translate("Class Name");
		/// <summary>
		/// Upper bounds in days for the doughnut slices, where each slice starts one day after the
		/// previous bound: 0–1, 2–5, 6–10, 11–25, 26–50, 51–100, 101–365. Only 365 exceeds 100, so
		/// only the last slice gets the "more than" label.
		/// </summary>
		private List<int> _lstNumberofLogins = new List<int> { 1, 5, 10, 25, 50, 100, 365 };
		
		public ADMIN_LicenseUsageViewHandler() {		
		}

		/// <summary>
		/// Clears the caption first so no stale no-data message stays; only the login table sets a
		/// caption of its own.
		/// </summary>
		[AlfaCore.AlfaMethod("ViewHandler", AlfaCore.AlfaMethodAttribute.OnGetPresentationData)]
		public void GetDetailsasDataset(PrideRen.AlfaPresentationDataSet anObject)
		{
			anObject.CaptionBarString = String.Empty;
			if (_anSelPolicyDetails == null || _anSelPolicyDetails.Rows.Count <= 0)
			{
				anObject.CaptionBarString = _NoDataToDisplay;
				return;
			}
			if (_anPolicyItemType == AlfaCore.Licensing.AlfaLicensePolicyTypes.UserLoginPolicy)
			{
				anObject.DataSet = GetUserLoginChartDetails();
				anObject.CaptionBarString = SolTr.Translate("Login over time");
			}
			if (_anPolicyItemType == AlfaCore.Licensing.AlfaLicensePolicyTypes.ObjectCreationPolicy)
			{
				anObject.DataSet = GetObjectCreationDetails();
			}
		}

		[AlfaCore.AlfaMethod("ViewHandler", AlfaCore.AlfaMethodAttribute.OnGetPresentationData)]
		public void GetDetailsasDoughnut(PrideRen.AlfaPresentationBusinessGraphics anObject)
		{
			// CaptionBarHeaderUpdate also guarantees a non-null dataset, which
			// GetNumberofTimesLoggedIn relies on because it has no null check.
			if (!CaptionBarHeaderUpdate(anObject))
				return;
			anObject.GraphicObject = GetConsumptionDoughnutChartDetails();
		}

		[AlfaCore.AlfaMethod("ViewHandler", AlfaCore.AlfaMethodAttribute.OnGetPresentationData)]
		public void GetDetailsasBarChart(PrideRen.AlfaPresentationBusinessGraphics anObject)
		{

			if (!CaptionBarHeaderUpdate(anObject))
				return;
			
			// Reset on every call so an empty or unparsable date falls back to twelve months and
			// not to the previous selection; a failed TryParse also leaves MinValue.
			_dtSelectedDate = DateTime.MinValue;
			string anDate = anObject.View.FindControlByName("edtFromDate").Data;
			if (!string.IsNullOrWhiteSpace(anDate))
			{
				DateTime.TryParse(anDate, out _dtSelectedDate);
			}
			
			if (_anPolicyItemType == AlfaCore.Licensing.AlfaLicensePolicyTypes.UserLoginPolicy)
			{
				anObject.GraphicObject = GetConsumptioninBarChartDetails(AlfaCore.Tr.Translate("User Login Over Time"));
			}
			if (_anPolicyItemType == AlfaCore.Licensing.AlfaLicensePolicyTypes.ObjectCreationPolicy)
			{
				anObject.GraphicObject = GetConsumptioninBarChartDetails(AlfaCore.Tr.Translate("Object Creation Over Time"));
			}

		}

		/// <summary>
		/// Returns one counter per month, keyed "MMM yyyy" in the current culture and inserted
		/// oldest first, ending with the current month. iEndCount is the inclusive month distance:
		/// a date four months back gives 4 + 1 = 5 keys, from AddMonths(-4) to AddMonths(0). A
		/// selected date in a future month clamps to 0 through Math.Max, which gives an empty
		/// result.
		/// </summary>
		private Dictionary<string, int> GetBarChartCount()
		{
			Dictionary<string, int> dtMontlyData = new Dictionary<string, int>();
			if (_anSelPolicyDetails == null || _anSelPolicyDetails.Rows.Count <= 0)
				return dtMontlyData;
			int iStart = 1;
			int iEndCount = 12;
			if (_dtSelectedDate != DateTime.MinValue)
				iEndCount = Math.Max(0, ((DateTime.Now.Month + (DateTime.Now.Year * 12)) - (_dtSelectedDate.Month + (_dtSelectedDate.Year * 12)) + 1));
			// i runs 1..iEndCount, so the offset i - iEndCount runs from 1 - iEndCount up to 0.
			Enumerable.Range(iStart, iEndCount).Select(i => DateTime.Now.AddMonths(i - iEndCount).ToString("MMM yyyy")).ToList().ForEach(item => dtMontlyData.Add(item, 0));
			for (int l = 0; l < _anSelPolicyDetails.Rows.Count; l++)
			{
				DateTime dtLoginDate = _anSelPolicyDetails[l].GetDate(_iLastLoginIdx);
				string iRowMonth = dtLoginDate.ToString("MMM yyyy");
				// When no key matches, FirstOrDefault returns the default pair with a null key, so
				// the check below skips rows outside the charted months.
				var matchKVPair = dtMontlyData.FirstOrDefault(kvPair => string.Equals(kvPair.Key, iRowMonth, StringComparison.OrdinalIgnoreCase));
				if (!string.IsNullOrWhiteSpace(matchKVPair.Key))
				{
					dtMontlyData[matchKVPair.Key] = dtMontlyData[matchKVPair.Key] + 1;
				}
			}
			return dtMontlyData;
		}

		/// <summary>
		/// Returns AlfaReference.Empty when nothing is selected in cmbActiveLicenseItems; otherwise
		/// it builds a reference from the Name value of the first selected index.
		/// </summary>
		private AlfaReference SelectedPolicyItem(PrideRen.IAlfaView aView)
		{
			AlfaReference anReference = AlfaReference.Empty;
			AlfaControl anCtrl = (AlfaControl)aView.FindControl("cmbActiveLicenseItems");

			if (anCtrl.DataSet.SelectedIndexes.Count <= 0)
				return anReference;

			int iSelPos = anCtrl.DataSet.SelectedIndexes[0];
			anReference = new AlfaReference(anCtrl.DataSet.GetValue(iSelPos, "Name").Datum.ToString());
			return anReference;
		}

		/// <summary>
		/// Counts the rows whose sColName column equals the reference's string. The windows
		/// overlap, so one row from two months ago adds to the 3, 6 and 12 month totals. The
		/// current month is a calendar test, while the others are rolling windows ending now. A
		/// future date in the current month therefore counts only in CurrentMonth.
		/// </summary>
		private (int CurrentMonth, int Last3Month, int Last6Month, int Last12Month) GetCountDetails(string sColName, AlfaReference anUsr)
		{
			int cMon = 0; int l3Mon = 0; int l6Mon = 0; int l12 = 0;
			if (_anSelPolicyDetails == null || _anSelPolicyDetails.Rows.Count <= 0)
				return (cMon, l3Mon, l6Mon, l12);
			var rows = _anSelPolicyDetails.FindRowsByValue(sColName, anUsr.ToString());
			foreach (var row in rows)
			{
				DateTime dtLoginDate = row.GetDate(_iLastLoginIdx);
				DateTime now = DateTime.Now;
				if (dtLoginDate.Month == now.Month && dtLoginDate.Year == now.Year)
				{
					cMon = cMon + 1;
				}
				if (dtLoginDate <= now && dtLoginDate >= now.AddMonths(-3))
				{
					l3Mon = l3Mon + 1;
				}
				if (dtLoginDate <= now && dtLoginDate >= now.AddMonths(-6))
				{
					l6Mon = l6Mon + 1;
				}
				if (dtLoginDate <= now && dtLoginDate >= now.AddMonths(-12))
				{
					l12 = l12 + 1;
				}
			}
			return (cMon, l3Mon, l6Mon, l12);
		}
		/// <summary>
		/// Uses the same window rules as the user overload, but matches every row on the ClassId of
		/// the reference in column 0 and takes the date from column 1.
		/// </summary>
		private (int CurrentMonth, int Last3Month, int Last6Month, int Last12Month) GetCountDetails(int sClassID)
		{
			int cMon = 0; int l3Mon = 0; int l6Mon = 0; int l12 = 0;
			if (_anSelPolicyDetails == null || _anSelPolicyDetails.Rows.Count <= 0)
				return (cMon, l3Mon, l6Mon, l12);
			foreach(var row in _anSelPolicyDetails.Rows)
			{
				if (row.GetReference(0).ClassId == sClassID)
				{
					DateTime dtLoginDate = row.GetDate(1);
					DateTime now = DateTime.Now;
					if (dtLoginDate.Month == now.Month && dtLoginDate.Year == now.Year)
					{
						cMon = cMon + 1;
					}
					if (dtLoginDate <= now && dtLoginDate >= now.AddMonths(-3))
					{
						l3Mon = l3Mon + 1;
					}
					if (dtLoginDate <= now && dtLoginDate >= now.AddMonths(-6))
					{
						l6Mon = l6Mon + 1;
					}
					if (dtLoginDate <= now && dtLoginDate >= now.AddMonths(-12))
					{
						l12 = l12 + 1;
					}
				}
			}
			return (cMon, l3Mon, l6Mon, l12);
		}

		/// <summary>
		/// Counts rows whose whole days since their date (TimeSpan.Days truncates) fall in the
		/// inclusive range. Future dates give negative days and are never counted. The label is "in
		/// 1 day" when the end is 1, "more than {start} days" when the end exceeds 100, and
		/// "between" otherwise.
		/// </summary>
		private (int iCount, string sColumnName) GetNumberofTimesLoggedIn(int iRangeStart, int iRangeEnd)
		{
			int iCount = 0;
			bool bLastCount = false;
			string sColName = string.Empty;
			if (iRangeEnd > 100)
			{
				bLastCount = true;
			}
			
			for (int j = 0; j < _anSelPolicyDetails.Rows.Count; j++)
			{
				DateTime dtLoginDate = _anSelPolicyDetails[j].GetDate(_iLastLoginIdx);
				TimeSpan iDateDiff = DateTime.Now.Subtract(dtLoginDate);
				if (iDateDiff.Days >= iRangeStart && iDateDiff.Days <= iRangeEnd)
				{
					iCount = iCount + 1;
				}
			}
			if (iRangeEnd == 1)
			{
				sColName = AlfaCore.Tr.Translate(string.Format("in {0} day", iRangeEnd));
			}
			else if (bLastCount)
			{
				sColName = AlfaCore.Tr.Translate(string.Format("more than {0} days", iRangeStart));
			}
			else
			{ 
				sColName = AlfaCore.Tr.Translate(string.Format("between {0} and {1} days", iRangeStart,  iRangeEnd));
			}
			return (iCount, sColName);
		}

		/// <summary>
		/// Resets the caption and returns false, with the no-data caption set, when there are no
		/// rows. Callers return at once on false.
		/// </summary>
		private bool CaptionBarHeaderUpdate(PrideRen.AlfaPresentationBusinessGraphics anObject)
		{
			anObject.CaptionBarString = String.Empty;
			if (_anSelPolicyDetails == null || _anSelPolicyDetails.Rows.Count <= 0)
			{
				anObject.CaptionBarString = _NoDataToDisplay;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Builds one horizontal series named after the header. It adds the labels and values in
		/// the same loop so each label lines up with its bar, taking the months in the reverse of
		/// the order GetBarChartCount returns.
		/// </summary>
		private AlfaBarchartGraphics GetConsumptioninBarChartDetails(string sHeader)
		{
			AlfaBarchartGraphics aBarChart = new PrideRen.AlfaBarchartGraphics
			{
				EnableNavigation = true,
				ShowLegend = true,
				ShowTooltip = true,
				SelectionEnabled = true,
				Horizontal = true,
				BarSeriesPlacement = AlfaBarchartGraphics.BarSeriesPlacementType.Beside,
				WriteValues = true,
				CumulativeValues = true,
				ValueTagFormat = "#0"
			};
			aBarChart.Header = sHeader;
			AlfaBarchartSerie aBarChartSeries = new PrideRen.AlfaBarchartSerie(sHeader);
			foreach (var kvPair in GetBarChartCount().Reverse().ToDictionary(x => x.Key, x => x.Value))
			{
				aBarChart.BarchartData.Labels.Add(kvPair.Key);
				AlfaBarchartItem aBarChartItem = new PrideRen.AlfaBarchartItem(kvPair.Value);
				aBarChartSeries.Items.Add(aBarChartItem);
			}

			aBarChart.BarchartData.Series.Add(aBarChartSeries);
			QuanoLix.TextAttributes anTextAttributes = (QuanoLix.TextAttributes)aBarChart.Style.ValueTagsTextAttributes.Clone();
			aBarChart.Style.ValueTagsTextAttributes = anTextAttributes;
			return aBarChart;
		}
			
		/// <summary>
		/// Builds one slice per bound in _lstNumberofLogins. The lambda captures iRangeStart and
		/// moves it past each bound, so each slice's range starts one day after the previous
		/// slice's range ends.
		/// </summary>
		private PrideRen.AlfaPiechartGraphics GetConsumptionDoughnutChartDetails()
		{
			PrideRen.AlfaPiechartGraphics aGraphicObject = new PrideRen.AlfaPiechartGraphics();
			aGraphicObject.WriteValues = true;
			aGraphicObject.EnableNavigation = true;
			aGraphicObject.ShowLegend = true;
			aGraphicObject.ShowTooltip = true;
			aGraphicObject.SelectionEnabled = true;
			aGraphicObject.Header = AlfaCore.Tr.Translate("Current License Consumption");

			aGraphicObject.SubType = AlfaPiechartGraphics.ChartSubType.Doughnut;

			int iRangeStart = 0;
			_lstNumberofLogins.ForEach(itm =>
				{
					var iCounttext = GetNumberofTimesLoggedIn(iRangeStart, itm);
					AlfaPiechartItem aGraphicItem = new PrideRen.AlfaPiechartItem(iCounttext.iCount);
					aGraphicItem.Text = iCounttext.sColumnName;
					aGraphicObject.PiechartData.Add(aGraphicItem);
					iRangeStart = itm + 1;
				}
			);

			return aGraphicObject;
		}

		/// <summary>
		/// Returns one row per person who has a non-empty reference and at least one A_USER row,
		/// plus a yellow Total row. The Total row is added first so it stays on top, and its sums
		/// are filled in only after the loop.
		/// </summary>
		private AlfaDataSet GetUserLoginChartDetails()
		{
			AlfaDataSet dsUserLogins = Cntx.CreateDataSet();
			dsUserLogins.AddColumn(_colUserName, AlfaValueType.String, true);
			dsUserLogins.AddColumn(_colLastLoginDate, AlfaValueType.String, false);
			dsUserLogins.AddColumn(_colCurrentMonth, AlfaValueType.String, false);
			dsUserLogins.AddColumn(_colLast3Month, AlfaValueType.String, false);
			dsUserLogins.AddColumn(_colLast6Month, AlfaValueType.String, false);
			dsUserLogins.AddColumn(_colLast12Month, AlfaValueType.String, false);
			dsUserLogins.Info = new AlfaDataSetInfo();
			dsUserLogins.Info.CreateColInfo(_colUserName, 0, 30);
			dsUserLogins.Info.CreateColInfo(_colLastLoginDate, 1, 30);
			dsUserLogins.Info.CreateColInfo(_colCurrentMonth, 2, 30);
			dsUserLogins.Info.CreateColInfo(_colLast3Month, 3, 30);
			dsUserLogins.Info.CreateColInfo(_colLast6Month, 4, 30);
			dsUserLogins.Info.CreateColInfo(_colLast12Month, 5, 30);
			AlfaSql aSQL = new AlfaSql("Person", "USER_NAME,Name,FirstName,REFSTR", "USER_NAME");
			AlfaDataSet dsPersons = Cntx.ModelSource.GetDataSet(aSQL);
			var rowTot = dsUserLogins.AddEmptyRow();
			rowTot[0].Set("Total");
			rowTot.CreateCellInfo(0, System.Drawing.Color.Black, System.Drawing.Color.Yellow);
			rowTot.CreateCellInfo(1, System.Drawing.Color.Black, System.Drawing.Color.Yellow);
			rowTot.CreateCellInfo(2, System.Drawing.Color.Black, System.Drawing.Color.Yellow);
			rowTot.CreateCellInfo(3, System.Drawing.Color.Black, System.Drawing.Color.Yellow);
			rowTot.CreateCellInfo(4, System.Drawing.Color.Black, System.Drawing.Color.Yellow);
			rowTot.CreateCellInfo(5, System.Drawing.Color.Black, System.Drawing.Color.Yellow);
			int iCurrentMonth = 0;
			int i3Months = 0;
			int i6Months = 0;
			int i12Months = 0;
			for (int j = 0; j < dsPersons.Rows.Count; j++)
			{
				AlfaReference anRef = dsPersons.Rows[j].Reference;
				if (AlfaReference.IsNullOrEmpty(anRef))
					continue;
				// Takes the first matching row for the last-login column; persons with no usage
				// rows are left out of the table entirely.
				var rowlogin = _anSelPolicyDetails.FindRowByValue("A_USER", anRef.ToString());
				if (rowlogin == null)
					continue;
				AlfaDataSetRow anDSRow = dsUserLogins.AddEmptyRow();
				anDSRow.Values[0].Set(dsPersons.GetString(j, "Name"));
				anDSRow.Values[1].Set(rowlogin.GetDate(_iLastLoginIdx));
				// Sums the person's counts into the totals while writing them into that person's
				// row, so the Total row equals the sum of the listed rows.
				var ret = GetCountDetails("A_USER", anRef);
				iCurrentMonth = iCurrentMonth + ret.CurrentMonth;
				anDSRow.Values[2].Set(ret.CurrentMonth);
				i3Months = i3Months + ret.Last3Month;
				anDSRow.Values[3].Set(ret.Last3Month);
				i6Months = i6Months + ret.Last6Month;
				anDSRow.Values[4].Set(ret.Last6Month);
				i12Months = i12Months + ret.Last12Month;
				anDSRow.Values[5].Set(ret.Last12Month);
			}
			rowTot.Values[2].Set(iCurrentMonth);
			rowTot.Values[3].Set(i3Months);
			rowTot.Values[4].Set(i6Months);
			rowTot.Values[5].Set(i12Months);
			return dsUserLogins;
		}

		/// <summary>
		/// Collects the distinct classes referenced in column 0 and skips ClassIds that
		/// FindClassById cannot resolve. It then writes one count row per class under a yellow
		/// Total row placed first.
		/// </summary>
		private AlfaDataSet GetObjectCreationDetails()
		{
			AlfaDataSet dsUserLogins = Cntx.CreateDataSet();
			dsUserLogins.AddColumn(_colClassName, AlfaValueType.String, true);
			dsUserLogins.AddColumn(_colCurrentMonth, AlfaValueType.String, false);
			dsUserLogins.AddColumn(_colLast3Month, AlfaValueType.String, false);
			dsUserLogins.AddColumn(_colLast6Month, AlfaValueType.String, false);
			dsUserLogins.AddColumn(_colLast12Month, AlfaValueType.String, false);
			dsUserLogins.Info = new AlfaDataSetInfo();
			dsUserLogins.Info.CreateColInfo(_colClassName, 0, 30);
			dsUserLogins.Info.CreateColInfo(_colCurrentMonth, 1, 30);
			dsUserLogins.Info.CreateColInfo(_colLast3Month, 2, 30);
			dsUserLogins.Info.CreateColInfo(_colLast6Month, 3, 30);
			dsUserLogins.Info.CreateColInfo(_colLast12Month, 4, 30);

			List<AlfaClass> lstClasses = new List<AlfaClass>();
			for (int j = 0; j < _anSelPolicyDetails.Rows.Count; j++)
			{
				AlfaReference anRef = _anSelPolicyDetails.Rows[j].GetReference(0);
				AlfaClass anClass = Cntx.ModelSource.FindClassById(anRef.ClassId);
				if (anClass == null || lstClasses.Contains(anClass))
					continue;
				lstClasses.Add(anClass);
			}

			var rowTot = dsUserLogins.AddEmptyRow();
			rowTot[0].Set("Total");
			rowTot.CreateCellInfo(0, System.Drawing.Color.Black, System.Drawing.Color.Yellow);
			rowTot.CreateCellInfo(1, System.Drawing.Color.Black, System.Drawing.Color.Yellow);
			rowTot.CreateCellInfo(2, System.Drawing.Color.Black, System.Drawing.Color.Yellow);
			rowTot.CreateCellInfo(3, System.Drawing.Color.Black, System.Drawing.Color.Yellow);
			rowTot.CreateCellInfo(4, System.Drawing.Color.Black, System.Drawing.Color.Yellow);

			int iCurrentMonth = 0; int i3Months = 0; int i6Months = 0; int i12Months = 0;
			// GetCountDetails rescans every policy row for each class, so the cost grows with rows
			// times classes.
			lstClasses.ForEach(item =>
				{
					AlfaDataSetRow anDSRow = dsUserLogins.AddEmptyRow();
					anDSRow.Values[0].Set(item.Name);
					var iCounthelper = GetCountDetails(item.Id);
					iCurrentMonth = iCurrentMonth + iCounthelper.CurrentMonth;
					anDSRow.Values[1].Set(iCounthelper.CurrentMonth);
					i3Months = i3Months + iCounthelper.Last3Month;
					anDSRow.Values[2].Set(iCounthelper.Last3Month);
					i6Months = i6Months + iCounthelper.Last6Month;
					anDSRow.Values[3].Set(iCounthelper.Last6Month);
					i12Months = i12Months + iCounthelper.Last12Month;
					anDSRow.Values[4].Set(iCounthelper.Last12Month);
				}
			);
			rowTot.Values[1].Set(iCurrentMonth);
			rowTot.Values[2].Set(i3Months);
			rowTot.Values[3].Set(i6Months);
			rowTot.Values[4].Set(i12Months);
			return dsUserLogins;
		}

		/// <summary>
		/// Joins one line per row with a non-blank Name, as "Name - Description", or as the name
		/// alone when the description is blank. Returns an empty string for a null or empty
		/// dataset.
		/// </summary>
		private string GetPolicyItemHint(AlfaDataSet dsPolicyItems)
		{
			string sInfo = string.Empty;
			if (dsPolicyItems == null || dsPolicyItems.Rows.Count <= 0)
				return sInfo;
			int iNameIdx = dsPolicyItems.GetColIndex("Name");
			int iDescIdx = dsPolicyItems.GetColIndex("Description");
			List<String> astrInfo = new List<String>();
			foreach (var row in dsPolicyItems.Rows)
			{
				String sName = row.GetString(iNameIdx, true);//Name
				if (!String.IsNullOrWhiteSpace(sName))
				{
					String sDescription = row.GetString(iDescIdx, true);//Description
					if (!String.IsNullOrWhiteSpace(sDescription))
					{
						astrInfo.Add(sName + " - " + sDescription);
					}
					else
					{
						astrInfo.Add(sName);
					}
				}
			}
			sInfo = string.Join("\n", astrInfo);
			return sInfo;
		}
	}

}
