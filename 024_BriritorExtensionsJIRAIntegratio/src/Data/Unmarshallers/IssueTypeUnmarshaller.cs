/*
 * Turns one JSON issue-type object, read from a reader placed on its opening token, into an
 * IssueType holding its id and name, skipping every other property together with its value.
 */
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Interfaces;
using QuanoLix;
using Newtonsoft.Json;

namespace Briritor.Extensions.JIRAIntegration.Data.Unmarshallers
{
    public class IssueTypeUnmarshaller : IObjectUnmarshaller<IssueType>
    {
        public IssueType Unmarshall(AlfaJsonReader reader)
        {
            // The loop ends at the object end at this starting depth, so the caller's reader is
            // left on this object's closing token.
            int depth = reader.Depth;
            IssueType issueType = new IssueType();

            // Iterate Issue Types
            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != depth))
            {
                if (reader.IsProperty)
                {
                    string property = reader.Value.ToString().ToLowerInvariant();
                    switch (property)
                    {
                        case "id":
                            issueType.Id = reader.ReadAsString();
                            break;
                        case "name":
                            // Only a name directly inside this object is taken; otherwise the loop
                            // moves on without reading the value.
                            if (reader.Depth != depth + 1)
                                continue;
                            issueType.Name = reader.ReadAsString();
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                }
            }
            return issueType;
        }
    }
}
