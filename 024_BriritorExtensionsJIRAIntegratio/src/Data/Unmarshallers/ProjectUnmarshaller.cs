/*
 * Builds a Project from one JSON project object, including its nested lead, category, components,
 * issue types, versions and roles. Unmarshall dispatches on each top-level property: plain values
 * are read directly, and nested values go either to private helpers or to the component,
 * issue-type and version unmarshallers held in fields, which add to the project's collections.
 * Every helper stops on the closing token of the value it was handed, so the main loop continues
 * with the project's next property. The three field unmarshallers hold no fields of their own, so
 * one set serves every project read.
 */
using System;
using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Interfaces;
using QuanoLix;
using Newtonsoft.Json;

namespace Briritor.Extensions.JIRAIntegration.Data.Unmarshallers
{
    public class ProjectUnmarshaller : IObjectUnmarshaller<Project>
    {
        /// <summary>
        /// Created once with this unmarshaller and reused for every issue type of every project
        /// read.
        /// </summary>
        private IssueTypeUnmarshaller _issueTypeUnmarshaller = new IssueTypeUnmarshaller();
        private ProjectComponentUnmarshaller _projectComponentUnmarshaller = new ProjectComponentUnmarshaller();

        private ProjectVersionUnmarshaller _projectVersionUnmarshaller = new ProjectVersionUnmarshaller();
        // Unlike most things the Project is "complex" to extract. Essentially each Project has a series of key metadata
        // associated with it that is registered to allow the user to work against the issue interface. This includes
        // A. The project components . i.e. specific features of the project
        // B. The issue types that are allowed against this project.

        public Project Unmarshall(AlfaJsonReader reader)
        {
            // The reader is expected on the project's opening token; the loop ends at its closing
            // token at this depth.
            int depth = reader.Depth;
            Project project = new Project();

            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != depth))
            {
                if (reader.IsProperty)
                {
                    // Names are lowercased before matching, so "projectTypeKey" matches
                    // "projecttypekey".
                    string property = reader.Value.ToString().ToLowerInvariant();
                    switch (property)
                    {
                        case "id":
                            project.Id = reader.ReadAsString();
                            break;
                        case "key":
                            project.Key = reader.ReadAsString();
                            break;
                        case "name":
                            project.Name = reader.ReadAsString();
                            break;
                        case "description":
                            project.Description = reader.ReadAsString();
                            break;
                        case "lead":
                            // Lead, category and roles are nested objects whose members are
                            // written straight onto the project rather than into separate objects.
                            UnmarshallLead(reader, project);
                            break;
                        case "projectcategory":
                            AddProjectCategoryDetails(reader, project);
                            break;
                        case "avatarurls":
                            reader.Skip();
                            break;
                        case "components":
                            // Components, issue types and versions are arrays; each helper adds
                            // one item per object in the array, in file order.
                            UnmarshallProjectComponents(reader, project);
                            break;
                        case "issuetypes":
                            UnmarshallIssueTypes(reader, project);
                            break;
                        case "versions":
                            UnmarshallProjectVersions(reader, project);
                            break;
                        case "roles":
                            AddProjectRoles(reader, project);
                            break;
                        case "projecttypekey":
                            project.Type = reader.ReadAsString();
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                }
            }
            return project;
        }

        private void UnmarshallLead(AlfaJsonReader reader, Project project)
        {
            // For {"key":"k1","accountId":"a1","displayName":"Lead One"}, this sets Lead "k1",
            // LeadAccountId "a1" and LeadDisplayName "Lead One"; avatarUrls and any other member
            // is skipped whole.
            int depth = reader.Depth;

            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != depth))
            {
                if (reader.IsProperty)
                {
                    string property = reader.Value.ToString().ToLowerInvariant();
                    switch (property)
                    {
                        case "key":
                            project.Lead = reader.ReadAsString();
                            break;
                        case "accountid":
                            project.LeadAccountId = reader.ReadAsString();
                            break;
                        case "displayname":
                            project.LeadDisplayName = reader.ReadAsString();
                            break;
                        case "avatarurls":
                            reader.Skip();
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                }
            }
        }

        private void AddProjectCategoryDetails(AlfaJsonReader reader, Project project)
        {
            int depth = reader.Depth;
            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != depth))
            {
                if (reader.IsProperty)
                {
                    string property = reader.Value.ToString().ToLowerInvariant();
                    switch (property)
                    {
                        case "id":
                            // The category id is read as a 32-bit integer, unlike the string ids
                            // elsewhere on the project.
                            project.ProjectCategoryId = reader.ReadAsInt32();
                            break;
                        case "name":
                            project.ProjectCategoryName = reader.ReadAsString();
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                }
            }
        }

        private void UnmarshallProjectComponents(AlfaJsonReader reader, Project project)
        {
            // Taken on the "components" property name; the loop ends at the array's closing token,
            // and each object start inside is handed to the component unmarshaller, which leaves
            // the reader on that object's closing token.
            var depth = reader.Depth;

            // Iterate array
            while (reader.Read() && (!reader.IsArrayEnd || reader.Depth != depth))
            {
                if (reader.IsObjectStart)
                {
                    ProjectComponent pc = _projectComponentUnmarshaller.Unmarshall(reader);
                    project.Components.Add(pc);
                }
            }
        }

        private void UnmarshallIssueTypes(AlfaJsonReader reader, Project project)
        {
            var depth = reader.Depth;

            // Iterate array
            while (reader.Read() && (!reader.IsArrayEnd || reader.Depth != depth))
            {
                if (reader.IsObjectStart)
                {
                    // Array items that are not objects are passed over; only object starts produce
                    // an issue type.
                    UnmarshallIssueType(reader, project);
                }
            }
        }

        private void UnmarshallIssueType(AlfaJsonReader reader, Project project)
        {
            // The returned IssueType is appended to project.IssueTypes, so that collection has to
            // exist on the Project before any issue type is read.
            var issueType = _issueTypeUnmarshaller.Unmarshall(reader);
            project.IssueTypes.Add(issueType);
        }

        private void UnmarshallProjectVersions(AlfaJsonReader reader, Project project)
        {
            var depth = reader.Depth;

            // Iterate array
            while (reader.Read() && (!reader.IsArrayEnd || reader.Depth != depth))
            {
                if (reader.IsObjectStart)
                {
                    // Each version object becomes one ProjectVersion appended to project.Versions
                    // in the order read.
                    var version = _projectVersionUnmarshaller.Unmarshall(reader);
                    project.Versions.Add(version);
                }
            }
        }

        // Just the simple list of possible roles
        // Do not do as IEnumerable as this breaks the stream
        private void AddProjectRoles(AlfaJsonReader reader, Project project)
        {
            // Only the property names under "roles" are stored, lowercased, and a plain string
            // value is read past without being kept; for {"Administrators":"a","Developers":"b"},
            // Roles gets "administrators" and "developers".
            var depth = reader.Depth;

            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != depth))
            {
                if (reader.IsProperty)
                {
                    string role = reader.Value.ToString().ToLowerInvariant();
                    project.Roles.Add(role);
                }
            }
        }
    }
}
