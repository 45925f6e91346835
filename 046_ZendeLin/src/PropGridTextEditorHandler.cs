/*
 * Runs a text editor dialog in one of two modes. Opened from the property grid, it edits the
 * current property value and writes it back converted to that value's type. Otherwise it edits a
 * DlgData object that the activator keeps in its globals under DlgData.GlobalsTag, which supplies
 * the caption and receives the edited text. OnEnterView chooses the mode and keeps the grid, and
 * the other handlers tell the modes apart by whether grid is null. A non-editable property
 * disables the control and blocks write-back.
 */
using System;
using AlfaCore;
using PrideRen;
using QuanoLix;

namespace ZendeLin
{
    [AlfaClass("EditorHandler")]
    public class PropGridTextEditorHandler : AlfaExecutable
    {
        /// <summary>
        /// Carries the caption and text of a dialog opened outside the property grid. OnExitView
        /// writes the edited text back into this same object in the activator's globals.
        /// </summary>
        public class DlgData
        {
            /// <summary>
            /// Key in the activator's globals under which the DlgData instance is looked up.
            /// </summary>
            public const string GlobalsTag = "_showText";

            private string capt = "";
            private string text = "Text";

            public DlgData(string aCaption, string aText)
            {
                capt = aCaption;
                text = aText;
            }
            public string Caption
            {
                set { capt = value; }
                get { return capt; }
            }
            public string Text
            {
                set { text = value; }
                get { return text; }
            }
        }
        /// <summary>
        /// Set only in grid mode; null makes the later handlers use the DlgData in the globals
        /// instead.
        /// </summary>
        private AlfaPresentationPropertyGrid grid;
        /// <summary>
        /// True when the edited property is not editable. It stays false in DlgData mode, so a
        /// confirmed dialog always stores its text there.
        /// </summary>
        bool bReadOnly;
        public PropGridTextEditorHandler()
        { }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                if (aView.Activator is AlfaPresentationPropertyGrid)
                {
                    grid = aView.Activator as AlfaPresentationPropertyGrid;
                    if (grid == null)
                        throw new AlfaSolutionException(Tr.Translate("Property grid not specified."));
                    // Read-only state comes from the property descriptor and later disables the
                    // control and blocks saving.
                    bReadOnly = !grid.CurrentEditedProperty.IsEditable;
                }
                else
                {
                    DlgData del = aView.Activator.Globals[DlgData.GlobalsTag] as DlgData;
                    // The dialog caption comes from the DlgData; grid mode leaves the caption
                    // unchanged.
                    aView.Caption = del.Caption;
                }
            }
            catch (Exception ex)
            { 
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetControlData(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (grid != null)
                {
                    // The current value is shown as text whatever its type; OnExitView converts it
                    // back.
                    aCtrl.Data = grid.CurrentEditedValue.ToString();
                    aCtrl.Enabled = !bReadOnly;
                }
                else
                {
                    DlgData del = aView.Activator.Globals[DlgData.GlobalsTag] as DlgData;
                    aCtrl.Data = del.Text;
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            if (bRes)
            {
                // A read-only property is never written, even when the dialog is confirmed.
                if (!bReadOnly)
                {
                    try
                    {
                        // Only a control named "edtText" supplies the result; if it is missing,
                        // nothing is saved.
                        IAlfaControl ctrl = aView.FindControl("edtText");
                        if (ctrl != null)
                        {
                            if (grid != null)
                            {
                                AlfaObjDescriptor baseObj = (AlfaObjDescriptor)grid.SelectedObject;
                                string val = ctrl.Data;
                                // The conversion follows the runtime type of the current value. A
                                // string is stored as is, and each array type is rebuilt from the
                                // text by its string constructor. For any other type nothing is
                                // written.
                                if (grid.CurrentEditedValue is string)
                                {
                                    grid.CurrentMember.SetValue(baseObj, val);
                                }
                                else if (grid.CurrentEditedValue is AlfaStrArray)
                                {
                                    AlfaStrArray arrVal = new AlfaStrArray(val);
                                    grid.CurrentMember.SetValue(baseObj, arrVal);
                                }
                                else if (grid.CurrentEditedValue is AlfaIntArray)
                                {
                                    AlfaIntArray arrVal = new AlfaIntArray(val);
                                    grid.CurrentMember.SetValue(baseObj, arrVal);
                                }
                                else if (grid.CurrentEditedValue is AlfaRealArray)
                                {
                                    AlfaRealArray arrVal = new AlfaRealArray(val);
                                    grid.CurrentMember.SetValue(baseObj, arrVal);
                                }
                                else if (grid.CurrentEditedValue is AlfaDTArray)
                                {
                                    AlfaDTArray arrVal = new AlfaDTArray(val);
                                    grid.CurrentMember.SetValue(baseObj, arrVal);
                                }
                            }
                            else
                            { 
                                DlgData del = aView.Activator.Globals[DlgData.GlobalsTag] as DlgData;
                                // The text goes back into the same DlgData object found in the
                                // activator's globals.
                                del.Text = ctrl.Data;
                            }
                        }
                    }
                    catch(Exception ex)
                    { 
                        aView.ErrorState.Set(ex, AppError.Error); 
                    }
                }
            }
        }
    }
}
