/*
 * Permission strategy for navigate buttons that adds no rule of its own: CheckAdditionalRules
 * always returns true, so it never refuses the button by itself.
 */
using QuanoLix;
using AlfaCore.ModelSource.ModelSourceServices;

using MibeNor;

namespace PrideRen;
public class NavigateCOButtonPermissionStrategy : ButtonPermissionStrategy
{
	public NavigateCOButtonPermissionStrategy(IUserSessionModelSourceAccessor ma)
	: base(ma)
	{ }

	public NavigateCOButtonPermissionStrategy(ButtonStrategyDependencies deps)
	: base(deps)
	{ }
	
	public override bool CheckAdditionalRules(ButtonFactoryContext context) => true;

	public override ButtonOperation OperationType => ButtonOperation.Navigate;
}
