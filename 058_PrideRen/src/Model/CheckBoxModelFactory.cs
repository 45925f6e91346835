/*
 * Builds a CheckBoxModel from the control's data and definition.
 */
using MibeNor.Model.Response;
using System;

namespace PrideRen.Model
{
    internal class CheckBoxModelFactory : AlfaControlModelFactoryBase
    {
        public CheckBoxModelFactory(Infrastructure.IAlfaPresentationManagerAccessor aPmAccessor) : base(aPmAccessor)
        {
        }

        public override ResponseModelPart Create(AlfaControl aControl)
        {
            var model = new CheckBoxModel();
            SetBaseControlProps(model, aControl);
            // Only data equal to "True", ignoring case, checks the box; any other value, such as
            // "1", leaves it unchecked.
            model.Checked = aControl.Data.Equals("True", StringComparison.InvariantCultureIgnoreCase);
            model.DisableSwitchOnOffTexts = aControl.ControlDef.DisableSwitchOnOffTexts;
            model.Style = aControl.ControlDef.CheckBoxStyle.ToString();
            return model;
        }
    }
}
