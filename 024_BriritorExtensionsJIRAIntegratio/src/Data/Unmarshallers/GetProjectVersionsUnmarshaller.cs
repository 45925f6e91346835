/*
 * Reads a JSON array of project versions from a file into
 * GetProjectVersionsResponse.ProjectVersions. The loop stops at an array end at the reader's
 * starting depth. Each object start is handed to the shared ProjectVersionUnmarshaller, and the
 * version it returns is appended in file order, with duplicates kept. An empty array leaves the
 * list as the response created it.
 */
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Data.Responses;
using Briritor.Extensions.JIRAIntegration.Interfaces;
using QuanoLix;
using Newtonsoft.Json;
using System.IO;

namespace Briritor.Extensions.JIRAIntegration.Data.Unmarshallers
{
    public class GetProjectVersionsUnmarshaller : IResponseUnmarshaller<GetProjectVersionsResponse>, IUnmarshaller<string, GetProjectVersionsResponse>
    {
        private readonly ProjectVersionUnmarshaller _projectVersionUnmarshaller = new ProjectVersionUnmarshaller();
        private GetProjectVersionsResponse _response;
        public GetProjectVersionsResponse Unmarshall(string filePath)
        {
            _response = new GetProjectVersionsResponse();

            using (var streamReader = new StreamReader(filePath))
            {
                using (var reader = new AlfaJsonReader(streamReader))
                {
                    UnmarshallProjectVersions(reader);
                }
            }

            return _response;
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

        private void UnmarshallProjectVersion(AlfaJsonReader reader)
        {
            // The shared unmarshaller reads through the object's end, so the outer loop resumes
            // after that object.
            var pv = _projectVersionUnmarshaller.Unmarshall(reader);
            _response.ProjectVersions.Add(pv);
        }
    }
}
