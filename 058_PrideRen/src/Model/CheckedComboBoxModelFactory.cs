/*
 * Builds a CheckedComboBoxModel whose items come from the control's data set, with a translated
 * "No data to display" text.
 */
using MibeNor.Model.Response;

namespace PrideRen.Model
{
    internal class CheckedComboBoxModelFactory : SelectModelBaseFactory
    {
        public CheckedComboBoxModelFactory(Infrastructure.IAlfaPresentationManagerAccessor aPmAccessor) : base(aPmAccessor)
        {
        }

        public override ResponseModelPart Create(AlfaControl aControl)
        {
            var model = new CheckedComboBoxModel();
            SetBaseControlProps(model, aControl);
            SetItemsFromDataSet(model, aControl);
            model.NoDataText = AlfaCore.Tr.Translate("No data to display");

            return model;
        }
    }
}
