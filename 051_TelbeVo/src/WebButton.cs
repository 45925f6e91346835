/*
 * Renders a button view control and, during CreateContent, writes its caption, default flag and
 * tab index, and optionally emits the script that creates its browser-side Button object. The
 * button starts with the secondary style class, and SetPrimaryStyle swaps it for the primary one.
 * The script variable falls back to "_edt_" plus the ID when none has been set.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace TelbeVo
{
    public class WebButton : ViewControl
    {
        private string caption = "";
        private string _jsVarName = "";
        private bool bDefault = false;

        public WebButton(IContentProvider anOwner, AlfaControl aControl)
            : base(anOwner, aControl, "button")
        {
            AddClass("ctrl22");
            AddClass("viewctrl");

            AddClass("_globalSecBtn");
            AddClass("alfabtn");
            AddClass("pushbutton");
        }

        public WebButton(IContentProvider anOwner)
            : this(anOwner, null)
        {
        }

        public string JsVarName
        {
            get
            {
                // The fallback depends on ID, so it should be read after the ID is final. ID "ok"
                // gives "_edt_ok".
                return !string.IsNullOrEmpty(_jsVarName) ? _jsVarName : "_edt_" + ID;
            }

            set
            {
                _jsVarName = value;
            }
        }

        public string Caption
        {
            get
            {
                return caption;
            }

            set
            {
                caption = value;
            }
        }

        public bool Default
        {
            get
            {
                return bDefault;
            }

            set
            {
                bDefault = value;
            }
        }

        public void SetPrimaryStyle()
        {
            RemoveClass("_globalSecBtn");
            AddClass("_globalPrmBtn");
        }

        public override void CreateContent(bool bInsertScript)
        {
            // Codifica el texto de la etiqueta
            InnerText = caption.CleanInvalidXmlChars();

            if (owner != null)
            {
                AddClass("jsobj");
                Attributes["var_name"] = JsVarName;
            }

            if (bDefault) Attributes["is_default"] = "1";

            // Writes the current tabIndex, then advances it so the next control gets the following
            // value.
            SetTabIndexAttribute(tabIndex);
            tabIndex++;

            if (bInsertScript) AddEmbededScripts();
        }

        private void AddEmbededScripts()
        {
            string str = Environment.NewLine + JsVarName + " = new Button(\"" + JsVarName + "\", \"" + ID + "\");"
                         + Environment.NewLine;

            owner.AddContentObject("", null, str);
        }
    }
}
