/*
 * Reads one page of project versions from a JSON file into GetProjectVersionsWithPagingResponse.
 * The top-level loop looks for two properties: maxResults, read as an Int32 into MaxResults, and
 * values, whose array is walked object by object. Each object is parsed in place into a
 * ProjectVersion and appended to ProjectVersions. The version fields are read here rather than
 * through ProjectVersionUnmarshaller. The response is kept in _response, which each file call
 * replaces.
 */
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Data.Responses;
using Briritor.Extensions.JIRAIntegration.Interfaces;
using QuanoLix;
using Newtonsoft.Json;
using System.IO;

namespace Briritor.Extensions.JIRAIntegration.Data.Unmarshallers
{
    public class GetProjectVersionsWithPagingUnmarshaller : IResponseUnmarshaller<GetProjectVersionsWithPagingResponse>, IUnmarshaller<string, GetProjectVersionsWithPagingResponse>
    {
        private GetProjectVersionsWithPagingResponse _response;
        public GetProjectVersionsWithPagingResponse Unmarshall(string filePath)
        {
            _response = new GetProjectVersionsWithPagingResponse();

            using (var streamReader = new StreamReader(filePath))
            {
                using (var reader = new AlfaJsonReader(streamReader))
                {
                    Unmarshall(reader);
                }
            }

            return _response;
        }

        /// <summary>
        /// Properties other than maxresults and values are not skipped; the loop reads past their
        /// tokens one at a time until an object end at the starting depth.
        /// </summary>
        private void Unmarshall(AlfaJsonReader reader)
        {
            int objectDepth = reader.Depth;

            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == objectDepth))
            {
                if (reader.IsProperty)
                {
                    string propertyName = reader.Value.ToString().ToLowerInvariant();
                    // Names are lowercased with the invariant culture first, so "maxResults" and
                    // "MAXRESULTS" both match.
                    if (propertyName.Equals("maxresults"))
                    {
                        _response.MaxResults = reader.ReadAsInt32();
                    }
                    else if (propertyName.Equals("values"))
                    {
                        // The depth for the values array is taken while the reader is still on the
                        // property name.
                        UnmarshallProjectVersions(reader);
                    }
                }
            }
        }

        private void UnmarshallProjectVersions(AlfaJsonReader reader)
        {
            int arrayDepth = reader.Depth;

            while (reader.Read() && !(reader.IsArrayEnd && reader.Depth == arrayDepth))
            {
                if (reader.IsObjectStart)
                {
                    UnmarshallProjectVersion(reader);
                }
            }
        }


        /// <summary>
        /// Builds one ProjectVersion from the object at the current position and appends it even if
        /// none of its properties matched.
        /// </summary>
        private void UnmarshallProjectVersion(AlfaJsonReader reader)
        {
            int objectDepth = reader.Depth;
            ProjectVersion pv = new ProjectVersion();

            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == objectDepth))
            {
                if (reader.IsProperty)
                {
                    switch (reader.Value.ToString().ToLowerInvariant())
                    {
                        case "id":
                            pv.Id = reader.ReadAsString();
                            break;
                        case "name":
                            pv.Name = reader.ReadAsString();
                            break;
                        case "archived":
                            // The three flags archived, released and overdue are read as booleans;
                            // id, name, the two dates and projectId are kept as strings.
                            pv.Archived = reader.ReadAsBoolean();
                            break;
                        case "released":
                            pv.Released = reader.ReadAsBoolean();
                            break;
                        case "overdue":
                            pv.Overdue = reader.ReadAsBoolean();
                            break;
                        case "userstartdate":
                            // Both dates are stored as the strings given in the JSON, without
                            // parsing.
                            pv.UserStartDate = reader.ReadAsString();
                            break;
                        case "userreleasedate":
                            pv.UserReleaseDate = reader.ReadAsString();
                            break;
                        case "projectid":
                            pv.ProjectId = reader.ReadAsString();
                            break;
                        case "operations":
                            // operations and remoteLinks are skipped whole, like every unmatched
                            // property, so names inside them never reach this switch.
                            reader.Skip();
                            break;
                        case "remotelinks":
                            reader.Skip();
                            break;
                        default:
                            reader.Skip();
                            break;
                    }

                }
            }
            _response.ProjectVersions.Add(pv);
        }
    }
}
