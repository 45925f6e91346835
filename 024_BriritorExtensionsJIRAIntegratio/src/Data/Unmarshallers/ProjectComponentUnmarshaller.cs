/*
 * Turns one JSON project-component object into a ProjectComponent. Unmarshall reads its flat
 * string properties and passes the reader to UnmarshallLead for the nested lead object, which
 * writes the lead's key and account id straight onto the same component. Every other property,
 * including the assignee objects, is skipped whole, so the loop never mistakes their inner
 * properties for the component's own.
 */
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Interfaces;
using QuanoLix;
using Newtonsoft.Json;

namespace Briritor.Extensions.JIRAIntegration.Data.Unmarshallers
{
    public class ProjectComponentUnmarshaller : IObjectUnmarshaller<ProjectComponent>
    {
        public ProjectComponent Unmarshall(AlfaJsonReader reader)
        {
            // The reader is expected on the component's opening token; the loop ends at the
            // matching closing token at this depth.
            int depth = reader.Depth;
            ProjectComponent projectComponent = new ProjectComponent();

            // Iterate Project Components
            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != depth))
            {
                if (reader.IsProperty)
                {
                    // Lowercasing lets "projectId" match the "projectid" case.
                    string property = reader.Value.ToString().ToLowerInvariant();
                    switch (property)
                    {
                        case "id":
                            projectComponent.Id = reader.ReadAsString();
                            break;
                        case "description":
                            projectComponent.Description = reader.ReadAsString();
                            break;
                        case "name":
                            projectComponent.Name = reader.ReadAsString();
                            break;
                        case "projectid":
                            projectComponent.ProjectId = reader.ReadAsString();
                            break;
                        case "lead":
                            // Returns with the reader on the lead object's closing token, so the
                            // outer loop resumes with the component's next property.
                            UnmarshallLead(reader, projectComponent);
                            break;
                        case "assignee":
                            reader.Skip();
                            break;
                        case "realassignee":
                            reader.Skip();
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                }
            }
            return projectComponent;
        }

        private void UnmarshallLead(AlfaJsonReader reader, ProjectComponent pc)
        {
            // Depth is taken on the "lead" property name; avatar and other members are skipped
            // whole so nothing inside them can overwrite Lead or LeadAccountId. For
            // {"key":"k1","accountId":"a1"}, Lead becomes "k1" and LeadAccountId becomes "a1".
            int depth = reader.Depth;

            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != depth))
            {
                if (reader.IsProperty)
                {
                    string property = reader.Value.ToString().ToLowerInvariant();
                    switch (property)
                    {
                        case "key":
                            pc.Lead = reader.ReadAsString();
                            break;
                        case "accountid":
                            pc.LeadAccountId = reader.ReadAsString();
                            break;
                        case "avatarurls":
                            reader.Skip();
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                }
            }
        }
    }
}
