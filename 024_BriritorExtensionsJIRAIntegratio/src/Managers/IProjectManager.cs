/*
 * Project lookups for names, project data, and the issue types of a project by key.
 * GetProjectsDataForImport returns nothing.
 */
using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.Data.Models;

namespace Briritor.Extensions.JIRAIntegration.Managers
{
    public interface IProjectManager
    {
        List<string> GetProjectNames();
        void GetProjectsDataForImport();
        List<Project> GetProjectsData();
        List<IssueType> GetProjectIssueTypes(string projectKey);
    }
}
