/*
 * Reads a JSON array of project components from a file into
 * GetProjectComponentsResponse.ProjectComponents. The top-level loop runs until an array end at
 * the reader's starting depth. On each object start it hands the reader to
 * ProjectComponentUnmarshaller, which consumes that object. Components are added in file order,
 * and duplicates are kept.
 */
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Data.Responses;
using Briritor.Extensions.JIRAIntegration.Interfaces;
using QuanoLix;
using Newtonsoft.Json;
using System.IO;

namespace Briritor.Extensions.JIRAIntegration.Data.Unmarshallers
{
    public class GetProjectComponentsUnmarshaller : IResponseUnmarshaller<GetProjectComponentsResponse>, IUnmarshaller<string, GetProjectComponentsResponse>
    {
        private GetProjectComponentsResponse _response;
        private readonly ProjectComponentUnmarshaller _projectComponentUnmarshaller = new ProjectComponentUnmarshaller();
        public GetProjectComponentsResponse Unmarshall(string filePath)
        {
            _response = new GetProjectComponentsResponse();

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
            int arrayDepth = reader.Depth;

            // Tokens other than object starts are passed over. An empty array adds nothing,
            // leaving the list as the response created it.
            while (reader.Read() && !(reader.IsArrayEnd && reader.Depth == arrayDepth))
            {
                if (reader.IsObjectStart)
                {
                    UnmarshallProjectComponent(reader);
                }
            }
        }

        private void UnmarshallProjectComponent(AlfaJsonReader reader)
        {
            // The shared unmarshaller reads through the object's end, so the next Read in the
            // outer loop lands after that object.
            var pc = _projectComponentUnmarshaller.Unmarshall(reader);
            _response.ProjectComponents.Add(pc);
        }
    }
}
