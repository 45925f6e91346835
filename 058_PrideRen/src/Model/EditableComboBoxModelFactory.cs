/*
 * Builds an editable combo box model by applying the base control properties and then filling its
 * items from the control's data set through the select-model base factory.
 */
using AlfaCore;
using PrideRen.Infrastructure;
using MibeNor.Model.Response;

namespace PrideRen.Model
{
    internal class EditableComboBoxModelFactory : SelectModelBaseFactory
    {
        public EditableComboBoxModelFactory(IAlfaPresentationManagerAccessor aPmAccessor) : base(aPmAccessor)
        {
        }

        public override ResponseModelPart Create(AlfaControl aControl)
        {
            EditableComboBoxModel model = new EditableComboBoxModel();
            SetBaseControlProps(model, aControl);
            SetItemsFromDataSet(model, aControl);
            return model;
        }
    }
}
