/*
 * Produces a placeholder model for a control that has no dedicated factory, carrying the control's
 * type and subtype plus the common base properties.
 */
using PrideRen.Infrastructure;
using MibeNor.Model.Response;

namespace PrideRen.Model
{
    internal class NotImplementedModelFactory : AlfaControlModelFactoryBase
    {
        public NotImplementedModelFactory(IAlfaPresentationManagerAccessor aPmAccessor) : base(aPmAccessor)
        {
        }

        public override ResponseModelPart Create(AlfaControl aControl)
        {
            var model = new NotImplementedModel()
            {
                ControlType = aControl.Type,
                ControlSubtype = aControl.SubType
            };
            SetBaseControlProps(model, aControl);

            return model;
        }
    }
}
