/*
 * Gives AEMF trigger-event operations a permission strategy with no extra rules, so only the
 * shared checks in IsAllowed apply.
 */
using QuanoLix;
using AlfaCore.ModelSource.ModelSourceServices;
using MibeNor;

namespace PrideRen
{
    public class AEMFCOButtonPermissionStrategy : ButtonPermissionStrategy
    {
        public AEMFCOButtonPermissionStrategy(IUserSessionModelSourceAccessor ma) : base(ma)
        {
        }

        public AEMFCOButtonPermissionStrategy(ButtonStrategyDependencies deps) : base(deps)
        {
        }
        /// <summary>
        /// Returning true leaves the result of the base visibility checks unchanged.
        /// </summary>
        public override bool CheckAdditionalRules(ButtonFactoryContext context)
        {
            return true;
        }

        public override ButtonOperation OperationType => ButtonOperation.AEMF_TriggerEvent;

    }

}
