/*
 * Streams an issue create-metadata JSON file into a GetIssueCreateMetaResponse. The top-level
 * object's projects array is walked, and each project object becomes a ProjectMeta holding its key
 * and one IssueTypeMeta per entry of its issuetypes array. The fields object of each issue type
 * goes to the shared JiraIssueMetaUnmarshaller with FieldMetaType.Create, and the list it returns
 * is stored on that issue type. Results collect in the _response field, which is replaced at the
 * start of each file-level call.
 */
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Data.Responses;
using Briritor.Extensions.JIRAIntegration.Interfaces;
using QuanoLix;
using Newtonsoft.Json;
using System;
using System.IO;

namespace Briritor.Extensions.JIRAIntegration.Data.Unmarshallers
{
    public class GetIssueCreateMetaUnmarshaller : IResponseUnmarshaller<GetIssueCreateMetaResponse>, IUnmarshaller<string, GetIssueCreateMetaResponse>
    {
        private GetIssueCreateMetaResponse _response;

        /// <summary>
        /// One helper instance serves every issue type in every file this object parses.
        /// </summary>
        private JiraIssueMetaUnmarshaller _issueMetaUnmarshaller = new JiraIssueMetaUnmarshaller();

        public GetIssueCreateMetaUnmarshaller()
        {
        }

        public GetIssueCreateMetaResponse Unmarshall(string filePath)
        {
            _response = new GetIssueCreateMetaResponse();

            using (StreamReader streamReader = new StreamReader(filePath))
            using (AlfaJsonReader alfaJsonReader = new AlfaJsonReader(streamReader))
                Unmarshall(alfaJsonReader);

            return _response;
        }

        void Unmarshall(AlfaJsonReader reader)
        {
            int initialDepth = reader.Depth;

            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != initialDepth))
            {
                if (reader.IsProperty)
                {
                    string responseProperty = reader.Value.ToString().ToLowerInvariant();
                    if (responseProperty.Equals("projects"))
                    {
                        UnmarshallProjectsMeta(reader);
                    }
                }
            }
        }

        void UnmarshallProjectsMeta(AlfaJsonReader reader)
        {
            int initialDepth = reader.Depth;
            // This single Read moves from the projects property name onto its value; its objects
            // are read only when that value is an array, so for any other value, such as null, no
            // project is added.
            reader.Read();
            if (reader.IsArrayStart)
            {
                // The depth compared here was taken while the reader was on the property name,
                // before the Read above.
                while (reader.Read() && (!reader.IsArrayEnd || reader.Depth != initialDepth))
                {
                    if (reader.IsObjectStart)
                    {
                        UnmarshallProjectIssueMeta(reader);
                    }
                }
            }
        }

        void UnmarshallProjectIssueMeta(AlfaJsonReader reader)
        {
            int initialDepth = reader.Depth;

            var projectMeta = new ProjectMeta();
            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != initialDepth))
            {
                if (reader.IsProperty)
                {
                    string property = reader.Value.ToString().ToLowerInvariant();
                    switch (property)
                    {
                        case "key":
                            projectMeta.ProjectKey = reader.ReadAsString();
                            continue;

                        case "avatarurls":
                            reader.Skip();
                            continue;

                        case "issuetypes":
                            // The ProjectMeta is passed down so its issue types are added to it
                            // directly rather than returned.
                            UnmarshallIssueTypesMeta(reader, projectMeta);
                            continue;

                        default:
                            reader.Skip();
                            continue;
                    }
                }
            }
            // The project is added only after its closing token, once all of its issue types are
            // attached.
            _response.CreateMeta.ProjectsMeta.Add(projectMeta);
        }

        void UnmarshallIssueTypesMeta(AlfaJsonReader reader, ProjectMeta projectMeta)
        {
            int initialDepth = reader.Depth;
            // Same pattern as for projects: step onto the value and read its elements only when it
            // is an array.
            reader.Read();

            if (reader.IsArrayStart)
            {
                while (reader.Read() && (!reader.IsArrayEnd || reader.Depth != initialDepth))
                {
                    if (reader.IsObjectStart)
                    {
                        UnmarshallIssueTypeMeta(reader, projectMeta);
                    }
                }
            }
        }

        void UnmarshallIssueTypeMeta(AlfaJsonReader reader, ProjectMeta pm)
        {
            int initialDepth = reader.Depth;

            var issueTypeMeta = new IssueTypeMeta();
            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != initialDepth))
            {
                if (reader.IsProperty)
                {
                    string property = reader.Value.ToString().ToLowerInvariant();
                    switch (property)
                    {
                        case "name":
                            issueTypeMeta.IssueTypeName = reader.ReadAsString();
                            continue;

                        case "fields":

                            // The helper receives the reader positioned on the fields property and
                            // advances it itself, and this loop resumes at whatever token it
                            // leaves the reader on.
                            var fieldsMeta = _issueMetaUnmarshaller.UnmarshallFieldsMeta(reader, FieldMetaType.Create);
                            issueTypeMeta.FieldsMeta = fieldsMeta;
                            
                            continue;

                        default:
                            reader.Skip();
                            continue;
                    }
                }
            }
            // An issue type whose JSON lacks a name is still added, with IssueTypeName unset.
            pm.IssueTypesMeta.Add(issueTypeMeta);
        }
    }
}
