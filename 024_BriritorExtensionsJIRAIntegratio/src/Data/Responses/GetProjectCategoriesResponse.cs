/*
 * Response object that carries a list of project categories.
 */
using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.Data.Models;

namespace Briritor.Extensions.JIRAIntegration.Data.Responses
{
    /// <summary>
    /// The project categories.
    /// </summary>
    public class GetProjectCategoriesResponse
    {
        /// <summary>
        /// Starts as an empty list, so an answer with no categories still gives a non-null list.
        /// </summary>
        public List<ProjectCategory> ProjectCategories { get; set; } = new List<ProjectCategory>();
    }
}
