/*
 * Reads one project component from a JSON file into a GetProjectComponentResponse and leaves the
 * component fields to the shared ProjectComponentUnmarshaller. Unmarshall(string) creates the
 * response in _response, opens the file and reads tokens until an object end at the starting
 * depth. Each token goes to UnmarshallProjectComponent, which replaces ProjectComponent with the
 * shared unmarshaller's result.
 */
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Data.Responses;
using Briritor.Extensions.JIRAIntegration.Interfaces;
using QuanoLix;
using Newtonsoft.Json;
using System.IO;

namespace Briritor.Extensions.JIRAIntegration.Data.Unmarshallers
{
    public class GetProjectComponentUnmarshaller : IResponseUnmarshaller<GetProjectComponentResponse>, IUnmarshaller<string, GetProjectComponentResponse>
    {
        private GetProjectComponentResponse _response;
        /// <summary>
        /// Created once and reused across calls; it receives the reader already positioned and
        /// reads on from there.
        /// </summary>
        private readonly ProjectComponentUnmarshaller _projectComponentUnmarshaller = new ProjectComponentUnmarshaller();
        public GetProjectComponentResponse Unmarshall(string filePath)
        {
            _response = new GetProjectComponentResponse();

            using (var streamReader = new StreamReader(filePath))
            {
                using (var reader = new AlfaJsonReader(streamReader))
                {
                    UnmarshallProjectComponents(reader);
                }
            }

            return _response;
        }

        private void UnmarshallProjectComponents(AlfaJsonReader reader)
        {
            int objectDepth = reader.Depth;

            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == objectDepth))
            {
                // Each call overwrites ProjectComponent, so the last parsed result is the one
                // kept.
                UnmarshallProjectComponent(reader);
            }
        }

        private void UnmarshallProjectComponent(AlfaJsonReader reader)
        {
            _response.ProjectComponent = _projectComponentUnmarshaller.Unmarshall(reader);
        }
    }
}
