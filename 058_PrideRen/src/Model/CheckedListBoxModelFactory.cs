/*
 * Builds a checked list box model for controls with the CheckBox style and hands every other style
 * to the generic list factory.
 */
using MibeNor.Model.Response;
using QuanoLix;
using PrideRen.NextGen;


namespace PrideRen.Model
{
    internal class CheckedListBoxModelFactory : SelectModelBaseFactory
    {
        GenericListModelFactory _glFactory;

        public CheckedListBoxModelFactory(Infrastructure.IAlfaPresentationManagerAccessor aPmAccessor, GenericListModelFactory glFactory) : base(aPmAccessor)
        {
            _glFactory = glFactory;
        }

        public override ResponseModelPart Create(AlfaControl aControl)
        {
            ResponseModelPart result = null;

            if (aControl.ControlDef.CheckBoxStyle == CheckBoxStyle.CheckBox)
            {
                var model = new CheckedListBoxModel();
                SetBaseControlProps(model, aControl);
                SetItemsFromDataSet(model, aControl);
                result = model;
            }
            else
            {
                // Without a generic list factory the result is null.
                result = _glFactory?.CreateFromCheckedListBox(aControl);
            }

            return result;
        }
    }
}
