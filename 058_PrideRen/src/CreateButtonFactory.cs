/*
 * Configures the standard create button, and turns it into a workflow-create button when the class
 * settings name a workflow.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.ModelSource.ModelSourceServices;

namespace PrideRen;
public class CreateButtonFactory : ClassOperationButtonFactory
{

	public CreateButtonFactory( 
		IUserSessionModelSourceAccessor ma) 
		: base(ma)
	{ }


	protected override void SetButtonConfig(ButtonFactoryContext context, ButtonConfig buttonConfig)
	{
		buttonConfig.IsStandard = true;
		buttonConfig.EditAfterCreate = true;
		buttonConfig.ApplyTo = ClassOperSources.BothWSAndCO.ToString();
		buttonConfig.ApplyToClass = null;

		var settings = _alfaClassSettingsService.GetClassSettings(buttonConfig.ClassName);
		// Null settings or a blank Workflow keep the plain create operation; otherwise the
		// workflow template is looked up and attached as the tag, together with whether it can
		// start for a new object.
		if (!string.IsNullOrWhiteSpace(settings?.Workflow))
		{
			var wf = _workflowTemplateProviderService.GetWorkflowTemplate(settings.Workflow);
			buttonConfig.Operation = ButtonOperation.Workflow_Create;
			buttonConfig.Tag = new AlfaWorkflowInfo(wf, wf.CanStartForNewObject);
		}
	}

	public override ButtonOperation OperationType => ButtonOperation.Create;
}
