/*
 * Settings for one import run: the data connection; project names, issue type ids, status ids and
 * selected fields as string lists; a Jql string; a sprint import option; and a NetChange flag.
 * Every list starts empty and non-null, and each setter replaces the whole list, null included.
 * Projects are given by name, while issue types and statuses are given by id.
 */
using System.Collections.Generic;

namespace Briritor.Extensions.JIRAIntegration.Data.Models
{
    public class ImportExecutionInstructions
    {
        public string DataConnection { get; set; }

        public List<string> ProjectNames
        {
            get
            {
                return _projectNames;
            }
            set
            {
                _projectNames = value;
            }
        }

        public List<string> IssueTypeIds
        {
            get
            {
                return _issueTypeIds;
            }
            set
            {
                _issueTypeIds = value;
            }
        }

        public List<string> IssueStatusIds
        {
            get
            {
                return _issueStatusIds;
            }
            set
            {
                _issueStatusIds = value;
            }
        }

        public List<string> SelectedFields
        {
            get
            {
                return _selectedFields;
            }
            set
            {
                _selectedFields = value;
            }
        }

        /// <summary>
        /// Nothing in this class combines Jql with the list filters.
        /// </summary>
        public string Jql { get; set; }

        public string SprintImportOption { get; set; }

        public bool NetChange { get; set; }

        private List<string> _projectNames = new List<string>();
        private List<string> _issueTypeIds = new List<string>();
        private List<string> _issueStatusIds = new List<string>();
        private List<string> _selectedFields = new List<string>();
    }
}
