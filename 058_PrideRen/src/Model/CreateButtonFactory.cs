/*
 * Configures standard create buttons that apply to both sources and open the new object for
 * editing. When the target class has a workflow configured, the button turns into a
 * workflow-create button instead.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;

namespace PrideRen.Model
{
    public class CreateButtonFactory : ClassOperationButtonFactory
    {
        public CreateButtonFactory(AlfaModelSource ms, string fullClassName, AlfaReference baseReference,
                                   AlfaReference cntxReference, string currentObject, string stereotype, string className) :
            base(ms, fullClassName, baseReference, cntxReference, currentObject, stereotype, className) { }

        protected override void SetButtonConfig(ButtonConfig buttonConfig, ClassOperation classOperation)
        {
            buttonConfig.IsStandard = true;
            buttonConfig.EditAfterCreate = true;
            buttonConfig.ApplyTo = ClassOperSources.Both.ToString();
            buttonConfig.ApplyToClass = null;

            // ClassName here is the value GetOperationApplyProperties returned, so the workflow
            // lookup depends on that class resolution. The tag is replaced by the template
            // together with its new-object start flag.
            AlfaClassSettings settings = _ms.Solution.GetClassSettings(buttonConfig.ClassName);
            if (!string.IsNullOrWhiteSpace(settings.Workflow))
            {
                AlfaWorkflowTemplate workflow = _ms.WorkflowManager.GetWorkflowTemplate(settings.Workflow);
                buttonConfig.Operation = ButtonOperation.Workflow_Create;
                buttonConfig.Tag = new AlfaWorkflowInfo(workflow, workflow.CanStartForNewObject);
            }
        }
    }
}
