using PrideRen.Infrastructure;
using PrideRen.NextGen.PresentationModelFactories;
using MibeNor.Model.Response;

namespace PrideRen.Model
{
    /// <summary>
    /// Fallback factory for presentation objects with no client implementation; it passes the
    /// control type, subtype and presentation object type on so the client can show a placeholder.
    /// </summary>
    internal class PresentationNotImplementedModelFactory : AlfaPresObjectModelFactory
    {
        public PresentationNotImplementedModelFactory(IAlfaPresentationManagerAccessor aPmAccessor, PresentationObjectToolbarModelFactory toolbarFactory,
            PresentationObjectCaptionbarModelFactory captionbarFactory) : base(aPmAccessor, toolbarFactory, captionbarFactory)
        {
        }

        public override ResponseModelPart Create(AlfaControl aControl)
        {
            var model = new PresentationNotImplementedModel()
            {
                ControlType = aControl.Type,
                ControlSubtype = aControl.SubType,
                PresentationType = aControl.PresentationObject?.GetType().Name
            };
            SetCommonPresentationObjectProperties(model, aControl);
            return model;
        }
    }
}
