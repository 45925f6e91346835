/*
 * Permission rules for workflow-create buttons, checked against the workflow template named by the
 * operation's view.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.ModelSource.ModelSourceServices;

namespace PrideRen;
public class WorkflowCreateCOButtonPermissionStrategy : ButtonPermissionStrategy
{
	public WorkflowCreateCOButtonPermissionStrategy(
		IUserSessionModelSourceAccessor ma)
	: base(ma)
	{ }

	public WorkflowCreateCOButtonPermissionStrategy(ButtonStrategyDependencies deps)
	: base(deps)
	{ }
	
	public override bool CheckAdditionalRules(ButtonFactoryContext context)
	{
		// A missing template or a workspace mismatch refuses the button before any rights check
		// runs.
		var wf = _workflowTemplateProviderService.GetWorkflowTemplate(context.ClassOperation.View);
		if(wf == null)
			return false;
		//Все WF должны использовать Workspace, в которых доступен сам бизнес-процесс.
		if(!_workSpaceValidatorService.IsMatchWorkspaces(wf, ""))
			return false;
		// Without a rights validator hasRestrictedRight stays false, so a template whose
		// ObjectPermission is anything but UseGeneralPermissions is refused.
		var hasRestrictedRight = false;
		if(_rightsValidatorService != null)
		{
			hasRestrictedRight = _rightsValidatorService.HasEditRights(context.BaseReference);
		}
		// Edit rights on the base reference let a template with its own permission setting pass
		// this step; with general permissions it passes either way.
		if(!hasRestrictedRight && wf.ObjectPermission != AlfaCore.AlfaWorkflowTemplate.Permissions.UseGeneralPermissions)
			return false;
		if(wf.CanStartForExistingObject 
			&& (wf.StartBaseClass.Equals(context.FullClassName) || wf.StartBaseClass.Equals(context.ClassName)))
		{
		}
		else if(wf.CanStartForNewObject 
			&& (wf.SourceBaseClass.Equals(context.FullClassName) || wf.SourceBaseClass.Equals(context.ClassName)))
		{
		}
		else
		{
			return false;
		}
		return false;
	}

	public override ButtonOperation OperationType => ButtonOperation.Workflow_Create;
}
