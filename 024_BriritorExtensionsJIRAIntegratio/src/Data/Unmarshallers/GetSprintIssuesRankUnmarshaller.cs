/*
 * Collects sprint issue ids and the maxResults value from a JSON file into
 * GetSprintIssuesRankResponse. The top-level loop reads until an object end at the starting depth.
 * It stores maxResults as an Int32 and hands the issues property to UnmarshallIssues, which
 * accepts either an array of issue objects or a single object. UnmarshallIssue appends the ids in
 * file order. _response is shared by the helpers and replaced on each file call.
 */
using Briritor.Extensions.JIRAIntegration.Data.Responses;
using Briritor.Extensions.JIRAIntegration.Interfaces;
using QuanoLix;
using Newtonsoft.Json;
using System.IO;

namespace Briritor.Extensions.JIRAIntegration.Data.Unmarshallers
{
    public class GetSprintIssuesRankUnmarshaller : IResponseUnmarshaller<GetSprintIssuesRankResponse>, IUnmarshaller<string, GetSprintIssuesRankResponse>
    {
        private GetSprintIssuesRankResponse _response;
        public GetSprintIssuesRankResponse Unmarshall(string filePath)
        {
            _response = new GetSprintIssuesRankResponse();

            using (var streamReader = new StreamReader(filePath))
            {
                using (var reader = new AlfaJsonReader(streamReader))
                {
                    Unmarshall(reader);
                }
            }

            return _response;
        }

        private void Unmarshall(AlfaJsonReader reader)
        {
            int objectDepth = reader.Depth;

            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == objectDepth))
            {
                // Other properties are not skipped; this loop reads through their tokens one by
                // one.
                if (reader.IsProperty)
                {
                    var property = reader.Value.ToString().ToLowerInvariant();
                    if (property.Equals("maxresults"))
                        _response.MaxResults = reader.ReadAsInt32();
                    else if (property.Equals("issues"))
                        UnmarshallIssues(reader);
                }
            }
        }

        private void UnmarshallIssues(AlfaJsonReader reader)
        {
            // The depth is taken on the issues property name, before Read moves onto its value.
            int arrayDepth = reader.Depth;

            reader.Read();

            // An array leads to one UnmarshallIssue call per object start, and a single object is
            // read directly. Any other value adds no ids.
            if (reader.IsArrayStart)
            {
                while (reader.Read() && !(reader.IsArrayEnd && reader.Depth == arrayDepth))
                {
                    if (reader.IsObjectStart)
                    {
                        UnmarshallIssue(reader);
                    }
                }
            }
            else if (reader.IsObjectStart)
            {
                UnmarshallIssue(reader);
            }
        }

        /// <summary>
        /// Only id properties directly on the issue object are added, nested ones are ignored;
        /// duplicates are kept.
        /// </summary>
        private void UnmarshallIssue(AlfaJsonReader reader)
        {
            int objectDepth = reader.Depth;
            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == objectDepth))
            {
                if (reader.IsProperty && reader.Depth == objectDepth + 1 && reader.Value.ToString().ToLowerInvariant().Equals("id"))
                {
                    string id = reader.ReadAsString();
                    _response.SprintIssueIds.Add(id);
                }
            }
        }
    }
}
