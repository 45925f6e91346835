using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace TelbeVo
{
    /// <summary>
    /// Base of the input controls of a view (edits, comboboxes, check boxes, buttons...): a
    /// GenericControl that knows the AlfaControl of the model it renders.
    /// </summary>
    public class ViewControl : GenericControl
    {
        protected AlfaControl alfaControl = null;

        public ViewControl(IContentProvider anOwner, AlfaControl aControl, string aTagName)
            : base(anOwner, aTagName)
        {
            alfaControl = aControl;
        }

        /// <summary>
        /// True when the control is an editor inside a dataset control; it then renders in its
        /// compact form.
        /// </summary>
        public bool DsControl { get; set; }
    }
}
