/*
 * Declares a single call that returns issue field definitions as a list of JiraIssueField.
 */
using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Data.Requests;

namespace Briritor.Extensions.JIRAIntegration.Clients
{
    public interface IFieldsClient
    {
        List<JiraIssueField> GetFields(GetFieldsRequest request);
    }
}
