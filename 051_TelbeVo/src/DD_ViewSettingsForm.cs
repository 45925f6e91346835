/*
 * Lists every view definition available from the diagram's engine in a 330×450 checked list box.
 * An entry is checked when it appears in the result of avDefs.Difference applied to the diagram's
 * current ViewSettings. Each entry's value is its index in the available list, and the client side
 * uses a plain DD_DialogForm object.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Html;

namespace TelbeVo
{
    public class DD_ViewSettingsForm : DD_DialogForm
    {
        private AlfaDiagram diagram = null;

        public DD_ViewSettingsForm(IContentProvider anOwner, AlfaDiagram aDiagram) : base(anOwner)
        {
            diagram = aDiagram;
            caption = Tr.Translate("View Settings");

            this.ID = "dd_viewsetform";
            varName = "_dd_viewsetform";
        }

        protected override void SetFrameSize(GenericControl aFrame)
        {
            aFrame.Style["width"] = "330px";
            aFrame.Style["height"] = "450px";
        }

        protected override void CreateViewControls(GenericControl aParent)
        {
            int left = 0;
            int top = 0;

            left = 10;
            top = 10;

            CheckedListBox chkLb = new CheckedListBox(owner);
            chkLb.ID = "dlg_vs_names";
            SetControlPosition(chkLb, left, top);
            chkLb.Style["width"] = "280px";
            chkLb.Style["height"] = "350px";
            chkLb.Attributes["tabindex"] = "0";
            chkLb.Style["display"] = "inline-block";
            // The engine is cast to DiagramBaseEngine, so any other engine type throws
            // InvalidCastException here.
            AlfaToStringArray avDefs = ((DiagramBaseEngine)diagram.Engine).GetAvailableDefsAsStringObjects();
            AlfaToStringArray curDefs = diagram.ViewSettings.GetToStringObjects();
            AlfaToStringArray axDef = avDefs.Difference(curDefs);
            for (int i = 0; i < avDefs.Count; i++)
            {
                AlfaToString av = avDefs[i];
                // The entry shows av.Image as its text and carries i as its value. For example,
                // the first available definition carries "0".
                ValuePair value = new ValuePair(av.Image, i.ToString());
                chkLb.Items.Add(value);
                // IndexOf returning -1 means av is absent from axDef, and then the entry stays
                // unchecked.
                value.Selected = axDef.IndexOf(av) != -1;
            }
            chkLb.CreateContent(true);
            aParent.Controls.Add(chkLb);
        }

        protected override void AddEmbededScripts()
        {
            string script = string.Format("{0} = new DD_DialogForm(\"{0}\", \"{1}\");", varName, ID) + System.Environment.NewLine;
            owner.AddContentObject("", null, script);
        }
    }
}
