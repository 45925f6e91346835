/*
 * Reads one project from a JSON file into GetProjectResponse.Project. After the file is opened,
 * the private Unmarshall advances one token. If that token starts an object, it passes the reader
 * to ProjectUnmarshaller; any other first token leaves Project unset.
 */
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Data.Responses;
using Briritor.Extensions.JIRAIntegration.Interfaces;
using QuanoLix;
using Newtonsoft.Json;
using System.IO;

namespace Briritor.Extensions.JIRAIntegration.Data.Unmarshallers
{
    public class GetProjectUnmarshaller : IResponseUnmarshaller<GetProjectResponse>, IUnmarshaller<string, GetProjectResponse>
    {
        private readonly ProjectUnmarshaller _projectUnmarshaller = new ProjectUnmarshaller();
        private GetProjectResponse _response;
        public GetProjectResponse Unmarshall(string filePath)
        {
            _response = new GetProjectResponse();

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
            // This single Read moves onto the document's first token so its kind can be tested.
            reader.Read();
            if (reader.IsObjectStart)
                _response.Project = _projectUnmarshaller.Unmarshall(reader);
        }
    }
}
