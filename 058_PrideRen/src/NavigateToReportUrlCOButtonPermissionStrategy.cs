/*
 * Permission strategy for report URL buttons with no extra rule: CheckAdditionalRules always
 * returns true, so this strategy never refuses the button.
 */
using QuanoLix;
using AlfaCore.ModelSource.ModelSourceServices;

using MibeNor;

namespace PrideRen;
public class NavigateToReportUrlCOButtonPermissionStrategy : ButtonPermissionStrategy
{
	public NavigateToReportUrlCOButtonPermissionStrategy(IUserSessionModelSourceAccessor ma)
	: base(ma)
	{ }

	public NavigateToReportUrlCOButtonPermissionStrategy(ButtonStrategyDependencies deps)
	: base(deps)
	{ }
	
	public override bool CheckAdditionalRules(ButtonFactoryContext context) => true;

	public override ButtonOperation OperationType => ButtonOperation.NavigateToReportUrl;
}
