/*
 * Returns issue field definitions as two lists, one for custom fields and one for standard fields,
 * neither taking arguments.
 */
using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.Data.Models;

namespace Briritor.Extensions.JIRAIntegration.Managers
{
    public interface IFieldManager
    {
        List<JiraIssueField> GetCustomFields();

        List<JiraIssueField> GetStandardFields();
    }
}
