/*
 * Catalog lookups that take no arguments. Statuses and types return lists, while the two category
 * methods return nothing.
 */
using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.Data.Models;

namespace Briritor.Extensions.JIRAIntegration.Managers
{
    public interface ICatalogManager
    {
        List<IssueStatus> GetIssueStatuses();
        List<IssueType> GetIssueTypes();
        void GetProjectCategoriesData();
        void GetStatusCategoriesData();
    }
}
