/*
 * Turns an issue-status JSON file into GetIssueStatusesResponse.IssueStatuses. The document's root
 * may be an array of status objects or a single status object. Both paths end in
 * UnmarshallIssueStatus, which fills an IssueStatus with its id and name and appends it to the
 * shared _response. Nested statusCategory data and all other properties are skipped.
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
    public class GetIssueStatusesUnmarshaller : IResponseUnmarshaller<GetIssueStatusesResponse>, IUnmarshaller<string, GetIssueStatusesResponse>
    {
        private GetIssueStatusesResponse _response;

        public GetIssueStatusesResponse Unmarshall(string filePath)
        {
            _response = new GetIssueStatusesResponse();

            using (StreamReader streamReader = new StreamReader(filePath))
            using (AlfaJsonReader alfaJsonReader = new AlfaJsonReader(streamReader))
                Unmarshall(alfaJsonReader);

            return _response;
        }

        void Unmarshall(AlfaJsonReader reader)
        {
            // move to the start of the values array
            reader.Read();
            // Any other first token, such as a bare value, leaves the list empty.
            if (reader.IsArrayStart)
            {
                UnmarshallIssueStatuses(reader);
            }
            else if (reader.IsObjectStart)
            {
                UnmarshallIssueStatus(reader);
            }
        }

        void UnmarshallIssueStatuses(AlfaJsonReader reader)
        {
            int initialDepth = reader.Depth;
            // Depth is taken on the array start, and the loop stops at the array end reporting
            // that depth or at the end of input.
            while (reader.Read() && (!reader.IsArrayEnd || reader.Depth != initialDepth))
            {
                if (reader.IsObjectStart)
                {
                    UnmarshallIssueStatus(reader);
                }
            }
        }

        void UnmarshallIssueStatus(AlfaJsonReader reader)
        {
            int initialDepth = reader.Depth;

            var issueStatus = new IssueStatus();

            // The loop ends only on this object's own end at initialDepth.
            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != initialDepth))
            {
                if (reader.IsProperty)
                {
                    string property = reader.Value.ToString().ToLowerInvariant();
                    switch (property)
                    {
                        case "id":
                            issueStatus.Id = reader.ReadAsString();
                            continue;
                        case "name":
                            // it may also have a statusCategory oject inside whose name must be ignored.  Make sure we are 1 level "deep"
                            if (reader.Depth != initialDepth + 1)
                                continue;
                            issueStatus.Name = reader.ReadAsString();
                            continue;
                        case "statuscategory":
                            // Skipping the whole category object consumes its inner name here, so
                            // that name never reaches the name case.
                            reader.Skip();
                            continue;
                        default:
                            reader.Skip();
                            continue;
                    }
                }
            }

            // The status is appended even when its id or name were absent.
            _response.IssueStatuses.Add(issueStatus);
        }
    }
}
