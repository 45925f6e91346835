using MibeNor.Model.Response;

namespace PrideRen.Model
{
    internal class RadioButtonGroupModelFactory : SelectModelBaseFactory
    {
        public RadioButtonGroupModelFactory(Infrastructure.IAlfaPresentationManagerAccessor aPmAccessor) : base(aPmAccessor)
        {
        }

        /// <summary>
        /// One radio button per row of the control's data set, as the other selection controls.
        /// </summary>
        public override ResponseModelPart Create(AlfaControl aControl)
        {
            var model = new RadioButtonGroupModel();
            SetBaseControlProps(model, aControl);
            SetItemsFromDataSet(model, aControl);
            return model;
        }
    }
}
