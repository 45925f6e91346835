/*
 * Gathers what one JIRA run needs into a single disposable object: server and login details,
 * paging and thread limits, the projects, issue types, statuses, versions and components to work
 * on, and an HTTP helper. The main constructor copies connection and config values, then fills the
 * selection either from object references picked in the UI or from stored execution instructions.
 * Both full constructors build the HTTP helper with the connection's proxy when the config
 * resolves one, and apply a positive timeout. Disposing releases that helper once, and later calls
 * do nothing.
 */
using Briritor.Extensions.Helpers;
using Briritor.Extensions.JIRAIntegration.Common;
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.UIHandlers;
using QuanoLix;
using AlfaCore;
using System;
using System.Collections.Generic;

namespace Briritor.Extensions.JIRAIntegration.Data
{
    public class IntegrationContext : IDisposable
    {
        /// <summary>
        /// The lists start empty so getters return a usable list until a setter replaces the
        /// reference, which may then share that list with the caller.
        /// </summary>
        private List<string> _projectNames = new List<string>();
        private List<string> _issueTypeIds = new List<string>();
        private List<string> _issueStatusIds = new List<string>();
        private List<string> _issueFieldsToImport = new List<string>();
        private List<string> _versions = new List<string>();
        private List<string> _components = new List<string>();
        /// <summary>
        /// Set by the first Dispose call so the helper is not disposed a second time.
        /// </summary>
        private bool disposed = false;

