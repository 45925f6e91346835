/*
 * Event data for view designer events. It carries read-only view and control definitions, a
 * changed flag that handlers may set, and a free-form string argument that starts empty.
 */
using System;

namespace AlfaDesign
{
    public class AlfaDesignViewEventArgs : EventArgs
    {
        private QuanoLix.AlfaViewDef viewDef;
        private QuanoLix.AlfaControlDef controlDef;
        private bool bChanged;
        private string arg = "";

        /// <summary>
        /// Leaves the changed flag false.
        /// </summary>
        public AlfaDesignViewEventArgs(QuanoLix.AlfaViewDef aViewDef, QuanoLix.AlfaControlDef aControlDef)
        {
            viewDef = aViewDef;
            controlDef = aControlDef;
        }

        public AlfaDesignViewEventArgs(QuanoLix.AlfaViewDef aViewDef, QuanoLix.AlfaControlDef aControlDef, bool hasChanged)
        {
            viewDef = aViewDef;
            controlDef = aControlDef;
            bChanged = hasChanged;
        }

        public QuanoLix.AlfaViewDef ViewDef
        {
            get { return viewDef; }
        }

        public QuanoLix.AlfaControlDef ControlDef
        {
            get { return controlDef; }
        }

        public bool IsChanged
        {
            get { return bChanged; }
            set { bChanged = value; }
        }

        public string Arg
        {
            get { return arg; }
            set { arg = value; }
        }
    }

}
