/*
 * Builds the response part for a control with nothing to show: it creates a
 * NoDataPresentationControlModel carrying the no-data text of the control's view, lets the base
 * factory fill the shared presentation-object properties, and returns the model.
 */
namespace PrideRen.NextGen.PresentationModelFactories
{
#nullable enable
    using System.Linq.Expressions;
    using AlfaCore;
    using PrideRen.Infrastructure;
    using PrideRen.Model;
    using MibeNor.Model;
    using MibeNor.Model.Response;

    public class NoDataPresentationObjectFactory : AlfaPresObjectModelFactory
    {
        public NoDataPresentationObjectFactory(IAlfaPresentationManagerAccessor aPmAccessor, PresentationObjectToolbarModelFactory toolbarFactory, PresentationObjectCaptionbarModelFactory captionbarFactory)
        : base(aPmAccessor, toolbarFactory, captionbarFactory)
        {
        }

        public override ResponseModelPart Create(AlfaControl aControl)
        {
            var presObjModel = new NoDataPresentationControlModel()
            {
                NoDataText = AlfaView.GetNoDataToDisplayText(aControl.View),
            };
            // Applied after the model is built, so the base factory's common setup works on the
            // finished object.
            this.SetCommonPresentationObjectProperties(presObjModel, aControl);

            return presObjModel;
        }
    }
}
#nullable restore
