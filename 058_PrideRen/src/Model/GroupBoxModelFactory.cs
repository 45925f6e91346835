using PrideRen.Infrastructure;
using MibeNor.Model.Response;

namespace PrideRen.Model
{
    internal class GroupBoxModelFactory : ContainerControlModelFactory
    {
        public GroupBoxModelFactory(IAlfaPresentationManagerAccessor aPmAccessor, ChildControlsFactory childControlsFactory) : base(aPmAccessor, childControlsFactory)
        {
        }

        /// <summary>
        /// A group box is a captioned container: the common properties, then its child controls.
        /// </summary>
        public override ResponseModelPart Create(AlfaControl aControl)
        {
            var model = new GroupBoxModel();
            SetBaseControlProps(model, aControl);
            CreateChildControls(model, aControl);
            return model;
        }
    }
}
