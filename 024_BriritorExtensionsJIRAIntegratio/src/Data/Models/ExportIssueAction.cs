/*
 * Names the three actions for exporting an issue: create, update and transition.
 */
namespace Briritor.Extensions.JIRAIntegration.Data.Models
{
    public enum ExportIssueAction
    {
        Create = 0,
        Update = 1,
        Transition = 2
    }
}
