/*
 * Turns one JSON version object into a ProjectVersion. The reader is expected on the object's
 * opening token, and Unmarshall reads until the closing token at that depth. It copies the id,
 * name, description, project id and user dates as strings and the archived, released and overdue
 * flags as booleans. Operations, remote links and any unrecognised property are skipped whole,
 * leaving the reader on the object's closing token for the caller.
 */
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Interfaces;
using QuanoLix;
using Newtonsoft.Json;

namespace Briritor.Extensions.JIRAIntegration.Data.Unmarshallers
{
    public class ProjectVersionUnmarshaller : IObjectUnmarshaller<ProjectVersion>
    {
        public ProjectVersion Unmarshall(AlfaJsonReader reader)
        {
            int depth = reader.Depth;
            ProjectVersion projectVersion = new ProjectVersion();

            // Iterate Project Versions
            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != depth))
            {
                if (reader.IsProperty)
                {
                    string property = reader.Value.ToString().ToLowerInvariant();
                    switch (property)
                    {
                        case "id":
                            projectVersion.Id = reader.ReadAsString();
                            break;
                        case "name":
                            projectVersion.Name = reader.ReadAsString();
                            break;
                        case "description":
                            projectVersion.Description = reader.ReadAsString();
                            break;
                        case "archived":
                            // The value is read as a boolean, so "archived":true sets Archived to
                            // true; released and overdue are handled the same way.
                            projectVersion.Archived = reader.ReadAsBoolean();
                            break;
                        case "released":
                            projectVersion.Released = reader.ReadAsBoolean();
                            break;
                        case "overdue":
                            projectVersion.Overdue = reader.ReadAsBoolean();
                            break;
                        case "userstartdate":
                            // Dates stay as the text found in the JSON; nothing here parses them,
                            // so their format is whatever the source supplied.
                            projectVersion.UserStartDate = reader.ReadAsString();
                            break;
                        case "userreleasedate":
                            projectVersion.UserReleaseDate = reader.ReadAsString();
                            break;
                        case "projectid":
                            projectVersion.ProjectId = reader.ReadAsString();
                            break;
                        case "operations":
                            // Skipped whole, so properties nested inside cannot be matched by the
                            // cases above.
                            reader.Skip();
                            break;
                        case "remotelinks":
                            reader.Skip();
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                }
            }
            return projectVersion;
        }
    }
}
