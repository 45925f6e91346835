/*
 * Gives ADIF operations a permission strategy that adds no rules of its own. Whether the button
 * shows is decided entirely by the shared checks in ButtonPermissionStrategy.IsAllowed.
 */
using QuanoLix;
using AlfaCore.ModelSource.ModelSourceServices;
using MibeNor;

namespace PrideRen
{
    public class ADIFCOButtonPermissionStrategy : ButtonPermissionStrategy
    {
        public ADIFCOButtonPermissionStrategy(IUserSessionModelSourceAccessor ma) : base(ma)
        {
        }

        public ADIFCOButtonPermissionStrategy(ButtonStrategyDependencies deps) : base(deps)
        {
        }

        /// <summary>
        /// Because this always returns true, it can never hide a button that the base checks have
        /// allowed.
        /// </summary>
        public override bool CheckAdditionalRules(ButtonFactoryContext context)
        {                     
            return true;
        }

        public override ButtonOperation OperationType => ButtonOperation.ADIF_Operation;

    }
}
