/*
 * Collects project names from a JSON file that holds either an array of project objects or a
 * single project object. Unmarshall opens the file, resets the _response field and reads the first
 * token to choose the path. Both paths end in UnmarshallProjectName, which adds each project's
 * name to _response.ProjectNames. All other project properties are skipped, so only names are
 * kept.
 */
using Briritor.Extensions.JIRAIntegration.Data.Responses;
using Briritor.Extensions.JIRAIntegration.Interfaces;
using QuanoLix;
using Newtonsoft.Json;

namespace Briritor.Extensions.JIRAIntegration.Data.Unmarshallers
{
    public class ProjectNamesUnmarshaller : IResponseUnmarshaller<ProjectNamesResponse>
    {
        /// <summary>
        /// Filled by the private helpers during one call; each call to the public Unmarshall starts
        /// a new response.
        /// </summary>
        private ProjectNamesResponse _response;

        public ProjectNamesResponse Unmarshall(string filePath)
        {
            this._response = new ProjectNamesResponse();
            using (var file = new System.IO.StreamReader(filePath))
            using (AlfaJsonReader reader = new AlfaJsonReader(file))
            {
                Unmarshall(reader);
            }
            return this._response;
        }

        private void Unmarshall(AlfaJsonReader reader)
        {
            // Move to the first token
            reader.Read();
            // The first Read places the reader on the root token; if that token is neither an
            // array nor an object, the response is returned with no names.
            if (reader.IsArrayStart) // Multiple Project Names
            {
                UnmarshallProjectNames(reader);
            }
            else if (reader.IsObjectStart) // Single Name
            {
                UnmarshallProjectName(reader);
            }
        }

        private void UnmarshallProjectNames(AlfaJsonReader reader)
        {
            // Taken on the array start, so the loop ends at the array's own closing token; each
            // object start inside it is one project.
            int depth = reader.Depth;

            // Iterate array.
            while (reader.Read() && (!reader.IsArrayEnd || reader.Depth != depth))
            {
                if (reader.IsObjectStart)
                {
                    UnmarshallProjectName(reader);
                }
            }
        }

        private void UnmarshallProjectName(AlfaJsonReader reader)
        {
            // The reader is on the project's opening token here, and the loop ends at its matching
            // closing token.
            var depth = reader.Depth;

            // Iterate Project attributes
            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != depth))
            {
                if (reader.IsProperty)
                {
                    string property = reader.Value.ToString().ToLowerInvariant();
                    switch (property)
                    {
                        case "name":
                            // Names are appended in file order; a project without a name property
                            // adds nothing.
                            _response.ProjectNames.Add(reader.ReadAsString());
                            break;
                        case "lead":
                            reader.Skip();
                            break;
                        case "projectcategory":
                            reader.Skip();
                            break;
                        case "avatarurls":
                            reader.Skip();
                            break;
                        case "components":
                            reader.Skip();
                            break;
                        case "issuetypes":
                            reader.Skip();
                            break;
                        case "versions":
                            reader.Skip();
                            break;
                        case "roles":
                            reader.Skip();
                            break;
                        default:
                            // Skip passes over the whole value, so a name property inside a nested
                            // object is never mistaken for the project's name.
                            reader.Skip();
                            break;
                    }
                }
            }
        }
    }
}
