/*
 * Turns an issue-types JSON file into GetIssueTypesResponse.IssueTypes. The root may be an array
 * of issue-type objects or a single object. Either way, each object is parsed by the shared
 * IssueTypeUnmarshaller and the result is appended to _response, which is replaced on every
 * file-level call.
 */
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Data.Responses;
using Briritor.Extensions.JIRAIntegration.Interfaces;
using QuanoLix;
using Newtonsoft.Json;
using System.IO;

namespace Briritor.Extensions.JIRAIntegration.Data.Unmarshallers
{
    public class GetIssueTypesUnmarshaller : IResponseUnmarshaller<GetIssueTypesResponse>, IUnmarshaller<string, GetIssueTypesResponse>
    {
        private GetIssueTypesResponse _response;

        private IssueTypeUnmarshaller _issueTypeUnmarshaller = new IssueTypeUnmarshaller();

        public GetIssueTypesResponse Unmarshall(string filePath)
        {
            _response = new GetIssueTypesResponse();

            using (StreamReader streamReader = new StreamReader(filePath))
            using (AlfaJsonReader alfaJsonReader = new AlfaJsonReader(streamReader))
                Unmarshall(alfaJsonReader);

            return _response;
        }

        void Unmarshall(AlfaJsonReader reader)
        {
            // move to the start of the values array
            reader.Read();
            // Any other first token leaves IssueTypes empty.
            if (reader.IsArrayStart)
            {
                UnmarshallIssueTypes(reader);
            }
            else if (reader.IsObjectStart)
            {
                UnmarshallIssueType(reader);
            }
        }

        void UnmarshallIssueTypes(AlfaJsonReader reader)
        {
            int initialDepth = reader.Depth;
            // The loop ends at the array end reporting the depth taken on the array start, or at
            // the end of input.
            while (reader.Read() && (!reader.IsArrayEnd || reader.Depth != initialDepth))
            {
                if (reader.IsObjectStart)
                {
                    UnmarshallIssueType(reader);
                }
            }
        }

        void UnmarshallIssueType(AlfaJsonReader reader)
        {
            // The reader is passed positioned on the object start, and the array loop resumes from
            // wherever the helper leaves it.
            IssueType issueType = _issueTypeUnmarshaller.Unmarshall(reader);
            _response.IssueTypes.Add(issueType);
        }
    }
}
