/*
 * Imports issues from a JIRA server by building one or more JQL queries, running them in parallel
 * page by page, and saving each page through SaveData. It also wraps the calls that create, edit,
 * transition, link, comment on and attach files to issues during export. GetIssuesData must run
 * first, because its parallel searches fill the shared concurrent collections of sprints,
 * issue-sprint rows, group names and custom-field errors. GetSprintsData, GetSprintIssuesRank and
 * GetGroupNames read those collections afterwards. When a rank field is configured, issue-sprint
 * rows are held back during import and saved only after GetSprintIssuesRank has numbered them.
 * Every server call goes through IssueClient with a request built from the context's server URL
 * and credentials.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Briritor.Extensions.Helpers;
using Briritor.Extensions.JIRAIntegration.Clients;
using Briritor.Extensions.JIRAIntegration.Common;
using Briritor.Extensions.JIRAIntegration.Data;
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Data.Requests;
using Briritor.Extensions.JIRAIntegration.Data.Responses;
using Briritor.Extensions.JIRAIntegration.UIHandlers;

namespace Briritor.Extensions.JIRAIntegration.Managers
{
    /// <summary>
    /// Keeps state between calls: the search phase writes the collections below and the sprint and
    /// group methods read them later, so those methods see only what earlier searches on this same
    /// instance collected.
    /// </summary>
    public class IssueManager : IntegrationManager
    {
        /// <summary>
        /// Sprints found across all search pages and threads; TryAdd keeps the first sprint seen
        /// for a key, so a sprint reported by many pages is stored once.
        /// </summary>
        private ConcurrentDictionary<string, Sprint> _sprints = new ConcurrentDictionary<string, Sprint>();
        /// <summary>
        /// Group names from every page, duplicates included; GetGroupNames removes the duplicates
        /// when read.
        /// </summary>
        private ConcurrentQueue<string> _groupNames = new ConcurrentQueue<string>();
        /// <summary>
        /// Issue-sprint rows held back for ranking; filled only when a rank field is configured,
        /// otherwise the rows are saved with each page.
        /// </summary>
        private ConcurrentQueue<IssueSprint> _issueSprints = new ConcurrentQueue<IssueSprint>();
        /// <summary>
        /// Custom-field errors keyed as the search response keys them; the first message for a key
        /// is kept and later ones are dropped.
        /// </summary>
        private ConcurrentDictionary<string, string> _customFieldErrors = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Set by GetIssuesData when Context.RankFieldId is positive; nothing on this instance sets
        /// it back to false.
        /// </summary>
        private bool _getSprintIssueRank;
        /// <summary>
        /// Create metadata for the most recent project key passed to
        /// GetFieldsMetaForCreate(projectKey, issueType); null until first use.
        /// </summary>
        private CreateIssueMeta _createMeta;

        /// <summary>
        /// Public and settable, so another implementation can be assigned after the constructor
        /// installs the defaults.
        /// </summary>
        public IIssueClient IssueClient { get; set; }
        public IFieldManager FieldImportManager { get; set; }
        public IProjectManager ProjectImportManager { get; set; }
        public ICatalogManager CatalogImportManager { get; set; }

        /// <summary>
        /// Installs the default client and managers, all sharing the same context.
        /// </summary>
        public IssueManager(IntegrationContext context) : base(context)
        {
            IssueClient = new IssueClient(context.HttpHelper, Context.TempDir);
            FieldImportManager = new FieldsManager(context);
            ProjectImportManager = new JiraProjectManager(context);
            CatalogImportManager = new CatalogManager(context);
        }

        #region Issues

        /// <summary>
        /// Runs the import search: builds the queries, searches them in parallel, saves each page
        /// as it arrives, then logs the collected custom-field errors. Sprint saving, sprint
        /// ranking and group names depend on the state this leaves behind.
        /// </summary>
        public void GetIssuesData()
        {
            // Decided once, before any search starts; the parallel searches read the flag but do
            // not write it.
            if (Context.RankFieldId > 0)
            {
                _getSprintIssueRank = true;
            }

            List<JiraIssueField> customFields = FieldImportManager.GetCustomFields();
            var customFieldsDictionary = new Dictionary<string, JiraIssueField>();
            // Dictionary.Add throws ArgumentException if two custom fields share an Id, which ends
            // the import before any search starts.
            foreach (JiraIssueField field in customFields)
            {
                customFieldsDictionary.Add(field.Id, field);
            }
            var jqls = GetJqls();
            try
            {
                // At most MaxThreadCount queries run at once. Each query gets its own request
                // object, so the StartAt paging in GetIssueData never crosses threads.
                var parallelOptions = new ParallelOptions() { MaxDegreeOfParallelism = Context.MaxThreadCount };

                Parallel.ForEach(jqls, parallelOptions, (string jql) =>
                {
                    // Each query starts at offset 0 with page size Context.PageSize and asks only
                    // for Context.IssueFieldsToImport.
                    var request = new SearchIssueRequest(Context.ServerUrl, Context.Username, Context.Password,
                        jql, Context.IssueFieldsToImport, 0, Context.PageSize);

                    GetIssueData(request, customFieldsDictionary);
                });
            }
            catch (AggregateException ae)
            {
                // Only the first inner exception is rethrown, so callers see the underlying
                // failure type instead of AggregateException; any other failures in the aggregate
                // are not reported.
                throw ae.InnerException;
            }

            // Runs after every thread has finished, so errors from all pages are already in the
            // dictionary.
            WriteCustomFieldUnmarshallingErrors();
        }

        /// <summary>
        /// An explicit Context.Jql is used alone. A UI source builds queries from projects,
        /// versions, components and the net-change date through JQLCreator. Otherwise the full
        /// project, type and status lists are fetched from the server, so CreateJqls can tell
        /// partial selections from complete ones.
        /// </summary>
        private IEnumerable<string> GetJqls()
        {
            if (!string.IsNullOrEmpty(Context.Jql))
            {
                return new List<string>() { Context.Jql };
            }

            if (Context.IsSourceUI)
            {
                return JQLCreator.GetSplitJQLs(
                    new Dictionary<string, List<string>>
                    {
                                { "project", Context.ProjectNames },
                                { "versions", Context.Versions },
                                { "component", Context.Components },
                                { "netchange", new List<string> { GetNetChangeValue() } }
                    });
            }

            var projectNames = ProjectImportManager.GetProjectNames();
            var issueTypes = CatalogImportManager.GetIssueTypes();
            var issueStatuses = CatalogImportManager.GetIssueStatuses();

            return CreateJqls(projectNames, issueTypes, issueStatuses);
        }

        /// <summary>
        /// Unlike GetNetChangeDateForJql, this returns the bare formatted date, or an empty string
        /// while NetChangeDate is still DateTime.MinValue, and leaves the JQL wrapping to
        /// JQLCreator.
        /// </summary>
        private string GetNetChangeValue()
        {
            if (DateTime.Compare(Context.NetChangeDate, DateTime.MinValue) > 0)
            {
                return Context.NetChangeDate.ToString("yyyy-MM-dd HH:mm");
            }

            return string.Empty;
        }

        /// <summary>
        /// Splits the work along whichever of projects, issue types or statuses has the most
        /// selected values, one query per value, and narrows each query by the other two. Ties go
        /// to project, then issue type, then status. Example: 2 projects, 5 issue types and 1
        /// status give 5 queries of the form type=X plus the project and status clauses. With
        /// nothing selected in all three lists, no queries are returned and GetIssuesData searches
        /// nothing.
        /// </summary>
        private IEnumerable<string> CreateJqls(List<string> projectNames, List<IssueType> issueTypes, List<IssueStatus> issueStatuses)
        {
            var jqls = new List<string>();

            if (Context.ProjectNames.Count == 0 && Context.IssueTypeIds.Count == 0 && Context.IssueStatusIds.Count == 0)
            {
                return jqls;
            }

            // The three branches cover every case, since the list with the largest count always
            // satisfies its own condition.
            if (Context.ProjectNames.Count >= Context.IssueTypeIds.Count
                && Context.ProjectNames.Count >= Context.IssueStatusIds.Count)
            {
                jqls = CreateJqlsWithProjectAsSplitter(issueTypes, issueStatuses);
            }
            else if (Context.IssueTypeIds.Count >= Context.ProjectNames.Count
                     && Context.IssueTypeIds.Count >= Context.IssueStatusIds.Count)
            {
                jqls = CreateJqlsWithIssueTypeAsSplitter(projectNames, issueStatuses);
            }
            else if (Context.IssueStatusIds.Count >= Context.ProjectNames.Count
                     && Context.IssueStatusIds.Count >= Context.IssueTypeIds.Count)
            {
                jqls = CreateJqlsWithIssueStatusAsSplitter(projectNames, issueTypes);
            }

            return jqls;
        }

        /// <summary>
        /// One query per selected project name, quoted so that names with spaces stay intact.
        /// </summary>
        private List<string> CreateJqlsWithProjectAsSplitter(List<IssueType> issueTypes, List<IssueStatus> issueStatuses)
        {
            var jqls = new List<string>();

            foreach (var projectName in Context.ProjectNames)
            {
                string jql = string.Format("project=\"{0}\"", projectName);
                // The type clause is added only for a partial selection; when every server issue
                // type is selected the clause is left out. Example: 3 of 10 types selected adds
                // type in (a,b,c), while 10 of 10 adds nothing.
                if (Context.IssueTypeIds.Count > 0 && Context.IssueTypeIds.Count < issueTypes.Count)
                {
                    if (!string.IsNullOrEmpty(jql))
                    {
                        jql += string.Format(" AND {0}", (GetIssueTypeClauseForJql()));
                    }
                }

                if (Context.IssueStatusIds.Count > 0 && Context.IssueStatusIds.Count < issueStatuses.Count)
                {
                    if (!string.IsNullOrEmpty(jql))
                    {
                        jql += string.Format(" AND {0}", (GetIssueStatusClauseForJql()));
                    }
                }

                // The net-change filter is appended to every query, so each split covers the same
                // time window.
                string netChangeJqlPart = GetNetChangeDateForJql();
                if (!string.IsNullOrEmpty(netChangeJqlPart))
                {
                    jql += netChangeJqlPart;
                }

                jqls.Add(jql);
            }
            return jqls;
        }

        /// <summary>
        /// Mirrors the project splitter with issue type as the outer value; issue type ids are
        /// written unquoted.
        /// </summary>
        private List<string> CreateJqlsWithIssueTypeAsSplitter(List<string> projectNames, List<IssueStatus> issueStatuses)
        {
            var jqls = new List<string>();

            foreach (string issueTypeId in Context.IssueTypeIds)
            {
                string jql = string.Format("type={0}", issueTypeId);
                // The project clause is added only for a partial selection, compared against the
                // project names fetched from the server.
                if (Context.ProjectNames.Count > 0 && Context.ProjectNames.Count < projectNames.Count)
                {
                    if (!string.IsNullOrEmpty(jql))
                    {
                        jql += string.Format(" AND {0}", (GetProjectClauseForJql()));
                    }
                }

                if (Context.IssueStatusIds.Count > 0 && Context.IssueStatusIds.Count < issueStatuses.Count)
                {
                    if (!string.IsNullOrEmpty(jql))
                    {
                        jql += string.Format(" AND {0}", (GetIssueStatusClauseForJql()));
                    }
                }
                string netChangeJqlPart = GetNetChangeDateForJql();
                if (!string.IsNullOrEmpty(netChangeJqlPart))
                {
                    jql += netChangeJqlPart;
                }

                jqls.Add(jql);
            }
            return jqls;
        }

        /// <summary>
        /// Same pattern, with status ids as the outer value and project and issue type as narrowing
        /// clauses.
        /// </summary>
        private List<string> CreateJqlsWithIssueStatusAsSplitter(List<string> projectNames, List<IssueType> issueTypes)
        {
            var jqls = new List<string>();

            foreach (var issueStatusId in Context.IssueStatusIds)
            {
                string jql = string.Format("status={0}", issueStatusId);
                if (Context.ProjectNames.Count > 0 && Context.ProjectNames.Count < projectNames.Count)
                {
                    if (!string.IsNullOrEmpty(jql))
                    {
                        jql += string.Format(" AND {0}", (GetProjectClauseForJql()));
                    }
                }

                if (Context.IssueTypeIds.Count > 0 && Context.IssueTypeIds.Count < issueTypes.Count)
                {
                    if (!string.IsNullOrEmpty(jql))
                    {
                        jql += string.Format(" AND {0}", (GetIssueTypeClauseForJql()));
                    }
                }

                string netChangeJqlPart = GetNetChangeDateForJql();
                if (!string.IsNullOrEmpty(netChangeJqlPart))
                {
                    jql += netChangeJqlPart;
                }

                jqls.Add(jql);
            }
            return jqls;
        }

        /// <summary>
        /// Lists every selected project name, not only the one currently being split on.
        /// </summary>
        private string GetProjectClauseForJql()
        {
            string concatenatedProjectNames = GetConcatenatedProjectNames();
            return string.Format("project in ({0})", concatenatedProjectNames);
        }

        /// <summary>
        /// Callers reach this only when Context.ProjectNames is non-empty, and the trailing-comma
        /// removal relies on that. Example: [A, B] builds "A","B", before the last character goes.
        /// </summary>
        private string GetConcatenatedProjectNames()
        {
            var stringBuilder = new System.Text.StringBuilder();
            foreach (var projectName in Context.ProjectNames)
            {
                stringBuilder.Append("\"").Append(projectName).Append("\",");
            }

            //Remove excess comma
            stringBuilder.Remove(stringBuilder.Length - 1, 1);

            return stringBuilder.ToString();

        }
        /// <summary>
        /// Ids are joined unquoted; ids 1 and 4 give type in (1,4).
        /// </summary>
        private string GetIssueTypeClauseForJql()
        {
            string concatenatedIssueTypeNames = string.Join(",", Context.IssueTypeIds);
            return string.Format("type in ({0})", concatenatedIssueTypeNames);
        }

        private string GetIssueStatusClauseForJql()
        {
            string concatenatedIssueStatusNames = string.Join(",", Context.IssueStatusIds);
            return string.Format("status in ({0})", concatenatedIssueStatusNames);
        }

        /// <summary>
        /// The returned clause starts with " AND " so it can be appended directly. An unset date
        /// (DateTime.MinValue) gives an empty string and no time filter. The time is formatted to
        /// the minute, so seconds in NetChangeDate are dropped.
        /// </summary>
        private string GetNetChangeDateForJql()
        {
            if (DateTime.Compare(Context.NetChangeDate, DateTime.MinValue) > 0)
            {
                return " AND updated > '" + Context.NetChangeDate.ToString("yyyy-MM-dd HH:mm") + "'";
            }

            return string.Empty;
        }

        #region private methods

        /// <summary>
        /// Fetches one page, saves it, and calls itself for the next page while full pages keep
        /// coming. Example: with MaxResults 50, a page of 50 moves StartAt to 50 and searches
        /// again, and a page of 20 ends the chain. When the total is an exact multiple of the page
        /// size, the last call gets zero issues and returns before saving anything.
        /// </summary>
        private void GetIssueData(SearchIssueRequest request, Dictionary<string, JiraIssueField> customFields)
        {
            // A fresh container for each page, so SaveData receives only this page's rows.
            var jiraSoftwareData = new JIRASoftwareData();

            SearchIssuesResponse issuesResponse = IssueClient.SearchIssues(request, customFields);
            if (issuesResponse.Issues.Count == 0) return;

            AddCustomFieldErrors(issuesResponse);
            foreach (Issue issue in issuesResponse.Issues)
            {
                // Stamps each issue with the data connection name before it is saved.
                issue.DataConnectionName = this.Context.DataConnectionName;
                jiraSoftwareData.Issues.Add(issue);
            }

            jiraSoftwareData.IssueComponents = issuesResponse.IssueComponents;
            jiraSoftwareData.IssueAffectsVersions = issuesResponse.IssueAffectsVersions;
            jiraSoftwareData.IssueFixVersions = issuesResponse.IssueFixVersions;
            jiraSoftwareData.IssueCustomFields = issuesResponse.IssueCustomFields;
            jiraSoftwareData.IssueLinks = issuesResponse.IssueLinks;

            // Sprints go into the shared dictionary rather than this page's data; GetSprintsData
            // saves them once after all searches.
            foreach (KeyValuePair<string, Sprint> sprint in issuesResponse.Sprints)
            {
                _sprints.TryAdd(sprint.Key, sprint.Value);
            }
            // Checks the shared count across all threads so far, so a page with no sprints of its
            // own still passes on its issue-sprint rows once any page has found a sprint.
            if (_sprints.Count > 0)
            {
                // With ranking on, rows wait in the queue for GetSprintIssuesRank to number and
                // save them; otherwise they are saved with this page.
                if (_getSprintIssueRank)
                {
                    foreach (var issueSprint in issuesResponse.IssueSprints)
                    {
                        _issueSprints.Enqueue(issueSprint);
                    }
                }
                else
                {
                    jiraSoftwareData.IssueSprints = issuesResponse.IssueSprints;
                }
            }

            foreach(string groupName in issuesResponse.GroupNames)
            {
                _groupNames.Enqueue(groupName);
            }

            // Saved before the next page is requested, so pages already fetched stay written if a
            // later request throws.
            SaveData(jiraSoftwareData, Context.TempDir, Context.ImportFile);

            if (issuesResponse.Issues.Count < issuesResponse.MaxResults) return;

            // Mutates this query's own request, which no other thread holds.
            request.StartAt += issuesResponse.MaxResults.Value;

            GetIssueData(request, customFields);
        }

        /// <summary>
        /// Merges this page's errors into the shared dictionary; a key already present keeps its
        /// first message.
        /// </summary>
        private void AddCustomFieldErrors (SearchIssuesResponse response)
        {
            if (response.Errors.Count > 0)
            {
                foreach (KeyValuePair<string,string> error in response.Errors) {
                    _customFieldErrors.TryAdd(error.Key, error.Value);
                }
            }
        }

        /// <summary>
        /// Writes only in verbose mode; otherwise the collected errors are kept but not logged.
        /// Each distinct error key produces one log line.
        /// </summary>
        private void WriteCustomFieldUnmarshallingErrors()
        {
            if (_customFieldErrors.Count > 0 && this.Context != null && this.Context.LogWriter != null && this.Context.LogWriter.IsVerboseMode)
            {
                foreach (string errorKey in _customFieldErrors.Keys)
                {
                    Context?.LogWriter?.WriteError(_customFieldErrors[errorKey]);
                }
            }
        }

        #endregion
        #endregion

        #region BulkCreateSearchIssue

        /// <summary>
        /// Finds issues by key with a single field requested. Keys are joined unquoted and in the
        /// order given, so A-1 and A-2 give key in (A-1,A-2).
        /// </summary>
        public BulkCreateSearchIssueResponse BulkCreateSearchIssues(IEnumerable<string> issueKeys, string jiraFieldId)
        {
            string jql = "key in (" + string.Join(",", issueKeys) + ")";
            var request = new SearchIssueRequest(Context.ServerUrl, Context.Username, Context.Password,
                jql, new List<string>(){jiraFieldId}, 0, Context.PageSize);

            return BulkCreateSearchIssues(request, jiraFieldId);
        }

        /// <summary>
        /// Calls itself while pages are full and appends every later page onto the first response's
        /// list. The returned object is therefore the first page's response, carrying all issues in
        /// page order.
        /// </summary>
        private BulkCreateSearchIssueResponse BulkCreateSearchIssues(SearchIssueRequest request, string jiraFieldId)
        {
            BulkCreateSearchIssueResponse bulkCreateSearchIssueResponse = IssueClient.BulkCreateSearchIssues(request, jiraFieldId);
            if (bulkCreateSearchIssueResponse.BulkCreateIssues.Count < bulkCreateSearchIssueResponse.MaxResults) return bulkCreateSearchIssueResponse;

            request.StartAt += bulkCreateSearchIssueResponse.MaxResults.Value;

            BulkCreateSearchIssueResponse temp_bulkCreateSearchIssueResponse = BulkCreateSearchIssues(request, jiraFieldId);

            bulkCreateSearchIssueResponse.BulkCreateIssues.AddRange(temp_bulkCreateSearchIssueResponse.BulkCreateIssues);

            return bulkCreateSearchIssueResponse;
        }

        #endregion

        #region Sprints

        /// <summary>
        /// Saves all sprints collected by the search phase in one write; does nothing if
        /// GetIssuesData found none or has not run.
        /// </summary>
        public void GetSprintsData()
        {
            if (_sprints.Count == 0) return;

            JIRASoftwareData jiraSoftwareData = new JIRASoftwareData();

            jiraSoftwareData.Sprints = _sprints.Values.ToList();
            SaveData(jiraSoftwareData, Context.TempDir, Context.ImportFile);
        }

        /// <summary>
        /// Numbers issue-sprint rows by rank within each active sprint, then saves every held row
        /// in one write. Ranks start at 1: if a sprint's issues come back as ids X, Y, Z, their
        /// rows get ranks 1, 2, 3. Rows for sprints that are not active, and rows not matched to a
        /// returned id, are saved with their Rank unchanged.
        /// </summary>
        public void GetSprintIssuesRank()
        {
            if (_sprints.Count == 0) return;

            // The state match ignores case, so Active and ACTIVE both count.
            var sprintIds = _sprints.Values.Where(s => s.State.ToLowerInvariant().Equals("active")).Select(s => s.Id);
            // A snapshot of the queue; the ranks are written onto these items, and this list is
            // what gets saved.
            List<IssueSprint> issueSprintsList = _issueSprints.ToList();
            var parallelOptions = new ParallelOptions() { MaxDegreeOfParallelism = Context.MaxThreadCount };

            Parallel.ForEach(sprintIds, parallelOptions, (string sprintId) =>
             {
                 // The server orders by the rank custom field, so an id's position in the returned
                 // list is its rank.
                 string jql = string.Format("Sprint = {0} ORDER BY cf[{1}]", sprintId, Context.RankFieldId);
                 var request = new GetSprintIssueRankRequest(Context.ServerUrl, Context.Username, Context.Password,
                     jql, 0, Context.PageSize);

                 List<string> issueIdsOrderedByRank = GetSprintIssuesRank(request);
                 for (int rank = 0; rank < issueIdsOrderedByRank.Count; rank++)
                 {
                     int orderNo = rank + 1;
                     // A linear search per ranked id that matches both issue and sprint, so an
                     // issue in several sprints gets a separate rank in each.
                     var issueSprint = issueSprintsList.Find(isp => isp.IssueId == issueIdsOrderedByRank[rank] && isp.SprintId == sprintId);
                     if (issueSprint != null)
                     {
                         issueSprint.Rank = orderNo;
                     }
                 }
             });

            JIRASoftwareData jiraSoftwareData = new JIRASoftwareData();
            jiraSoftwareData.IssueSprints = issueSprintsList;

            SaveData(jiraSoftwareData, Context.TempDir, Context.ImportFile);
        }

        /// <summary>
        /// Collects ids across all pages in server order; an empty first page returns an empty
        /// list.
        /// </summary>
        private List<string> GetSprintIssuesRank(GetSprintIssueRankRequest request)
        {
            List<string> sprintIssuesRank = new List<string>();

            GetSprintIssuesRankResponse sprintIssueRankResponse = IssueClient.GetSprintIssuesRank(request);
            if (sprintIssueRankResponse.SprintIssueIds.Count == 0) return sprintIssuesRank;

            sprintIssuesRank.AddRange(sprintIssueRankResponse.SprintIssueIds);
            if (sprintIssueRankResponse.SprintIssueIds.Count < sprintIssueRankResponse.MaxResults) return sprintIssuesRank;

            request.StartAt += sprintIssueRankResponse.MaxResults.Value;
            sprintIssuesRank.AddRange(GetSprintIssuesRank(request));

            return sprintIssuesRank;
        }

        #endregion

        #region GroupNames
        /// <summary>
        /// Removes duplicates and keeps first-seen order. The result is a lazy query over the live
        /// queue, evaluated only when enumerated.
        /// </summary>
        public IEnumerable<string> GetGroupNames()
        {
            if (_groupNames.Count() == 0)
            {
                return new List<string>();
            }
            
            return _groupNames.GroupBy(g => g).Select(g => g.First());
        }
        #endregion

        #region Export

        /// <summary>
        /// Reuses the cached create metadata when the project key matches the cached one and
        /// fetches fresh metadata otherwise, so alternating between two projects refetches every
        /// time. Only the first project entry is read. Issue type names must match exactly, case
        /// included, and no match gives an empty list.
        /// </summary>
        public List<IssueFieldMeta> GetFieldsMetaForCreate(string projectKey, string issueType)
        {
            if (_createMeta == null)
            {
                _createMeta = GetIssueCreateMeta(projectKey);
            }
            else
            {
                if (!_createMeta.ProjectsMeta[0].ProjectKey.Equals(projectKey))
                {
                    _createMeta = GetIssueCreateMeta(projectKey);
                }
            }

            foreach (var issueTypeMeta in _createMeta.ProjectsMeta[0].IssueTypesMeta)
            {
                if (issueTypeMeta.IssueTypeName.Equals(issueType))
                {
                    return issueTypeMeta.FieldsMeta;
                }
            }
            return new List<IssueFieldMeta>();
        }

        /// <summary>
        /// One server call per use; the result is not cached here.
        /// </summary>
        public CreateIssueMeta GetIssueCreateMeta(string projectKey)
        {
            var request = new GetIssueCreateMetaRequest(Context.ServerUrl, Context.Username, Context.Password, projectKey);
            return IssueClient.GetIssueCreateMeta(request).CreateMeta;
        }

        /// <summary>
        /// Same lookup against metadata the caller supplies, leaving the cache untouched.
        /// </summary>
        public List<IssueFieldMeta> GetFieldsMetaForCreate(string projectKey, string issueType, CreateIssueMeta createMeta)
        {
            foreach (var issueTypeMeta in createMeta.ProjectsMeta[0].IssueTypesMeta)
            {
                if (issueTypeMeta.IssueTypeName.Equals(issueType))
                {
                    return issueTypeMeta.FieldsMeta;
                }
            }
            return new List<IssueFieldMeta>();
        }

        public List<IssueFieldMeta> GetFieldsMetaForEdit(string issueId)
        {
            var request = new GetIssueEditMetaRequest(Context.ServerUrl, Context.Username, Context.Password, issueId);
            return IssueClient.GetIssueEditMeta(request).EditMeta.FieldsMeta;
        }

        public List<Transition> GetTransitionsMeta(string issueIdOrKey)
        {
            var request = new GetIssueTransitionMetaRequest(Context.ServerUrl, Context.Username, Context.Password, issueIdOrKey);
            return IssueClient.GetIssueTransitionMeta(request).TransitionMeta.Transitions;
        }

        public List<IssueFieldMeta> GetFieldsMetaForTransition(string issueIdOrKey, string transitionName)
        {
            var request = new GetIssueTransitionMetaRequest(Context.ServerUrl, Context.Username, Context.Password, issueIdOrKey);
            // SingleOrDefault throws if two transitions share the name. A missing name gives an
            // empty list.
            var transition = IssueClient.GetIssueTransitionMeta(request).TransitionMeta.Transitions.SingleOrDefault(x => x.Name.Equals(transitionName));
            return transition?.FieldsMeta ?? new List<IssueFieldMeta>();
        }

        /// <summary>
        /// Requests at most one issue of the given type. The issue type name is quoted in the JQL
        /// but the project key is not. Returns an empty Issue rather than null when none exists,
        /// unlike GetIssue.
        /// </summary>
        public Issue GetSampleIssue(string projectKey, string issueType)
        {
            string jql = string.Format("project={0} AND issuetype='{1}'", projectKey, issueType);
            int startAt = 0;
            int pageSize = 1;
            List<string> issueFieldIds = new List<string> { "dummyFieldName" };
            var customFields = new Dictionary<string, JiraIssueField>();
            var request = new SearchIssueRequest(Context.ServerUrl, Context.Username, Context.Password, jql, issueFieldIds, startAt, pageSize);

            var issueResponse = IssueClient.SearchIssues(request, customFields);

            if (issueResponse.Issues.Count == 0)
            {
                return new Issue();
            }
            else
            {
                return issueResponse.Issues[0];
            }
        }

        /// <summary>
        /// Returns metadata for the fields the issue carries that the mapping table does not cover.
        /// Example: if the issue has fields a, b, c and the table maps b, metadata for a and c
        /// comes back, in the issue's field order.
        /// </summary>
        public List<IssueFieldMeta> GetRemainingIssueFieldsMeta(string issueId, ExportMappingTable mappingTable, IEnumerable<JiraIssueField> allFields, List<IssueFieldMeta> fieldsCreateMeta, List<IssueFieldMeta> fieldsEditMeta)
        {
            var issueFieldsIds = GetIssueFieldsIds(issueId.ToString());
            var remainingFieldsIds = GetRemainingFieldsIds(mappingTable, issueFieldsIds);
            return GetRemainingFieldsMeta(allFields, remainingFieldsIds, fieldsCreateMeta, fieldsEditMeta);
        }

        private IEnumerable<string> GetIssueFieldsIds(string  issueKey)
        {
            var request = new GetIssueRequest(Context.ServerUrl, Context.Username, Context.Password, issueKey);
            return IssueClient.GetIssueFieldsIds(request).IssueFieldsIds;
        }

        private IEnumerable<string> GetRemainingFieldsIds(ExportMappingTable mappingTable, IEnumerable<string> issueFieldsIds)
        {
            List<string> remainingFieldsIds = new List<string>();
            foreach (var fieldId in issueFieldsIds)
            {
                // SingleOrDefault throws if the mapping table has two rows for the same field id.
                var mappedField = mappingTable.Rows.SingleOrDefault(f => f.FieldId.Equals(fieldId));
                if (mappedField == null)
                {
                    remainingFieldsIds.Add(fieldId);
                }
            }
            return remainingFieldsIds;
        }

        /// <summary>
        /// For each field, create metadata is preferred, then edit metadata, then a generic entry
        /// built from the field definition. Field ids absent from allFields are dropped entirely.
        /// </summary>
        private List<IssueFieldMeta> GetRemainingFieldsMeta(IEnumerable<JiraIssueField> allFields, IEnumerable<string> remainingFieldsIds, List<IssueFieldMeta> fieldsCreateMeta, List<IssueFieldMeta> fieldsEditMeta)
        {
            List<IssueFieldMeta> remainingFieldsMeta = new List<IssueFieldMeta>();

            foreach (var fieldId in remainingFieldsIds)
            {
                var issueField = allFields.SingleOrDefault(f => f.Id.Equals(fieldId));
                if (issueField == null) continue;

                var createMeta = fieldsCreateMeta.SingleOrDefault(x => x.FieldId.Equals(fieldId));
                if (createMeta != null)
                {
                    remainingFieldsMeta.Add(createMeta);
                    continue;
                }

                var editMeta = fieldsEditMeta.SingleOrDefault(x => x.FieldId.Equals(fieldId));
                if (editMeta != null)
                {
                    remainingFieldsMeta.Add(editMeta);
                    continue;
                }

                remainingFieldsMeta.Add(GetIssueFieldMeta(issueField));
            }
            return remainingFieldsMeta;
        }

        #region object creator

        /// <summary>
        /// Required is set to false, because this path has no create or edit metadata for the
        /// field.
        /// </summary>
        public IssueFieldMeta GetIssueFieldMeta(JiraIssueField field)
        {
            return new IssueFieldMeta
            {
                FieldId = field.Id,
                FieldName = field.Name,
                JiraType = field.Type,
                JiraArrayItem = field.ArrayItem,
                JiraCustomType = field.CustomType,
                Required = false
            };
        }
        #endregion

        /// <summary>
        /// Each export call builds one request from the context credentials and the export manager,
        /// then returns the client's result with no further handling.
        /// </summary>
        public CreateIssuesBulkResponse CreateIssuesBulk(BulkExportIssue bulkExportIssue, JIRAExportManager jiraExportMgr)
        {
            var request = new CreateIssuesBulkRequest(Context.ServerUrl, Context.Username, Context.Password, bulkExportIssue, jiraExportMgr);
            return IssueClient.CreateIssuesBulk(request);
        }

        public Issue CreateIssue(ExportIssue issue, JIRAExportManager jiraExportMgr)
        {
            var request = new CreateIssueRequest(Context.ServerUrl, Context.Username, Context.Password, issue, jiraExportMgr);
            return IssueClient.CreateIssue(request).Issue;
        }

        public Issue EditIssue(ExportIssue issue, JIRAExportManager jiraExportMgr)
        {
            var request = new EditIssueRequest(Context.ServerUrl, Context.Username, Context.Password, issue, jiraExportMgr);
            return IssueClient.EditIssue(request).Issue;
        }

        public void TransitionIssue(string transitionId, ExportIssue issue, JIRAExportManager jiraExportMgr)
        {
            var request = new TransitionIssueRequest(Context.ServerUrl, Context.Username, Context.Password, transitionId, issue, jiraExportMgr);
            IssueClient.TransitionIssue(request);
        }

        /// <summary>
        /// Reads at most one matching issue and returns null when none matches, unlike
        /// GetSampleIssue.
        /// </summary>
        public Issue GetIssue(string jql, List<string> fieldIds, Dictionary<string, JiraIssueField> customFields)
        {
            int startAt = 0;
            int pageSize = 1;

            var request = new SearchIssueRequest(Context.ServerUrl, Context.Username, Context.Password,
                        jql, fieldIds, startAt, pageSize);

            SearchIssuesResponse issuesResponse = IssueClient.SearchIssues(request, customFields);

            if (issuesResponse.Issues.Count == 0) 
                return null;
            
            return issuesResponse.Issues[0];
        }

        public void DeleteIssue(string issueIdOrKey)
        {
            var request = new DeleteIssueRequest(Context.ServerUrl, Context.Username, Context.Password, issueIdOrKey);
            IssueClient.DeleteIssue(request);
        }

        /// <summary>
        /// Sends one request per link, in order; an exception stops the remaining links.
        /// </summary>
        public void CreateIssueLinks(ExportIssue issue, DataTypeIdentifierType issueDataTypeIdentifierType)
        {
            foreach (var issueLink in issue.IssueLinks)
            {
                CreateIssueLink(issue.IssueIdOrKey, issueLink, issueDataTypeIdentifierType);
            }
        }

        private void CreateIssueLink(string issueIdOrKey, ExportIssueLink issueLink, DataTypeIdentifierType issueDataTypeIdentifierType)
        {
            var request = new CreateIssueLinkRequest(Context.ServerUrl, Context.Username, Context.Password, issueIdOrKey, issueLink, issueDataTypeIdentifierType);
            IssueClient.CreateIssueLink(request);
        }

        /// <summary>
        /// Deletes each local file right after its upload. If an upload throws, that file and any
        /// after it are left on disk.
        /// </summary>
        public void CreateIssueAttachments(ExportIssue issue)
        {
            foreach (var attachment in issue.Attachments)
            {
                CreateIssueAttachment(issue.IssueIdOrKey, attachment);
                FileHelper.DeleteFileIfExists(attachment.FilePath);
            }
        }

        private void CreateIssueAttachment(string issueIdOrKey, Attachment attachment)
        {
            var request = new CreateIssueAttachmentRequest(Context.ServerUrl, Context.Username, Context.Password, issueIdOrKey, attachment);
            IssueClient.CreateIssueAttachment(request);
        }

        /// <summary>
        /// Comments are posted one at a time in list order, one request each.
        /// </summary>
        public void CreateIssueComments(ExportIssue issue)
        {
            foreach (var comment in issue.Comments)
            {
                CreateIssueComment(issue.IssueIdOrKey, comment);
            }
        }

        private void CreateIssueComment(string issueIdOrKey, string comment)
        {
            var request = new CreateIssueCommentRequest(Context.ServerUrl, Context.Username, Context.Password, issueIdOrKey, comment);
            IssueClient.CreateIssueComment(request);
        }

        #endregion Export
    }
}
