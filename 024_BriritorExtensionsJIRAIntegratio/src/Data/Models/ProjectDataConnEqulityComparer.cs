/*
 * Lets hash-based collections treat two ProjectInDataConn entries as the same when their data
 * connection names and their id-or-key strings both match ordinally. Case matters, so "prj" and
 * "PRJ" differ, and an id and a key of one project count as two entries.
 */
using System;
using System.Collections.Generic;

namespace Briritor.Extensions.JIRAIntegration.Data.Models
{
    /// <summary>
    /// Two entries are equal when data connection name and project id or key are equal.
    /// </summary>
    public class ProjectDataConnEqulityComparer : IEqualityComparer<ProjectInDataConn>
    {
        public bool Equals(ProjectInDataConn x, ProjectInDataConn y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null)
                return false;

            return string.Equals(x.DataConnectionName, y.DataConnectionName, StringComparison.Ordinal)
                && string.Equals(x.JiraProjectIdOrKey, y.JiraProjectIdOrKey, StringComparison.Ordinal);
        }

        public int GetHashCode(ProjectInDataConn obj)
        {
            if (obj == null)
                return 0;

            int hash = 17;
            // A null field adds 0, in line with Equals, which treats two null strings as equal.
            hash = hash * 31 + (obj.DataConnectionName == null ? 0 : obj.DataConnectionName.GetHashCode());
            hash = hash * 31 + (obj.JiraProjectIdOrKey == null ? 0 : obj.JiraProjectIdOrKey.GetHashCode());
            return hash;
        }
    }
}
