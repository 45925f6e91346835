/*
 * Button factory for CreateAndAddRelation operations: it marks the button standard, sets
 * EditAfterCreate and clears the source class computed by the base factory.
 */
using QuanoLix;
using AlfaCore.ModelSource.ModelSourceServices;

namespace PrideRen
{
    public class CreateAndAddButtonFactory : ClassOperationButtonFactory
    {

        public CreateAndAddButtonFactory(IUserSessionModelSourceAccessor ma) : base(ma)
        {
        }

        protected override void SetButtonConfig(ButtonFactoryContext context, ButtonConfig buttonConfig)
        {
            buttonConfig.IsStandard = true;
            buttonConfig.EditAfterCreate = true;
            buttonConfig.ApplyToClass = null;
        }
        public override ButtonOperation OperationType => ButtonOperation.CreateAndAddRelation;
    }

}
