/*
 * Pairs each GetFields request with a fresh GetFieldsUnmarshaller and runs both through the
 * inherited ExecuteRequest, passing the HTTP helper and temp directory unchanged to the JiraClient
 * base.
 */
using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.Common;
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Data.Requests;
using Briritor.Extensions.JIRAIntegration.Data.Unmarshallers;

namespace Briritor.Extensions.JIRAIntegration.Clients
{
    /// <summary>
    /// Reads the fields the tracker knows and hands back the list alone.
    /// </summary>
    public class FieldsClient : JiraClient, IFieldsClient
    {
        public FieldsClient(IHttpHelper httpHelper, string tempDir) : base(httpHelper, tempDir) { }

        public List<JiraIssueField> GetFields(GetFieldsRequest request)
        {
            var unmarshaller = new GetFieldsUnmarshaller();
            // A null result from ExecuteRequest would throw NullReferenceException here rather
            // than reach the caller.
            return ExecuteRequest(request, unmarshaller).Fields;
        }
    }
}
