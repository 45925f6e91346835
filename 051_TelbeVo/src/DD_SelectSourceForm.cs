/*
 * Shows a 430×550 dialog with a single-selection list of the diagram templates in items. The
 * template whose qualified name equals the object's Source is preselected. The client side uses a
 * plain DD_DialogForm object.
 */
using QuanoLix;
using AlfaCore;
using PrideRen.Html;

namespace TelbeVo
{
    public class DD_SelectSourceForm : DD_DialogForm
    {
        /// <summary>
        /// Both fields are read in CreateViewControls without null checks. A null object or array
        /// passed to the constructor therefore fails when the controls are built, not at
        /// construction.
        /// </summary>
        private AlfaDiagramObject dObject = null;
        private AlfaDiagramArray items = null;

        public DD_SelectSourceForm(IContentProvider anOwner, AlfaDiagramObject anObject, AlfaDiagramArray anItems) : base(anOwner)
        {
            dObject = anObject;
            items = anItems;
            caption = Tr.Translate("Select Diagram Item Template");

            this.ID = "dd_selectsourceform";
            varName = "_dd_selectsourceform";
        }

        protected override void SetFrameSize(GenericControl aFrame)
        {
            aFrame.Style["width"] = "430px";
            aFrame.Style["height"] = "550px";
        }

        protected override void CreateViewControls(GenericControl aParent)
        {
            int left = 0;
            int top = 0;
            left = 10;
            top = 10;

            WebListBox listBox = new WebListBox(owner, null);
            listBox.ID = "dlg_ss_name";
            listBox.SelType = WebListBox.SelectionType.Single;
            SetControlPosition(listBox, left, top);
            listBox.Style["width"] = "380px";
            listBox.Style["height"] = "450px";
            listBox.Attributes["tabindex"] = "0";
            listBox.Style["display"] = "inline-block";
            // Each list entry's value is its index in items, not its name. For example, the third
            // template carries the value "2", so a selection maps back to a position in items.
            string sourceName = dObject.Source;
            for (int i = 0; i < items.Count; i++)
            {
                AlfaDiagram d = items[i];
                string name = d.GetQualifiedName();
                // The translated caption is what the user sees, while the qualified name is used
                // only for the preselection match.
                string text = Tr.TranslateMM(d.GetUICaption());
                ValuePair value = new ValuePair(text, i.ToString());
                listBox.Items.Add(value);
                // The match is an ordinal, case-sensitive string comparison. If no qualified name
                // equals Source, no entry is preselected.
                value.Selected = name == sourceName;
            }
            listBox.CreateContent(true);
            aParent.Controls.Add(listBox);
        }

        protected override void AddEmbededScripts()
        {
            string script = string.Format("{0} = new DD_DialogForm(\"{0}\", \"{1}\");", varName, ID) + System.Environment.NewLine;
            owner.AddContentObject("", null, script);
        }
    }
}
