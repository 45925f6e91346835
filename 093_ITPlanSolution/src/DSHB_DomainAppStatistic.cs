/*
 * Builds a small statistics table for the domain named in the context object. It gathers the
 * applications of the domains reached from that domain through ConsistsOf, and counts the active,
 * retired and new ones for last year and for the current calendar year. It writes one row per
 * figure, each with a trend icon. A further row gives this domain's current active count as a
 * share of all applications in the active state. Exceptions are reported through the presentation
 * object's error state, not thrown.
 */
using System;
using System.Text;
using AlfaCore;
using ZendeLin;

using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class DSHB_DomainAppStatistic : AlfaExecutable
	{
		/// <summary>
		/// Read from the presentation object's XML definition; it stays null until Init runs, and
		/// OnGetData uses that null as its cue to initialise.
		/// </summary>
		new DashboardConfig			config;
		/// <summary>
		/// Receives the message of a failed configuration read, because Init stores the error
		/// instead of rethrowing it.
		/// </summary>
		private	string				error = "";		// error message

		public DSHB_DomainAppStatistic() : base() {}

		// Inicializalo: olvassa be a konfigurációt
		public void Init(AlfaPresentationObject anObject)
		{
			// The new config is assigned before reading, so config is non-null even if ReadXml
			// fails, and Init is not tried again on later calls.
			config = new DashboardConfig();
			try
			{
				config.ReadXml(anObject.XmlDef);
			}
			catch(Exception e)
			{
				error = e.Message;
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				((PageableDataSetBasedPO)anObject).DataSet = null;
				// The configuration is read lazily, from the same object that asks for data, on
				// the first call.
				if (config == null)
					Init(anObject);

				// Without a Domain reference the method returns here, and the data set cleared
				// just above leaves the view empty.
				AlfaReference  rDomain = Cntx.GetRefValue(anObject.ContextReference, "Domain");
				if (rDomain.IsEmpty)
					return;
				// The reference array is joined into a comma list for the query below.
				AlfaRefArray rDomains = Cntx.GetAllObjectsRecursive(rDomain, "ConsistsOf");

				AlfaSql sql = new AlfaSql("Application", "Name,Version,StartDate,EndDate,ObjectState", "Name,Version");
				// CONTAINSOR matches an application whose Domain refers to any of the listed
				// domains.
				sql.Where = "Domain CONTAINSOR '" + rDomains.ToCommaString() + "'";
				AlfaDataSet dsApps = Cntx.GetDataSet(sql);
				// The three state names are fetched once, so the loop only compares strings.
				string sLiveAppStateName = ObjectStateManager.GetPlanStateName(Cntx);
				string sActiveAppStateName = ObjectStateManager.GetActiveStateName(Cntx);
				string sRetiredAppStateName = ObjectStateManager.GetRetiredStateName(Cntx);
				// Comparisons use calendar years only. If Y is the current year, an active
				// application starting in Y-2 and ending in Y+1 counts as active for both Y-1 and
				// Y.
				int iYear = DateTime.Today.Year;
				int iPrevYear = iYear - 1;
				int iNewApps = 0, iRetiredApps = 0, iActiveApps = 0;
				int iNewAppsLast = 0, iRetiredAppsLast = 0, iActiveAppsLast = 0;

				// The six tests are independent, so one application can raise several counters.
				// Every test uses the application's state today, including the tests for last
				// year.
				for (int i = 0; i < dsApps.Count; i++)
				{
					string sState = dsApps.GetString(i, "ObjectState");
					DateTime dtStart = dsApps.GetDate(i, "StartDate");
					DateTime dtEnd = dsApps.GetDate(i, "EndDate");
					if (sState == sLiveAppStateName && dtStart.Year == iYear)
						iNewApps++;
					if (sState == sRetiredAppStateName && dtEnd.Year == iYear)
						iRetiredApps++;
					// An active application counts for a year when that year lies between its
					// start year and end year, both inclusive.
					if (sState == sActiveAppStateName && dtStart.Year <= iYear && dtEnd.Year >= iYear)
						iActiveApps++;
					if (sState == sLiveAppStateName && dtStart.Year == iPrevYear)
						iNewAppsLast++;
					if (sState == sRetiredAppStateName && dtEnd.Year == iPrevYear)
						iRetiredAppsLast++;
					if (sState == sActiveAppStateName && dtStart.Year <= iPrevYear && dtEnd.Year >= iPrevYear)
						iActiveAppsLast++;
				}

				// The variable is reused for the output table. The query rows are no longer needed
				// once the counters are filled.
				dsApps = Cntx.CreateDataSet();
				dsApps.AddColumn("Statistic", AlfaValueType.String, false);
				dsApps.AddColumn(iPrevYear.ToString(), AlfaValueType.String, false);
				// The year columns are named by the year as text, and later PutValue and
				// column-info calls address them by that same string.
				dsApps.AddColumn(iYear.ToString(), AlfaValueType.String, false);
				dsApps.AddColumn("Trend", AlfaValueType.String, false);
				dsApps.AddEmptyRow();
				// Each value goes to Count - 1, the row that AddEmptyRow has just appended.
				dsApps.PutValue(dsApps.Count - 1, "Statistic",SolTr.Translate("Active Applications"));
				dsApps.PutValue(dsApps.Count - 1, iPrevYear.ToString(), iActiveAppsLast);
				dsApps.PutValue(dsApps.Count - 1, iYear.ToString(), iActiveApps);
				// The three comparisons exclude one another, so exactly one Trend icon is set:
				// gr_2 when the count rose, gr_4 when it fell, gr_3 when it is unchanged.
				if (iActiveApps > iActiveAppsLast)
					dsApps.PutValue(dsApps.Count - 1, "Trend", "Icon:prioritization_gr_2");
				if (iActiveApps < iActiveAppsLast)
					dsApps.PutValue(dsApps.Count - 1, "Trend", "Icon:prioritization_gr_4");
				if (iActiveApps == iActiveAppsLast)
					dsApps.PutValue(dsApps.Count - 1, "Trend", "Icon:prioritization_gr_3");

				dsApps.AddEmptyRow();
				dsApps.PutValue(dsApps.Count - 1, "Statistic", SolTr.Translate("Retired Applications"));
				dsApps.PutValue(dsApps.Count - 1, iPrevYear.ToString(), iRetiredAppsLast);
				dsApps.PutValue(dsApps.Count - 1, iYear.ToString(), iRetiredApps);
				if (iRetiredApps > iRetiredAppsLast)
					dsApps.PutValue(dsApps.Count - 1, "Trend", "Icon:prioritization_gr_2");
				if (iRetiredApps < iRetiredAppsLast)
					dsApps.PutValue(dsApps.Count - 1, "Trend", "Icon:prioritization_gr_4");
				if (iRetiredApps == iRetiredAppsLast)
					dsApps.PutValue(dsApps.Count - 1, "Trend", "Icon:prioritization_gr_3");

				dsApps.AddEmptyRow();
				dsApps.PutValue(dsApps.Count - 1, "Statistic", SolTr.Translate("New Applications"));
				dsApps.PutValue(dsApps.Count - 1, iPrevYear.ToString(), iNewAppsLast);
				dsApps.PutValue(dsApps.Count - 1, iYear.ToString(), iNewApps);
				if (iNewApps > iNewAppsLast)
					dsApps.PutValue(dsApps.Count - 1, "Trend", "Icon:prioritization_gr_2");
				if (iNewApps < iNewAppsLast)
					dsApps.PutValue(dsApps.Count - 1, "Trend", "Icon:prioritization_gr_4");
				if (iNewApps == iNewAppsLast)
					dsApps.PutValue(dsApps.Count - 1, "Trend", "Icon:prioritization_gr_3");

				// Active Apps/All Apps
				string allActiveAppsSql = "SELECT COUNT(NAME) APPCOUNT FROM APPLICATION WHERE OBJECTSTATE = N'" + sActiveAppStateName?.Replace("'", "''") + "'";
				// The raw SQL counts applications in the active state across the whole model, not
				// only this domain. Single quotes in the state name are doubled before the name is
				// embedded.
				var allActiveAppscount = Cntx.ModelSource.GetDataSetSql(allActiveAppsSql);
				if (!AlfaDataSet.IsNullOrEmpty(allActiveAppscount))
				{
					// The count is read from the first row of the one-row result.
					Int32 iAllActiveAppsCount = allActiveAppscount.GetInt(0,"APPCOUNT");
					dsApps.AddEmptyRow();
					dsApps.PutValue(dsApps.Count - 1, "Statistic", SolTr.Translate("% of all active applications."));
					// Share of this domain's active applications, e.g. 12 of 480 gives "2.500%";
					// with a count of zero the current-year cell is left empty.
					double dArchiAppcount = (double)iActiveApps*1.0/((double)iAllActiveAppsCount*1.0)*100;
					if (iAllActiveAppsCount > 0)
						dsApps.PutValue(dsApps.Count - 1, iYear.ToString(), dArchiAppcount.ToString("F3")+"%");
				}
				Cntx.GetStrValue(rDomain, "Name");

				dsApps.Info = new AlfaDataSetInfo();
				// The column widths are 52, 16, 16 and 16. The Trend column is a Picture column,
				// so its Icon: values show as images.
				dsApps.Info.RowHeight = 24;
				dsApps.Info.CreateColInfo(SolTr.Translate("Statistic"), dsApps.GetColIndex("Statistic"), 52);
				dsApps.Info.CreateColInfo(iPrevYear.ToString(), dsApps.GetColIndex(iPrevYear.ToString()), 16);
				dsApps.Info.CreateColInfo(iYear.ToString(), dsApps.GetColIndex(iYear.ToString()), 16);
				dsApps.Info.CreateColInfo(SolTr.Translate("Trend"), dsApps.GetColIndex("Trend"), 16).SubType = AlfaDataSetColSubType.Picture;
				((PageableDataSetBasedPO)anObject).DataSet = dsApps;
			}
			catch (Exception ex)
			{
				// Any failure while querying or building the table ends up here instead of
				// reaching the caller.
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
	}
}
