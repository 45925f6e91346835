/*
 * Adds one rule to the delete permission check: the button is refused when the current object
 * equals the string "ContentArea", and allowed otherwise.
 */
using System;
using Microsoft.Extensions.Logging;
using QuanoLix;
using AlfaCore.ModelSource.ModelSourceServices;

namespace PrideRen;
internal class DeleteCOButtonPermissionStrategy : ButtonPermissionStrategy
{
    public DeleteCOButtonPermissionStrategy(IUserSessionModelSourceAccessor ma)
	: base(ma)
	{
	}

	public DeleteCOButtonPermissionStrategy(ButtonStrategyDependencies deps)
	: base(deps)
	{
	}
	
	public override bool CheckAdditionalRules(ButtonFactoryContext context)
	{
		if(context.CurrentObject.Equals("ContentArea"))
			return false;
		return true;
	}

	public override ButtonOperation OperationType => ButtonOperation.Delete;
}
