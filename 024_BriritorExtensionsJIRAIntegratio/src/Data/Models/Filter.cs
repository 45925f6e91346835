/*
 * Three string lists for projects, issue types and statuses; none has an initializer, so all start
 * null.
 */
using System.Collections.Generic;

namespace Briritor.Extensions.JIRAIntegration.Data.Models
{
    public class Filter
    {
        public List<string> Projects { get; set; }

        public List<string> IssueTypes { get; set; }

        public List<string> IssueStatuses { get; set; }
    }
}
