using System;

using QuanoLix;
using AlfaCore;

namespace BellaTra
{
    //-------------------------------------------------------------------
    /// <summary>
    /// Icon editor of the property grid limited to one icon kind (small icons unless a subclass
    /// sets iconType in its constructor); the gallery combo box is hidden.
    /// </summary>
    public class AlfaPropGridSelectIconEditor : AlfaPropGridIconSelector
    {
        protected AlfaIconType iconType = AlfaIconType.Small;

        //-------------------------------------------------------------------
        public AlfaPropGridSelectIconEditor(AlfaModelSource aMS) : base(aMS)
        {}

        //-------------------------------------------------------------------
        protected override void OnLoad(EventArgs e)
        {
            this.GalleriesComboBoxConrol.Items.Clear();
            this.GalleriesComboBoxConrol.Items.Add(iconType);
            this.GalleriesComboBoxConrol.SelectedIndex = 0;
            this.GalleriesComboBoxConrol.Visible = false;

            base.OnLoad(e);
        }
    }
}