        public string DataConnectionName { get; set; }
        public string ServerUrl { get; set; }
        public string ServerCertificatePath { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string TempDir { get; set; }
        public string ImportFile { get; set; }
        public int PageSize { get; set; }
        public List<string> ProjectNames
        {
            get { return _projectNames; }
            set { _projectNames = value; }
        }
        public List<string> IssueTypeIds
        {
            get { return _issueTypeIds;}
            set { _issueTypeIds = value; }
        }

        public List<string> IssueStatusIds
        {
            get { return _issueStatusIds; }
            set { _issueStatusIds = value; }
        }

        public List<string> Versions
        {
            get { return _versions; }
            set { _versions = value; }
        }
        public List<string> Components
        {
            get { return _components; }
            set { _components = value; }
        }
        public bool IsSourceUI { get; set; }
        public string Jql { get; set; }
        public IHttpHelper HttpHelper { get; set; }
        public int RankFieldId { get; set; }
        public List<string> IssueFieldsToImport
        {
            get { return _issueFieldsToImport; }
            set { _issueFieldsToImport = value; }
        }
        public DateTime NetChangeDate { get; set; }
        public int MaxThreadCount { get; set; }
        public int MaxBulkIssueCreateCount { get; set; }
        public IAlfaLogWriter LogWriter { get; set; }

        /// <summary>
        /// Leaves lists empty, numbers zero and HttpHelper null; callers fill the properties
        /// themselves.
        /// </summary>
        public IntegrationContext() { }

        public IntegrationContext(DataConnection dc, JIRAIntegrationConfig config) : this(dc, config, new ImportExecutionInstructions())
        {
                
        }
        /// <summary>
        /// An empty object list sends the full constructor down the instructions path, and the null
        /// context leaves LogWriter null.
        /// </summary>
        public IntegrationContext(DataConnection dc, JIRAIntegrationConfig config, ImportExecutionInstructions execInstructions) 
            : this(dc, config, execInstructions, new List<string>(), DateTime.MinValue, null)
        {

        }

        public IntegrationContext(DataConnection dc, JIRAIntegrationConfig config, ImportExecutionInstructions execInstructions, 
            List<string> objectsToImportDataFor, DateTime netChangeDate, IAlfaContext alfaContext)
        {
            DataConnectionName = dc.Name;
            ServerUrl = dc.ServerUrl;
            ServerCertificatePath = dc.ServerCertificatePath;
            Username = dc.Username;
            Password = dc.Password;
            PageSize = dc.PageSize;
            TempDir = config.AlfaTempDir;
            ImportFile = config.ImportFile;

            // A non-empty list means the user picked objects, which are resolved through
            // alfaContext, so this path needs a context.
            if (objectsToImportDataFor.Count > 0)
            {
                IsSourceUI = true;
                SetValuesFromUserArgs(objectsToImportDataFor, alfaContext);
            }
            else
            {
                // These assign the instruction lists themselves, so adding to ProjectNames later
                // also changes execInstructions.ProjectNames.
                ProjectNames = execInstructions.ProjectNames;
                IssueTypeIds = execInstructions.IssueTypeIds;
                IssueStatusIds = execInstructions.IssueStatusIds;
                Jql = execInstructions.Jql;
            }

            // Taken from the instructions on both paths, so the UI path still uses the
            // instructions' selected fields while its Jql stays unset.
            IssueFieldsToImport = execInstructions.SelectedFields;
            MaxThreadCount = dc.MaxThreadCount;
            NetChangeDate = netChangeDate;
            LogWriter = alfaContext != null ? alfaContext.LogWriter : null;
            // RankFieldId stays 0 when rank data is missing or disabled.
            if (dc.IssueRank != null && dc.IssueRank.Enabled)
            {
                RankFieldId = dc.IssueRank.RankFieldId;
            }
            var proxyDetail = config.GetProxyDetail(dc.Proxy);
            if (proxyDetail != null)
            {
                HttpHelper = new HttpHelper(proxyDetail, ServerCertificatePath);
            }
            else
            {
                HttpHelper = new HttpHelper(ServerCertificatePath);
            }

            // A timeout of zero or less keeps the helper's own default.
            if (dc.HttpTimeout > 0)
            {
                HttpHelper.SetTimeout(dc.HttpTimeout);
            }
        }

        /// <summary>
        /// Parses each string into an AlfaReference, fetches the matching usage records and appends
        /// each record's ExternalID to the list named by its UseCase. For example, a record with
        /// UseCase "JIRAVersion" adds its ExternalID to Versions. Records with any other use case
        /// are skipped, and repeated IDs are added again.
        /// </summary>
        private void SetValuesFromUserArgs(List<string> objectsToImportDataFor, IAlfaContext alfaContext)
        {
                var objRef = new List<AlfaReference>();

                foreach (var strRef in objectsToImportDataFor)
                {
                    var aRef = new AlfaReference(strRef);
                    objRef.Add(aRef);
                }

                // The explicit cast throws if the call returns anything other than this list type.
                var objs = (List<ITPlanSolution.IntegrationConnectionUsage>)JIRAContext.GetIntegrationConnectionUsageRecords(alfaContext, objRef);
                foreach (ITPlanSolution.IntegrationConnectionUsage obj in objs)
                {
                    var useCase = alfaContext.GetStrValue(obj.Reference, "UseCase");
                    // string.Equals here is an ordinal, case-sensitive match, so "jiraproject"
                    // would not match.
                    if (useCase.Equals("JIRAProject"))
                    {
                        ProjectNames.Add(obj.ExternalID);
                    }
                    else if (useCase.Equals("JIRAVersion"))
                    {
                        Versions.Add(obj.ExternalID);
                    }
                    else if (useCase.Equals("JIRAComponent"))
                    {
                        Components.Add(obj.ExternalID);
                    }
                }
        }

        /// <summary>
        /// Lighter setup for connection-level work: no project or issue selection, no rank field,
        /// NetChangeDate at its default and IsSourceUI false.
        /// </summary>
        public IntegrationContext(DataConnection dc, JIRAIntegrationConfig config, IAlfaLogWriter logWriter)
        {
            DataConnectionName = dc.Name;
            ServerUrl = dc.ServerUrl;
            ServerCertificatePath = dc.ServerCertificatePath;
            Username = dc.Username;
            Password = dc.Password;
            PageSize = dc.PageSize;
            TempDir = config.AlfaTempDir;
            ImportFile = config.ImportFile;
            MaxThreadCount = dc.MaxThreadCount;
            LogWriter = logWriter;

            var proxyDetail = config.GetProxyDetail(dc.Proxy);
            if (proxyDetail != null)
            {
                HttpHelper = new HttpHelper(proxyDetail, ServerCertificatePath);
            }
            else
            {
                HttpHelper = new HttpHelper(ServerCertificatePath);
            }

            if (dc.HttpTimeout > 0)
            {
                HttpHelper.SetTimeout(dc.HttpTimeout);
            }
        }

        /// <summary>
        /// Suppressing finalization after the explicit cleanup follows the standard dispose pattern
        /// for derived types that add a finalizer.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            // The helper is released only on the explicit path, since disposing is true only when
            // Dispose() calls this.
            if (disposing)
            {
                if (HttpHelper != null)
                {
                    HttpHelper.Dispose();
                }
            }

            disposed = true;
        }
    }
}
