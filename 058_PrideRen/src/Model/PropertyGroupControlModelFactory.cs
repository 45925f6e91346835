using PrideRen.Infrastructure;
using MibeNor.Model.Response;

namespace PrideRen.Model
{
    internal class PropertyGroupControlModelFactory : ContainerControlModelFactory
    {
        public PropertyGroupControlModelFactory(IAlfaPresentationManagerAccessor aPmAccessor, ChildControlsFactory childControlsFactory) : base(aPmAccessor, childControlsFactory)
        {
        }

        /// <summary>
        /// A group box of SubType "Attributes": a container whose children are the property
        /// controls, built like the group box (inferred from AlfaControlModelFactoryCreator).
        /// </summary>
        public override ResponseModelPart Create(AlfaControl aControl)
        {
            var model = new PropertyGroupControlModel();
            SetBaseControlProps(model, aControl);
            CreateChildControls(model, aControl);
            return model;
        }
    }
}
