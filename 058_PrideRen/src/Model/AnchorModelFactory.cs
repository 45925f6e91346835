/*
 * Builds an AnchorModel for a control through the shared link-control setup of
 * AppLinkControlModelFactory.
 */
using MibeNor.Model.Response;

namespace PrideRen.Model
{
    internal class AnchorModelFactory : AppLinkControlModelFactory
    {
        public AnchorModelFactory(Infrastructure.IAlfaPresentationManagerAccessor aPmAccessor) : base(aPmAccessor)
        {
        }

        public override ResponseModelPart Create(AlfaControl aControl)
        {
            var model = new AnchorModel();
            SetLinkControlProps(model, aControl);
            return model;
        }
    }


}
