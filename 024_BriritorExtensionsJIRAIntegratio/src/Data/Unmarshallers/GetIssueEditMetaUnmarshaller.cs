/*
 * Streams an issue edit-metadata JSON file into a GetIssueEditMetaResponse. Only the fields
 * property is acted on: it goes to the shared JiraIssueMetaUnmarshaller with FieldMetaType.Edit,
 * and the resulting list is assigned to EditMeta.FieldsMeta. Other properties are not matched, so
 * the loop simply reads past their tokens.
 */
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Data.Responses;
using Briritor.Extensions.JIRAIntegration.Interfaces;
using QuanoLix;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace Briritor.Extensions.JIRAIntegration.Data.Unmarshallers
{
    public class GetIssueEditMetaUnmarshaller : IResponseUnmarshaller<GetIssueEditMetaResponse>, IUnmarshaller<string, GetIssueEditMetaResponse>
    {
        private GetIssueEditMetaResponse _response;

        private JiraIssueMetaUnmarshaller _issueMetaUnmarshaller = new JiraIssueMetaUnmarshaller();
        
        public GetIssueEditMetaUnmarshaller()
        {
        }

        public GetIssueEditMetaResponse Unmarshall(string filePath)
        {
            _response = new GetIssueEditMetaResponse();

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
                    string property = reader.Value.ToString().ToLowerInvariant();
                    if (property.Equals("fields"))
                    {
                        // Each matching fields property replaces the list, so if more than one is
                        // met, the last one wins.
                        List<IssueFieldMeta> fieldsMeta = _issueMetaUnmarshaller.UnmarshallFieldsMeta(reader, FieldMetaType.Edit);
                        _response.EditMeta.FieldsMeta = fieldsMeta;
                    }
                }
            }
        }
    }
}
