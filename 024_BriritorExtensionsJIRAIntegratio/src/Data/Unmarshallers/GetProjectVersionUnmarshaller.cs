/*
 * Reads one project version from a JSON file into GetProjectVersionResponse.ProjectVersion, using
 * the shared ProjectVersionUnmarshaller. The top-level loop reads until an object end at the
 * starting depth and passes each token to UnmarshallProjectVersion. That method replaces
 * ProjectVersion each time, so the last result parsed is the one returned. _response is replaced
 * on each file call.
 */
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Data.Responses;
using Briritor.Extensions.JIRAIntegration.Interfaces;
using QuanoLix;
using Newtonsoft.Json;
using System.IO;

namespace Briritor.Extensions.JIRAIntegration.Data.Unmarshallers
{
    public class GetProjectVersionUnmarshaller : IResponseUnmarshaller<GetProjectVersionResponse>, IUnmarshaller<string, GetProjectVersionResponse>
    {
        private readonly ProjectVersionUnmarshaller _projectVersionUnmarshaller = new ProjectVersionUnmarshaller();
        private GetProjectVersionResponse _response;
        public GetProjectVersionResponse Unmarshall(string filePath)
        {
            _response = new GetProjectVersionResponse();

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
            int objectDepth = reader.Depth;

            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == objectDepth))
            {
                UnmarshallProjectVersion(reader);
            }
        }

        private void UnmarshallProjectVersion(AlfaJsonReader reader)
        {
            // The shared unmarshaller receives the reader at its current token and consumes from
            // there.
            _response.ProjectVersion = _projectVersionUnmarshaller.Unmarshall(reader);
        }
    }
}
