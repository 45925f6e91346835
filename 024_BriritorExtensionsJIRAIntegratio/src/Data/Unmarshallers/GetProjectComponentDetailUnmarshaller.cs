/*
 * Reads a single project component from a JSON file into a GetProjectComponentResponse.
 * Unmarshall(string) opens the file, wraps it in an AlfaJsonReader and hands it to
 * UnmarshallProjectComponents, which passes each token it reads to Unmarshall(AlfaJsonReader).
 * That method builds a ProjectComponent property by property. It hands the nested lead, assignee
 * and realAssignee objects to three helpers, which copy each object's key and displayName. The
 * response is kept in the _response field, which every file call replaces, so one instance should
 * handle one file at a time.
 */
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Data.Responses;
using Briritor.Extensions.JIRAIntegration.Interfaces;
using QuanoLix;
using Newtonsoft.Json;
using System.IO;

namespace Briritor.Extensions.JIRAIntegration.Data.Unmarshallers
{
    public class GetProjectComponentDetailUnmarshaller : IResponseUnmarshaller<GetProjectComponentResponse>, IUnmarshaller<string, GetProjectComponentResponse>
    {
        /// <summary>
        /// Set at the start of each file call and filled by the private helpers; because this state
        /// is shared, overlapping calls on one instance would write into the same response.
        /// </summary>
        private GetProjectComponentResponse _response;
        private readonly ProjectComponentUnmarshaller _projectComponentUnmarshaller = new ProjectComponentUnmarshaller();
        public GetProjectComponentResponse Unmarshall(string filePath)
        {
            // A fresh response per call keeps results of an earlier file out of this one.
            _response = new GetProjectComponentResponse();

            // Both using blocks dispose the reader and the file stream even if parsing throws.
            using (var streamReader = new StreamReader(filePath))
            {
                using (var reader = new AlfaJsonReader(streamReader))
                {
                    UnmarshallProjectComponents(reader);
                }
            }

            return _response;
        }

        private void UnmarshallProjectComponents(AlfaJsonReader reader)
        {
            // The depth is recorded before the first Read, so the loop stops at an object end at
            // the reader's starting depth, or when Read returns false at the end of input.
            int objectDepth = reader.Depth;

            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == objectDepth))
            {
                // Each token read here goes to Unmarshall(reader), and each result replaces
                // ProjectComponent, so the last component parsed is the one returned.
                UnmarshallProjectComponent(reader);
            }
        }

        private void UnmarshallProjectComponent(AlfaJsonReader reader)
        {
            _response.ProjectComponent = Unmarshall(reader);
        }

        /// <summary>
        /// Reads from the reader's current position until an object end at the depth recorded on
        /// entry, then returns the component. Properties that never appear keep their default
        /// values.
        /// </summary>
        public ProjectComponent Unmarshall(AlfaJsonReader reader)
        {
            int objectDepth = reader.Depth;
            ProjectComponent component = new ProjectComponent();

            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == objectDepth))
            {
                // Only property names are matched. Their values are consumed by ReadAsString or
                // Skip in the matching case, so the loop does not meet them again as properties.
                if (!reader.IsProperty)
                    continue;

                // Names are lowercased with the invariant culture, so "projectId", "PROJECTID" and
                // "projectid" all reach the same case.
                switch (reader.Value.ToString().ToLowerInvariant())
                {
                    case "id":
                        component.Id = reader.ReadAsString();
                        break;
                    case "description":
                        component.Description = reader.ReadAsString();
                        break;
                    case "name":
                        component.Name = reader.ReadAsString();
                        break;
                    case "projectid":
                        component.ProjectId = reader.ReadAsString();
                        break;
                    // The "project" property fills ProjectKey, not a nested project object.
                    case "project":
                        component.ProjectKey = reader.ReadAsString();
                        break;
                    case "lead":
                        UnmarshallLead(reader, component);
                        break;
                    case "assigneetype":
                        component.AssigneeType = reader.ReadAsString();
                        break;
                    case "assignee":
                        UnmarshallAssignee(reader, component);
                        break;
                    case "realassigneetype":
                        component.RealAssigneeType = reader.ReadAsString();
                        break;
                    case "realassignee":
                        UnmarshallRealAssignee(reader, component);
                        break;
                    // Stored through ReadAsString like the other scalar fields, so the model holds
                    // it as a string.
                    case "isassigneetypevalid":
                        component.IsAssigneeTypeValid = reader.ReadAsString();
                        break;
                    default:
                        // Unknown properties are skipped whole, so names inside their nested
                        // objects or arrays are never matched against this switch.
                        reader.Skip();
                        break;
                }
            }

            return component;
        }

        /// <summary>
        /// Reads the lead object, copying key into Lead and displayName into LeadDisplayName;
        /// avatarUrls and any other property are skipped whole. The depth is taken while the reader
        /// is still on the "lead" property name.
        /// </summary>
        private void UnmarshallLead(AlfaJsonReader reader, ProjectComponent pc)
        {
            int objectDepth = reader.Depth;

            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == objectDepth))
            {
                if (!reader.IsProperty)
                    continue;

                switch (reader.Value.ToString().ToLowerInvariant())
                {
                    case "key":
                        pc.Lead = reader.ReadAsString();
                        break;
                    case "avatarurls":
                        reader.Skip();
                        break;
                    case "displayname":
                        pc.LeadDisplayName = reader.ReadAsString();
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }
        }

        /// <summary>
        /// Same pattern as UnmarshallLead, but writes the key to Assignee and the displayName to
        /// AssigneeDisplayName.
        /// </summary>
        private void UnmarshallAssignee(AlfaJsonReader reader, ProjectComponent pc)
        {
            int objectDepth = reader.Depth;

            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == objectDepth))
            {
                if (!reader.IsProperty)
                    continue;

                switch (reader.Value.ToString().ToLowerInvariant())
                {
                    case "key":
                        pc.Assignee = reader.ReadAsString();
                        break;
                    case "avatarurls":
                        reader.Skip();
                        break;
                    case "displayname":
                        pc.AssigneeDisplayName = reader.ReadAsString();
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }
        }

        /// <summary>
        /// Same pattern as UnmarshallLead, but writes the key to RealAssignee and the displayName
        /// to RealAssigneeDisplayName.
        /// </summary>
        private void UnmarshallRealAssignee(AlfaJsonReader reader, ProjectComponent pc)
        {
            int objectDepth = reader.Depth;

            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == objectDepth))
            {
                if (!reader.IsProperty)
                    continue;

                switch (reader.Value.ToString().ToLowerInvariant())
                {
                    case "key":
                        pc.RealAssignee = reader.ReadAsString();
                        break;
                    case "avatarurls":
                        reader.Skip();
                        break;
                    case "displayname":
                        pc.RealAssigneeDisplayName = reader.ReadAsString();
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }
        }
    }
}
