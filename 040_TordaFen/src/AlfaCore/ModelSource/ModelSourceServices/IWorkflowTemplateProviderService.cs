/*
 * Returns the workflow template with the given name.
 */
namespace AlfaCore.ModelSource.ModelSourceServices
{
    public interface IWorkflowTemplateProviderService
    {
        AlfaWorkflowTemplate GetWorkflowTemplate(string wfName);
    }
}
