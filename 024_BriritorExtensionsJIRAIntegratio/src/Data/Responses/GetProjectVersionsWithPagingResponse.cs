/*
 * Response object for one page of project versions and the paging values that come with it.
 */
using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.Data.Models;

namespace Briritor.Extensions.JIRAIntegration.Data.Responses
{
    /// <summary>
    /// A page of the versions of a project.
    /// </summary>
    public class GetProjectVersionsWithPagingResponse
    {
        /// <summary>
        /// The paging values are nullable, so null marks a value never set, as distinct from zero.
        /// </summary>
        public int? MaxResults { get; set; }

        public int? StartAt { get; set; }

        public int? Total { get; set; }

        public bool? IsLast { get; set; }

        /// <summary>
        /// Empty by default, so an empty page still gives a non-null list.
        /// </summary>
        public List<ProjectVersion> ProjectVersions { get; set; } = new List<ProjectVersion>();
    }
}
