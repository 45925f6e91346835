using MibeNor.Model.Response;

namespace PrideRen.Model
{
    internal class ListBoxModelFactory : SelectModelBaseFactory
    {
        public ListBoxModelFactory(Infrastructure.IAlfaPresentationManagerAccessor aPmAccessor) : base(aPmAccessor)
        {
        }

        /// <summary>
        /// Items come from the control's data set; the selection mode is "multiple" when the
        /// control definition allows MultiSelect, otherwise "single" (inferred from ListBoxModel).
        /// </summary>
        public override ResponseModelPart Create(AlfaControl aControl)
        {
            var model = new ListBoxModel();
            SetBaseControlProps(model, aControl);
            SetItemsFromDataSet(model, aControl);
            model.SelectionMode = aControl.ControlDef.MultiSelect ? "multiple" : "single";
            return model;
        }
    }
}
