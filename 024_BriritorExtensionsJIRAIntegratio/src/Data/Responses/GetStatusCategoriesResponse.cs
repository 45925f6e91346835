/*
 * Response object that carries a list of status categories.
 */
using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.Data.Models;

namespace Briritor.Extensions.JIRAIntegration.Data.Responses
{
    /// <summary>
    /// The status categories.
    /// </summary>
    public class GetStatusCategoriesResponse
    {
        /// <summary>
        /// Starts as an empty list, so callers get zero items rather than null when none are added.
        /// </summary>
        public List<StatusCategory> StatusCategories { get; set; } = new List<StatusCategory>();
    }
}
