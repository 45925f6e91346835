/*
 * Reads per-issue-type status lists from a JSON array in a file into
 * GetProjectStatusesResponse.ProjectStatuses. Each object in the top-level array becomes one
 * IssueTypeStatuses holding its id, its name and the status names from its statuses array. Each
 * nested loop stops at an array end or object end at the depth it recorded on entry. The response
 * is kept in _response, which each file call replaces.
 */
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Data.Responses;
using Briritor.Extensions.JIRAIntegration.Interfaces;
using QuanoLix;
using Newtonsoft.Json;
using System;
using System.IO;

namespace Briritor.Extensions.JIRAIntegration.Data.Unmarshallers
{
    public class GetProjectStatusesUnmarshaller : IResponseUnmarshaller<GetProjectStatusesResponse>, IUnmarshaller<string, GetProjectStatusesResponse>
    {
        private GetProjectStatusesResponse _response;
        public GetProjectStatusesResponse Unmarshall(string filePath)
        {
            _response = new GetProjectStatusesResponse();

            using (var streamReader = new StreamReader(filePath))
            {
                using (var reader = new AlfaJsonReader(streamReader))
                {
                    UnmarshallProjectStatuses(reader);
                }
            }

            return _response;
        }

        private void UnmarshallProjectStatuses(AlfaJsonReader reader)
        {
            int arrayDepth = reader.Depth;

            while (reader.Read() && !(reader.IsArrayEnd && reader.Depth == arrayDepth))
            {
                if (reader.IsObjectStart)
                {
                    // Called once per object start in the array, so entries are added in file
                    // order.
                    UnmarshallProjectStatus(reader);
                }
            }
        }

        /// <summary>
        /// Builds one IssueTypeStatuses and adds it even if the object has none of id, name or
        /// statuses; those fields then keep their defaults.
        /// </summary>
        private void UnmarshallProjectStatus(AlfaJsonReader reader)
        {
            int objectDepth = reader.Depth;
            var issueTypeStatuses = new IssueTypeStatuses();

            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == objectDepth))
            {
                if (!reader.IsProperty)
                    continue;

                switch (reader.Value.ToString().ToLowerInvariant())
                {
                    case "id":
                        issueTypeStatuses.IssueTypeId = reader.ReadAsString();
                        break;
                    case "name":
                        issueTypeStatuses.IssueTypeName = reader.ReadAsString();
                        break;
                    case "statuses":
                        // The depth for the statuses array is taken while the reader is on the
                        // property name.
                        AddStatuses(reader, issueTypeStatuses);
                        break;
                    default:
                        // Skipping unknown properties keeps names inside their nested values from
                        // being taken as the issue type's id or name.
                        reader.Skip();
                        break;
                }
            }

            _response.ProjectStatuses.Add(issueTypeStatuses);
        }

        private void AddStatuses(AlfaJsonReader reader, IssueTypeStatuses issueTypeStatuses)
        {
            int arrayDepth = reader.Depth;

            while (reader.Read() && !(reader.IsArrayEnd && reader.Depth == arrayDepth))
            {
                if (reader.IsObjectStart)
                {
                    AddStatus(reader, issueTypeStatuses);
                }
            }
        }

        /// <summary>
        /// Adds each status object's name to Statuses and skips every other property, nested
        /// objects included. For a status like {"id":"1","name":"Open"}, only "Open" is added.
        /// </summary>
        private void AddStatus(AlfaJsonReader reader, IssueTypeStatuses issueTypeStatuses)
        {
            int objectDepth = reader.Depth;
            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == objectDepth))
            {
                if (!reader.IsProperty)
                    continue;

                if (reader.Value.ToString().ToLowerInvariant() == "name")
                {
                    // Only a name one level below the depth recorded on entry is added, which
                    // means a name that belongs to the status object itself.
                    if (reader.Depth == objectDepth + 1)
                        issueTypeStatuses.Statuses.Add(reader.ReadAsString());
                }
                else
                    reader.Skip();
            }
        }
    }
}
