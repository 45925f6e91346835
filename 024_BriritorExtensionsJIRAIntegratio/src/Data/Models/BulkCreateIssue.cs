/*
 * Holds three string identifiers for one created issue; no checks are made on any of them.
 */
namespace Briritor.Extensions.JIRAIntegration.Data.Models
{
    public class BulkCreateIssue
    {
        public string Id
        {
            get;
            set;
        }

        public string Key
        {
            get;
            set;
        }

        public string AlfaId
        {
            get;
            set;
        }
    }
}
