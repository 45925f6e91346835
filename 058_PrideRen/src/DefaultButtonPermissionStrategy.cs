using QuanoLix;
using AlfaCore.ModelSource.ModelSourceServices;

namespace PrideRen;
/// <summary>
/// Стратегия для проверки структурных прав пользователя на выполнение операции. Используется если назначена операция,
/// но не определена конкретная стратегия.
/// </summary>
public class DefaultButtonPermissionStrategy : ButtonPermissionStrategy
{
	public DefaultButtonPermissionStrategy(IUserSessionModelSourceAccessor ma)
	: base(ma)
	{
	}

	public DefaultButtonPermissionStrategy(ButtonStrategyDependencies deps)
	: base(deps)
	{
	}

	/// <summary>
	/// This strategy adds no rule of its own, so only the base strategy's checks decide whether the
	/// button is shown.
	/// </summary>
	public override bool CheckAdditionalRules(ButtonFactoryContext context) => true;

	public override ButtonOperation OperationType => ButtonOperation.None;
}
