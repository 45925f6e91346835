/*
 * Response object that wraps a single project component.
 */
using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.Data.Models;

namespace Briritor.Extensions.JIRAIntegration.Data.Responses
{
    /// <summary>
    /// One project component.
    /// </summary>
    public class GetProjectComponentResponse
    {
        /// <summary>
        /// Has no initialiser, so it stays null until assigned; check it before use.
        /// </summary>
        public ProjectComponent ProjectComponent { get; set; }
    }
}
