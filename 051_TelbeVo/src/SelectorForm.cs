/*
 * Shows a selection view in a modal dialog: the frame takes the view's size, the body holds the
 * view panel, and the footer offers Cancel and OK. CreateDlgViewControls also writes the selection
 * mode and the selectable class IDs as attributes on the dialog element, and sets the dialog
 * caption from the selector info.
 */
using System;
using PrideRen;
using PrideRen.Html;
using AlfaCore;
using QuanoLix;
using System.Drawing;

namespace TelbeVo
{
    public class SelectorForm : ModalDialogForm
    {
        private AlfaView view = null;
        
        public SelectorForm(IContentProvider anOwner, AlfaView aView)
            : base(anOwner)
        {
            view = aView;

            // The ID is built from the current tick count in hex, so dialogs created at different
            // moments get different IDs; varName matches it for the client script.
            ID = "selectorForm_" + System.DateTime.Now.Ticks.ToString("X");
            varName = this.ID;

            this.HasMaximizeButton = true; //Can Maximize selector dialog on Express Client
        }

        public override void CreateContent(bool bInsertScript)
        {
            base.CreateContent(bInsertScript);

            owner.AddSaveLastFocusedScript();
                
        }
        
        protected override void AddEmbededScripts()
        {
            string strControlScript = string.Format("{0} = new SelectorForm(\"{0}\", \"{1}\", \"{2}\");", varName, this.ID, view.Id) + System.Environment.NewLine;
            owner.AddContentObject("", null, strControlScript);
        }

        protected override Size GetFrameSize()
        {
            // With no view the frame size is 0 by 0.
            Size res = new Size();
            if (view != null)
            {
                res.Height = view.Height;
                res.Width = view.Width;
            }
            return res;
        }

        //Move View Creation to this function to avoid the Dialog be created when "OK" was pressed
        public override void CreateDlgViewControls(GenericControl aViewDiv)
        {
            if (view == null) return;

            AlfaPresentationObject po = view.GetFirstPresentationObject();

            AlfaSelectorInfo info = view.SelectorInfo;
            
            // The client reads the selection mode from this attribute: multiple or single.
            if (info.MultiSelect)
                this.Attributes["selmode"] = "multiple";
            else
                this.Attributes["selmode"] = "single"; 
            
            // The caption falls back to the search view's caption when the selector info has none;
            // in design mode the view definition name is appended, e.g. Customers(CustomerSearch).
            string cap = info.Caption;
            
            if (po is AlfaPresentationSelector)
            {
                AlfaPresentationSelector recSelector = po as AlfaPresentationSelector;

                if (String.IsNullOrEmpty(cap)) cap = recSelector.SearchView.Caption;
                if (owner.App.WebAppMode == AlfaWebAppMode.Design)
                    cap = cap + "(" + recSelector.SearchView.ViewDef.Name + ")";
            }
            
            SetDlgCaption(cap);

            ViewPanel vw = new ViewPanel(owner, view);
            // The view's caption is cleared before the panel is rendered.
            view.Caption = "";
            vw.TabIndex = tabIndex++;
            vw.CreateContent(true);
            
            vw.AddClass("edt_view_wrapper");

            if (bExtendedFooter) vw.AddClass("edt_view_wrapper_ext"); 

            vw.Style["left"] = "0px";

            aViewDiv.Controls.Add(vw);
            tabIndex = vw.TabIndex;

            AddSelectableClasses(info);
        }

        public override void CreateFooterControls(GenericControl aFooter)
        {
            CreateButton(aFooter, DlgResCancel, Tr.Translate("Cancel"));
            WebButton btOK = CreateButton(aFooter, DlgResOk, Tr.Translate("OK"));
            btOK.SetPrimaryStyle();
        }

        /// <summary>
        /// Writes a comma-separated list of class IDs, with a colon and stereotype index appended
        /// when the entry names a stereotype the class has. Entries Order and Order:Urgent, with
        /// Order id 12 and Urgent at index 1, give 12,12:1. Unknown classes are skipped, and the
        /// attribute is not written at all if the list ends up empty.
        /// </summary>
        private void AddSelectableClasses(AlfaSelectorInfo anInfo)
        {
            if (anInfo == null || anInfo.SelectableClasses.Count == 0) return;

            AlfaStrArray arrClasses = new AlfaStrArray();

            for (int i = 0; i < anInfo.SelectableClasses.Count; i++)
            {
                string strStType = "";
                string strClsName = AlfaClass.ParseClassName(anInfo.SelectableClasses[i], ref strStType);

                AlfaClass cls = owner.App.ModelSource.FindClassByName(strClsName);
                if (cls == null) continue;

                string strId = cls.Id.ToString();

                if (!string.IsNullOrEmpty(strStType))
                {
                    int nSt = cls.GetStereotypeIndex(strStType);
                    // An unknown stereotype (index -1) leaves the bare class ID.
                    if (nSt != -1) 
                        strId = strId + ":" + nSt.ToString();
                }

                arrClasses.Add(strId);                
            }
            if (arrClasses.Count == 0) return;

            string strClasses = arrClasses.ToString(",");
            this.Attributes["selectable_classes"] = strClasses;
        }
    }
}
