/*
 * Permission strategy for CreateAndAddRelation buttons, built from the session model source or
 * from ButtonStrategyDependencies.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore.ModelSource.ModelSourceServices;

namespace PrideRen
{
    public class CreateAndAddCOButtonPermissionStrategy : ButtonPermissionStrategy
    {
        public CreateAndAddCOButtonPermissionStrategy(IUserSessionModelSourceAccessor ma) : base(ma)
        {
        }
        public CreateAndAddCOButtonPermissionStrategy(ButtonStrategyDependencies deps) : base(deps)
        {
        }
        /// <summary>
        /// Refuses the button unless the operation declares a target class, a relation class and a
        /// relation property; one missing value is enough to reject it.
        /// </summary>
        public override bool CheckAdditionalRules(ButtonFactoryContext context)
        {
            if (context.ClassOperation.TargetClass.IsEmptyOrNull() ||
                    context.ClassOperation.RelationClass.IsEmptyOrNull() ||
                    context.ClassOperation.RelationProp.IsEmptyOrNull())
            {
                return false;
            }
            return true;
        }

        public override ButtonOperation OperationType => ButtonOperation.CreateAndAddRelation;
    }
}
