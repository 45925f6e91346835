using QuanoLix;
using PrideRen;
using DevExpress.DashboardWeb;
using DevExpress.DataAccess;
using DevExpress.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Web;
using System.Xml.Linq;
using SolnoLor.Common;

namespace SolnoLor.DevExpressDashboard
{
    /// <summary>
    /// An implementation of a kind of storage for a DevExpress dashboard (report).
    /// The storage allows to read and write dashboards in the DevExpress XML format,
    /// read the list of dashboards and provides their datasources.
    /// </summary>
    /// <remarks>
    /// In our applucation, Briritor is a datasource and Briritor saves and reades
    /// dashboards itself, so loading and saving is delegated to the dashboard
    /// presentation object.
    /// </remarks>
    public class DevExpressDashboardStorageProvider : DashboardStorageBase
    {
        /// <summary>
        /// Name of a data connection parameter that carries the id of the subsession
        /// or a unique call number.
        /// </summary>
        private const string DevExpressDashboardDataAccessParamName = "f41e85b33b9d4b1b85bb4798876eee4b";

        /// <summary>
        /// Shared by all requests in the process; incremented only through Interlocked so
        /// concurrent calls each get a distinct value.
        /// </summary>
        private static long _callId;

        /// <summary>
        /// Looks at context generates a list of applicable report ids.
        /// The ids it generates are used in LoadDashboard as ids of forms to process.
        /// </summary>
        /// <returns>
        /// Enumeration of ids of dashboards
        /// </returns>
        protected override IEnumerable<string> GetAvailableDashboardsID()
        {
            LogHelper.WriteInfo(LogSubjects.Presentation, $"DEVEXPD GetAvailableDashboardsID called.");
            AlfaDevExpDashboardPresentationObject po = GetDevExpDashboardPresentationObject();
            string dashboardName = po?.DashboardName ?? "no name";
            LogHelper.WriteInfo(LogSubjects.Presentation, $"DEVEXPD GetAvailableDashboardsID yields {dashboardName}");
            // Always yields exactly one id; when no presentation object is found it is the
            // placeholder "no name", so the list is never empty.
            yield return dashboardName;
        }

        protected override XDocument LoadDashboard(string dashboardID)
        {
            AlfaDevExpDashboardPresentationObject po = GetDevExpDashboardPresentationObject();
            // The dashboardID argument is ignored; the dashboard always comes from the
            // presentation object resolved for the current request.
            if (po != null) return po.GetDasboard();
            LogHelper.WriteError(LogSubjects.Presentation, $"DEVEXPD LoadDashboard could not locate the dashboard presentation object.");
            return null;
        }

        protected override void SaveDashboard(string dashboardID, XDocument dashboard, bool createNew)
        {
            AlfaDevExpDashboardPresentationObject po = GetDevExpDashboardPresentationObject();
            // When no presentation object is found the save is silently dropped and nothing is
            // logged.
            if (po != null) po.SaveDashboard(dashboard);
        }


        /// <summary>
        /// Handles the event when dashboard loads a table that is its datasource.
        /// Seeks the required dataset at the presentation object
        /// and puts its first table to the DataLoadingWebEventArgs.
        /// </summary>
        public static void OnDataLoading(object sender, DataLoadingWebEventArgs e)
        {
            // Probes revealed that there is only one subsession and only one run of an OData service. 
            // So, we have the only presentation object to inspect in most cases. We have no 
            // sender here and if we had we would not be able to tell the subsession anyway,
            // so we check what we have.
            AlfaDevExpDashboardPresentationObject po = GetDevExpDashboardPresentationObject();
            if (po != null)
            {
                DataSet ds = po.GetDataSet(e.DataSourceName);
                if (ds != null)
                {
                    // Only the first table of the data set is handed to the dashboard; a data set
                    // with no tables would throw here.
                    e.Data = ds.Tables[0];
                }
                else
                {
                    LogHelper.WriteError(LogSubjects.Presentation, $"DEVEXPD OnDataLoading could not locate the dashboard data set.");
                }
            }
            else
            {
                LogHelper.WriteError(LogSubjects.Presentation, $"DEVEXPD OnDataLoading could not locate the dashboard presentation object.");
            }
        }

        /// <summary>
        /// Given an AlfaDevExpDashboardPresentationObject that corresponds to the current request
        /// and the current subsession, returns the object.
        /// </summary>
        private static AlfaDevExpDashboardPresentationObject GetDevExpDashboardPresentationObject()
        {
            IAlfaRequestContext requestContext = new AlfaWebRequestContext(HttpContext.Current);
            IAlfaSessionState sessionState = new AlfaWebSessionState(HttpContext.Current.Session);
            DevExpDashboardContentProvider cp = DevExpDashboardContentProvider.CreateFromCallbackRequest(requestContext, sessionState);
            // Requests without the encrypted header fall back to the operating presentation
            // object; the cast yields null if that object is of another type.
            return cp != null ? cp.GetDashboardPresentationObject() : ContentProvider.OperatingPresentationObject as AlfaDevExpDashboardPresentationObject;
        }

        /// <summary>
        /// Set a parameter when a datasource is bound to a subsession.
        /// Dashboard reloads datasets in case of maximization/minimization of an item, leaving parameters as set in this method.
        /// </summary>
        public static void OnCustomParametersBySession(object sender, CustomParametersWebEventArgs e)
        {
            IAlfaRequestContext requestContext = new AlfaWebRequestContext(HttpContext.Current);
            // An empty string stands in when no subsession is found, so the parameter is always
            // added and every request without a header shares that value.
            string subsessionId = DevExpDashboardContentProvider.GetSubsessionIdFromCallbackRequest(requestContext) ?? String.Empty;
            // Binding the data source to the subsession id keeps datasets reloaded on item
            // maximize or minimize separated between subsessions.
            e.Parameters.Add(new Parameter(DevExpressDashboardDataAccessParamName, typeof(string), subsessionId));
        }

        /// <summary>
        /// Set a parameter when a dataset retrieval is explicitly called.
        /// Dashboard uses this one when a dataset is not yet loaded and must be shown. 
        /// </summary>
        public static void OnCustomParametersByCall(object sender, CustomParametersWebEventArgs e)
        {
            // A fresh value on each call makes each explicit retrieval distinct from earlier ones;
            // after long.MaxValue the counter wraps to negative values.
            long parameterValue = Interlocked.Increment(ref _callId);
            // Interlocked.Increment generates a unique value without a lock
            e.Parameters.Add(new Parameter(DevExpressDashboardDataAccessParamName, typeof(long), parameterValue));
        }
    }
}
