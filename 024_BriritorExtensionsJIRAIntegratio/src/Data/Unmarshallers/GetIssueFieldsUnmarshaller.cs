/*
 * Reads an issue-fields JSON file and collects the property names of its fields object into
 * GetIssueFieldsResponse.IssueFieldsIds, ignoring each field's value. _response is replaced on
 * every file-level call, so ids from an earlier file do not carry over.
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
    public class GetIssueFieldsUnmarshaller : IResponseUnmarshaller<GetIssueFieldsResponse>, IUnmarshaller<string, GetIssueFieldsResponse>
    {
        private GetIssueFieldsResponse _response;

        public GetIssueFieldsResponse Unmarshall(string filePath)
        {
            _response = new GetIssueFieldsResponse();

            using (StreamReader streamReader = new StreamReader(filePath))
            using (AlfaJsonReader alfaJsonReader = new AlfaJsonReader(streamReader))
                Unmarshall(alfaJsonReader);

            return _response;
        }

        void Unmarshall(AlfaJsonReader reader)
        {
            int initialDepth = reader.Depth;

            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != initialDepth))
            {
                if (reader.IsProperty)
                {
                    string responseProperty = reader.Value.ToString().ToLowerInvariant();
                    if (responseProperty.Equals("fields"))
                    {
                        UnmarshallIssueFields(reader);
                    }
                }
            }
        }

        void UnmarshallIssueFields(AlfaJsonReader reader)
        {
            int initialDepth = reader.Depth;
            
            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != initialDepth))
            {
                if (reader.IsProperty)
                {
                    // Unlike the other property checks, the name keeps its original case, because
                    // it is stored as an id rather than matched against a constant.
                    var fieldId = reader.Value.ToString();
                    // A name repeated in the JSON is added twice, since the list is not
                    // deduplicated.
                    _response.IssueFieldsIds.Add(fieldId);

                    // Skip consumes the field's value whatever its shape, so the next property
                    // read is the next sibling field id and nested keys are never collected.
                    reader.Skip();
                }
            }
        }
    }
}
