/*
 * Builds combo box models, either with items taken from the control's data set or with a list
 * supplied by the caller.
 */
using System.Collections.Generic;
using System.Linq;
using PrideRen.NextGen;
using MibeNor.Model.Response;

namespace PrideRen.Model
{
    internal class ComboBoxModelFactory : SelectModelBaseFactory
    {
        public ComboBoxModelFactory(Infrastructure.IAlfaPresentationManagerAccessor aPmAccessor) : base(aPmAccessor)
        {
        }

        public override ResponseModelPart Create(AlfaControl aControl)
        {
            var comboBoxModel = new ComboBoxModel();
            SetBaseControlProps(comboBoxModel, aControl);
            SetItemsFromDataSet(comboBoxModel, aControl);
            return comboBoxModel;
        }

        /// <summary>
        /// A null item list leaves Items at the model's default; otherwise the items are copied
        /// into an array.
        /// </summary>
        public ComboBoxModel Create(AlfaControl control, IEnumerable<SelectItemModel> items)
        {
            var comboBoxModel = new ComboBoxModel();
            SetBaseControlProps(comboBoxModel, control);
            if (items is not null)
                comboBoxModel.Items = items.ToArray();
            return comboBoxModel;
        }
    }
}
