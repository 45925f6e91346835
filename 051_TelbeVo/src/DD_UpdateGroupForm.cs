/*
 * Edits a diagram node's group layout through a 300×280 dialog. It has a table-layout checkbox, a
 * rows/columns radio group, a count box and a "reapply on rendering" checkbox. CreateViewControls
 * first reads GroupTableLayout, KeepTableLayout, GroupRows and GroupColumns from the node to set
 * each control's initial state. With a null node the defaults stand: both boxes unchecked, rows
 * selected and no count. AddEmbededScripts creates an UpdateGroupForm client object.
 */
using System.Globalization;
using AlfaCore;
using QuanoLix;
using PrideRen.Html;

namespace TelbeVo
{
    public class DD_UpdateGroupForm : DD_DialogForm
    {
        private AlfaDiagramObject diagramNode = null;

        public DD_UpdateGroupForm(IContentProvider anOwner, AlfaDiagramObject aNode) : base(anOwner)
        {
            diagramNode = aNode;
            // This form alone passes its translated caption through owner.AntiXSS_HtmlEncode.
            caption = owner.AntiXSS_HtmlEncode(Tr.Translate("Update Group"));

            this.ID = "dd_ugform";
            varName = "_dd_ugform";
        }

        protected override void SetFrameSize(GenericControl aFrame)
        {
            aFrame.Style["width"] = "300px";
            aFrame.Style["height"] = "280px";
        }

        protected override void CreateViewControls(GenericControl aParent)
        {
            int left = 0;
            int top = 0;

            // These defaults are kept when diagramNode is null.
            bool tableLayout = false;
            bool keepTableLayout = false;
            int itemCount = 0;
            bool rows = true;
            if (diagramNode != null)
            {
                tableLayout = diagramNode.GroupTableLayout;
                keepTableLayout = diagramNode.KeepTableLayout;
                // A positive GroupRows takes precedence. For example, GroupRows 2 with
                // GroupColumns 3 gives count 2 in rows mode. With GroupRows 0 or negative,
                // GroupColumns is used and columns mode is chosen, even when GroupColumns is also
                // 0.
                if (diagramNode.GroupRows > 0)
                {
                    itemCount = diagramNode.GroupRows;
                    rows = true;
                }
                else
                {
                    itemCount = diagramNode.GroupColumns;
                    rows = false;
                }
            }

            left = 10;
            top = 10;
            WebCheckBox chk1 = new WebCheckBox(owner);
            chk1.ID = "dlg_ug_layout";
            chk1.JsVarName = "_dlg_ug_layout";
            SetControlPosition(chk1, left, top);
            chk1.Caption = Tr.Translate("Group Table Layout");
            chk1.Attributes["tabindex"] = "0";
            chk1.Checked = tableLayout;
            chk1.Style["display"] = "inline-block";
            chk1.Style["width"] = "250px";
            chk1.CreateContent(true);
            aParent.Controls.Add(chk1);

            left = 10;
            top = 40;
            RadioButtonGroup wbox = new RadioButtonGroup(owner);
            wbox.ID = "dlg_ug_group";
            wbox.JsVarName = "_dlg_ug_group";
            SetControlPosition(wbox, left, top);
            wbox.Attributes["tabindex"] = "0";
            wbox.Style["display"] = "inline-block";
            wbox.Style["width"] = "250px";
            ValuePair nValue = new ValuePair(Tr.Translate("Organize by Rows"), "rows");
            wbox.Items.Add(nValue);
            // The rows option is selected exactly when rows is true, and the columns option only
            // when it is false, so exactly one of the two starts selected.
            nValue.Selected = rows;
            nValue = new ValuePair(Tr.Translate("Organize by Columns"), "cols");
            wbox.Items.Add(nValue);
            if (!rows)
                nValue.Selected = true;
            wbox.CreateContent(true);
            aParent.Controls.Add(wbox);

            left = 10;
            top = 130;
            Edit count = new Edit(owner);
            count.ID = "dlg_ug_count";
            count.JsVarName = "_dlg_ug_count";
            SetControlPosition(count, left, top);
            count.Attributes["tabindex"] = "0";
            count.Style["display"] = "inline-block";
            // The count is filled only for a positive itemCount, so zero leaves the box's text
            // unset. Invariant culture keeps the digits independent of the server's locale.
            if (itemCount > 0)
                count.Text = itemCount.ToString(CultureInfo.InvariantCulture);
            count.CreateContent(true);
            aParent.Controls.Add(count);
            // Only this caption gets its own ID, dlg_ug_count_lbl, so it can be looked up by that
            // ID.
            GenericControl label = CreateCaptionControl(aParent, left, top, Tr.Translate("Count"));
            label.ID = "dlg_ug_count_lbl";


            left = 10;
            top = 155;
            // The chk1 variable is reused; the first checkbox was already added to aParent above.
            chk1 = new WebCheckBox(owner);
            chk1.ID = "dlg_ug_keep";
            chk1.JsVarName = "_dlg_ug_keep";
            SetControlPosition(chk1, left, top);
            chk1.Caption = Tr.Translate("Reapply Table Layout on Rendering Diagram");
            chk1.Attributes["tabindex"] = "0";
            chk1.Checked = keepTableLayout;
            chk1.Style["display"] = "inline-block";
            chk1.Style["width"] = "250px";
            chk1.CreateContent(true);
            aParent.Controls.Add(chk1);
        }

        protected override void AddEmbededScripts()
        {
            string script = string.Format("{0} = new UpdateGroupForm(\"{0}\", \"{1}\");", varName, ID) + System.Environment.NewLine;
            owner.AddContentObject("", null, script);
        }
    }
}
