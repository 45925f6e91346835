/*
 * Holds one batch of imported tracker data as separate lists, one per kind of record, so one file
 * can carry projects, boards, sprints, issues and the records that link them. Every list starts
 * empty rather than null, so code can add to any list or loop over it without a null check.
 */
using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.Data.Models;

namespace Briritor.Extensions.JIRAIntegration.Data
{
    /// <summary>
    /// One batch of imported tracker data, written as XML into the import file. Each manager
    /// fills only the lists it reads; the others stay empty.
    /// </summary>
    public class JIRASoftwareData
    {
        public List<Project> Projects { get; set; } = new List<Project>();

        public List<ProjectCategory> ProjectCategories { get; set; } = new List<ProjectCategory>();

        public List<ProjectComponent> ProjectComponents { get; set; } = new List<ProjectComponent>();

        public List<ProjectVersion> ProjectVersions { get; set; } = new List<ProjectVersion>();

        public List<StatusCategory> StatusCategories { get; set; } = new List<StatusCategory>();

        public List<Board> Boards { get; set; } = new List<Board>();

        public List<BoardProject> BoardProjects { get; set; } = new List<BoardProject>();

        public List<BoardSprint> BoardSprints { get; set; } = new List<BoardSprint>();

        public List<Sprint> Sprints { get; set; } = new List<Sprint>();

        public List<Issue> Issues { get; set; } = new List<Issue>();

        public List<IssueComponent> IssueComponents { get; set; } = new List<IssueComponent>();

        /// <summary>
        /// Affects versions and fix versions share the IssueVersion type, so only the list a record
        /// sits in tells which kind of version link it is.
        /// </summary>
        public List<IssueVersion> IssueAffectsVersions { get; set; } = new List<IssueVersion>();

        public List<IssueVersion> IssueFixVersions { get; set; } = new List<IssueVersion>();

        public List<CustomField> IssueCustomFields { get; set; } = new List<CustomField>();

        public List<IssueLink> IssueLinks { get; set; } = new List<IssueLink>();

        public List<IssueSprint> IssueSprints { get; set; } = new List<IssueSprint>();

        public List<GroupMember> GroupMembers { get; set; } = new List<GroupMember>();
    }
}
