/*
 * Configures a workflow-start button from the workflow template named by the operation's view, but
 * only when that template can start for the current class.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.ModelSource.ModelSourceServices;


namespace PrideRen;
public class WorkflowCreateButtonFactory : ClassOperationButtonFactory
{
	public WorkflowCreateButtonFactory(
		IUserSessionModelSourceAccessor ma) : base(ma)
	{ }

	protected override void SetButtonConfig(ButtonFactoryContext context, ButtonConfig buttonConfig)
	{
		var wf = _workflowTemplateProviderService.GetWorkflowTemplate(context.ClassOperation.View); 

		// Matches either as an existing-object start on StartBaseClass or as a new-object start on
		// SourceBaseClass, comparing both full and short class names; if neither matches, the
		// config is left unchanged.
		if (
			(wf.CanStartForExistingObject 
				&& (wf.StartBaseClass.Equals(context.FullClassName) || wf.StartBaseClass.Equals(context.ClassName)))
			|| (wf.CanStartForNewObject 
				&& (wf.SourceBaseClass.Equals(context.FullClassName) || wf.SourceBaseClass.Equals(context.ClassName))))
		{
			var tag = new AlfaWorkflowInfo(wf, wf.CanStartForNewObject)
			{
				ClassOperation = context.ClassOperation
			};
			// When both start modes are allowed, the existing-object caption wins, while the tag
			// still records new-object support as true.
			var caption = wf.CanStartForExistingObject
				? Tr.TranslateMM(wf.CaptionForExistingObject)
				: Tr.TranslateMM(wf.CaptionForNewObject);

			// The button id is the SQL string form of the template reference.
			buttonConfig.Id = wf.Reference.ToSqlString();
			buttonConfig.Picture = "Workflow";
			buttonConfig.Caption = caption; // заголовок процесса, а не операции!
			buttonConfig.DisableInShowMode = false;
			buttonConfig.ApplyTo = ClassOperSources.Both.ToString();
			buttonConfig.Location = buttonConfig.Location == ButtonLocation.NoPreference ? ButtonLocation.MainToolbar : buttonConfig.Location;
			buttonConfig.ApplyToClass = null;
			buttonConfig.Tag = tag;

		}
	}

	public override ButtonOperation OperationType => ButtonOperation.Workflow_Create;
}
