/*
 * Adds one rule to the detach permission check: the button is refused when the current object
 * equals "ContentArea", and allowed otherwise.
 */
using AlfaCore;
using AlfaCore.ModelSource.ModelSourceServices;

using QuanoLix;

namespace PrideRen;
public class DetachCOButtonPermissionStrategy : ButtonPermissionStrategy
{
	public DetachCOButtonPermissionStrategy(IUserSessionModelSourceAccessor ma)
	: base(ma)
	{ }

	public DetachCOButtonPermissionStrategy(ButtonStrategyDependencies deps)
	:base(deps)
	{ }
	public override bool CheckAdditionalRules(ButtonFactoryContext context)
	{
		if(context.CurrentObject.Equals("ContentArea"))
			return false;
		return true;
	}

	public override ButtonOperation OperationType => ButtonOperation.Detach;
}
