/*
 * Reads projects from a JSON file into GetProjectsResponse.Projects and accepts either an array of
 * projects or a single project object. The private Unmarshall advances to the first token and
 * branches on it. For an array, each object start is passed to ProjectUnmarshaller until an array
 * end at the starting depth. For an object, that one project is added. Any other first token
 * leaves Projects as the response created it.
 */
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Data.Responses;
using Briritor.Extensions.JIRAIntegration.Interfaces;
using QuanoLix;
using Newtonsoft.Json;
using System.IO;

namespace Briritor.Extensions.JIRAIntegration.Data.Unmarshallers
{
    public class GetProjectsUnmarshaller : IResponseUnmarshaller<GetProjectsResponse>, IUnmarshaller<string, GetProjectsResponse>
    {
        private readonly ProjectUnmarshaller _projectUnmarshaller = new ProjectUnmarshaller();
        private GetProjectsResponse _response;
        public GetProjectsResponse Unmarshall(string filePath)
        {
            _response = new GetProjectsResponse();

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
            // One Read moves onto the document's first token so that its kind decides the branch.
            reader.Read();
            if (reader.IsArrayStart)
                UnmarshallProjects(reader);
            else if (reader.IsObjectStart)
                UnmarshallProject(reader);
        }

        private void UnmarshallProjects(AlfaJsonReader reader)
        {
            int arrayDepth = reader.Depth;

            while (reader.Read() && !(reader.IsArrayEnd && reader.Depth == arrayDepth))
            {
                if (reader.IsObjectStart)
                {
                    UnmarshallProject(reader);
                }
            }
        }

        private void UnmarshallProject(AlfaJsonReader reader)
        {
            // Both branches end here, so a single top-level object gives a one-item list.
            Project project = _projectUnmarshaller.Unmarshall(reader);
            _response.Projects.Add(project);
        }
    }
}
