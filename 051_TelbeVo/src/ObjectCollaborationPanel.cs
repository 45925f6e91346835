/*
 * Renders a right-aligned collaboration panel for an AlfaCollaborationDesktop. The header holds a
 * title, a topic combobox when there is more than one topic, a close link, and a New button when
 * the desktop has a NewObjectCollaboration button. With no topics, an explanatory message follows.
 * When a current collaboration exists, its name and an absolutely positioned CollaborationPane are
 * added below. The embedded script creates a client ObjClbrPanel that gets the HTML-encoded panel
 * ID, the desktop id and the element ID.
 */
using System;
using System.Globalization;
using System.Text;
using QuanoLix;
using AlfaCore;
using System.Threading;
using PrideRen;
using PrideRen.Html;

namespace TelbeVo
{
    public class ObjectCollaborationPanel : GenericControl
    {
        /// <summary>
        /// This is the desktop whose topics, buttons and current collaboration fill the panel.
        /// </summary>
        private AlfaCollaborationDesktop po = null;
        private string varName = "";

        public ObjectCollaborationPanel(IContentProvider anOwner, AlfaCollaborationDesktop anObject)
            : base(anOwner, "div")
        {
            po = anObject;
            // A desktop with Id "d1" gives the element id "d1_panel".
            this.ID = anObject.Id + "_panel";
            ClassName = "obj_clbr_panel";
            SetRightPos("0px", anOwner.IsRTL);
            // The HTML-encoded ID serves as both the varname attribute and the client variable
            // name.
            varName = owner.AntiXSS_HtmlEncode(this.ID);
            Attributes["varname"] = varName;
            Style["z-index"] = 15000.ToString(CultureInfo.InvariantCulture);
        }

        protected void AddEmbededScripts()
        {
            // A clone of the thread's culture is kept so the finally block can restore it.
            System.Globalization.CultureInfo ri = (System.Globalization.CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
            try
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo(CultureInfo.InvariantCulture.LCID);       // Needed to avoid "," in doubles
                StringBuilder sb = new StringBuilder();
                string command = "";
                command = string.Format(CultureInfo.InvariantCulture, "{0} = new ObjClbrPanel(\"{0}\", \"{1}\", \"{2}\");", varName, po.Id, this.ID);
                sb.AppendLine(command);
                owner.AddContentObject("", null, sb.ToString());
            }
            finally
            {
                // The finally block puts the saved culture back even if building or queuing the
                // script throws.
                System.Threading.Thread.CurrentThread.CurrentCulture = ri;
            }
        }

        public override void CreateContent(bool bInsertScript)
        {
            GenericControl hdr = new GenericControl(owner, "div");
            hdr.ClassName = "obj_clbr_header";
            Controls.Add(hdr);

            GenericControl spn = hdr.CreateControl("span");
            spn.InnerText = Tr.Translate("Collaboration Topics");
            spn.Style["display"] = "inline-block";
            spn.AddClass("torlafen_fleft");
            spn.Style["margin"] = "2px 0px 0px 0px";

            AlfaRefImageArray rias = po.ObjectCollaborations;
            // The combobox appears only for two or more topics. The item text is the topic's Image
            // value and the item value is its index, e.g. "0", "1". The topic whose reference
            // equals the desktop's BaseReference is preselected.
            if (rias.Count > 1)
            {
                Combobox cb = new Combobox(owner);
                cb.ID = "clbr_cmb";
                cb.AddClass("viewctrl");
                for (int i = 0; i < rias.Count; i++)
                {
                    ValuePair vp = new ValuePair(rias[i].Image, i.ToString(CultureInfo.InvariantCulture));
                    cb.Items.Add(vp);
                    if (rias[i].Reference.Equals(po.BaseReference))
                        vp.Selected = true;
                }
                cb.CreateContent(true);
                hdr.Controls.Add(cb);
                cb.Style["display"] = "inline-block";
                cb.Style["margin"] = "0px 8px 0px 8px";
                cb.Style["width"] = "250px";
            }

            GenericControl closeLink = hdr.CreateControl("a");
            closeLink.Attributes["Title"] = Tr.Translate("Click here to close the topic panel");
            closeLink.Style["display"] = "inline-block";
            closeLink.AddClass("torlafen_fright");
            closeLink.Style["margin"] = "2px 2px 0px 4px";
            closeLink.ID = "clbr_close";
           
            spn = closeLink.CreateControl("span");
            spn.ClassName = "ico18 ico18-delete";

            // New button
            AlfaButton aBtn = po.FindButtonByName("NewObjectCollaboration");
            // The New button appears only when the desktop has that button. Its caption, hint and
            // id are copied so the client can tell which button it stands for.
            if (aBtn != null)
            {
                GenericControl newBtn = hdr.CreateControl("button");
                newBtn.ClassName = "obj_clbr_new_btn";
                newBtn.InnerText = aBtn.Caption;
                newBtn.Attributes["title"] = aBtn.Hint;
                newBtn.Attributes["btnid"] = aBtn.Id;
                newBtn.AddClass("torlafen_fright");
            }

            // With exactly one topic there is neither a combobox nor this message.
            if (rias.Count == 0)
            {
                GenericControl noInfo = this.CreateControl("div");
                noInfo.ClassName = "obj_clbr_content";
                spn = noInfo.CreateControl("span");
                spn.ClassName = "obj_clbr_text";
                spn.InnerText = Tr.Translate("A collaboration topic does not exist for this view.");
                noInfo.Controls.Add(GenericControl.CreateClearDiv());

                if (aBtn != null)
                {
                    spn = noInfo.CreateControl("span");
                    spn.ClassName = "obj_clbr_text";
                    // InnerHtml is used because the translated text holds a bold tag.
                    spn.InnerHtml = Tr.Translate(" Click the <b>New Collaboration Topic</b> button to create a collaboration topic for the view");
                    noInfo.Controls.Add(GenericControl.CreateClearDiv());
                }
            }

            if (po.CurrentCollaboration != null)
            {
                spn = this.CreateControl("span");
                spn.ClassName = "obj_clbr_cap";
                spn = spn.CreateControl("span");
                // Invalid XML characters are stripped from the topic name.
                spn.InnerText = po.CurrentCollaboration.Name.CleanInvalidXmlChars();
                spn.AddClass("torlafen_fleft");
                CollaborationPane cp = new CollaborationPane(owner, po);
                cp.Style["position"] = "absolute";
                // The pane is pinned 66 px below the panel top and stretches to the other edges.
                cp.Style["top"] = "66px";
                cp.Style["bottom"] = "0px";
                cp.Style["left"] = "0px";
                cp.Style["right"] = "0px";
          
                this.Controls.Add(cp);
                // The pane is attached before its own content is built with scripts.
                cp.CreateContent(true);
            }

            if (bInsertScript)
                AddEmbededScripts();
        }
    }
}
