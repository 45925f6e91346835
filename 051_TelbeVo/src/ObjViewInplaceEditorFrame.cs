/*
 * Wraps one editing control in an absolutely positioned div for editing in place inside an object
 * view, and can emit the script that creates the matching client-side object. The constructor
 * takes its ID and client variable name from the value control's ID. CreateContent builds the
 * child editor through ViewPanel.CreateControl and adds it to the frame. When asked, it then
 * registers a script with the owner that constructs the client object, sets its source and icon
 * paths, and calls InitControl.
 */
using PrideRen;
using PrideRen.Html;
using System;
using System.Linq;

namespace TelbeVo
{
    public class ObjViewInplaceEditorFrame : GenericControl
    {
        private string valCtrlId = "";

        private AlfaControl control = null;

        public ObjViewInplaceEditorFrame(IContentProvider anOwner, AlfaControl aCtrl, string aValCtrlId) : base(anOwner, "div")
        {
            control = aCtrl;
            AddClass("_oviedt_frame");
            AddClass("jsobj");
            valCtrlId = aValCtrlId;
            // For a value control ID of "val1" this gives "val1_edrproxy", and so a variable name
            // of "js_val1_edrproxy". ID must be set before the next line reads JsVarName.
            ID = valCtrlId + "_edrproxy";
            Attributes["var_name"] = JsVarName;
        }

        public string JsVarName { get { return "js_" + ID; } }

        public override void CreateContent(bool bInsertScript)
        {
            // Starting number passed by reference to CreateControl; its value after the call is
            // not read here.
            int ctrlId = 1000;
            // Clears the caption on the shared control definition, so aCtrl keeps the empty
            // caption after this call.
            if (control.Type == "CheckBox") control.Caption = "";
            GenericControl evCtrl = ViewPanel.CreateControl(owner, control, true, ref ctrlId);
            if (control.UseRichTextData)
            {
                // Sets the background on the frame itself, not on the child editor.
                Style ["background-color"] = "white";
            }
            //Add content     
            evCtrl.Style["position"] = "absolute";
            // Places the child editor 1px inside the frame's top-left corner.
            evCtrl.Style["left"] = "1px";
            evCtrl.Style["top"] = "1px";
            evCtrl.Style["border"] = "none !important";

            Controls.Add(evCtrl);

            // The child is added before any script is registered.
            if (bInsertScript) AddEmbededScripts();

        }

        private void AddEmbededScripts()
        {
            // Gives one space-separated string, such as "dtlstdd calendar ...", which is passed to
            // the client constructor as its last argument.
            string aCntOfClasses = string.Join(" ", _ddClasses);

            string aScript = Environment.NewLine +
                JsVarName + " = new ObjViewInplaceEditorFrame(\"" + JsVarName + "\", \"" + this.ID + "\", \"" + control.View.Id +
                "\", \"" + GenericControl.InplaceEditing.GetClientCtrlId(valCtrlId) + "\", \"" + aCntOfClasses + "\");" + Environment.NewLine;

            aScript += Environment.NewLine + JsVarName + ".evSrc = \"" +
                GenericControl.InplaceEditing.Source.ObjectView.ToString() +
                "\";" + Environment.NewLine;

            aScript += Environment.NewLine + JsVarName + ".okImg = \"" +
                AlfaCore.AlfaRunTimeEnv.GetSystemIconFullPath ( "InplaceEditor_Save.png" ) +
                "\";" + Environment.NewLine;

            aScript += Environment.NewLine + JsVarName + ".cancelImg = \"" +
                AlfaCore.AlfaRunTimeEnv.GetSystemIconFullPath ("InplaceEditor_Cancel.png") + 
                "\";" + Environment.NewLine;

            aScript += Environment.NewLine + JsVarName + ".InitControl();" + Environment.NewLine;

            // The owner holds the script; this class does not output it.
            owner.AddContentObject("", null, aScript);
        
      
        }

        /// <summary>
        /// Class names that reach the client object only through the joined string built in
        /// AddEmbededScripts.
        /// </summary>
        private static readonly string[] _ddClasses = new string[]{
            

            "dtlstdd",
                "calendar",
                "_messageFormClass",
                "dx-toolbar",
                "dx-htmleditor",
                "dx-popup-content",
                "clrpckrpopup",
                "popup_shield",
                "popup-form"

         
        };
    }
}
