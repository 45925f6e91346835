/*
 * Renders the current node of a decision tree as a table. The table has an optional caption row
 * and a row holding either a combobox or a radio group, with one item per branch of that node and
 * the branch selected in the state manager marked. When asked, it also emits a script that creates
 * the client-side object. The static SetValue goes the other way: it reads a posted index and
 * selects the branch at that position in the same current node. SetValue therefore relies on items
 * being rendered in branch order.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Xml;
using System.Text;

using PrideRen;
using QuanoLix;
using TelbeVo.AjaxReflection;
using PrideRen.Html;

namespace TelbeVo
{
  public class DecisionTreeControl : POControl
  {
    private AlfaPresentationDecisionTree dTree = null;
    private DecisionTreeStateManager mngr = null;

    public DecisionTreeControl(IContentProvider anOwner, AlfaPresentationObject anObject)
      : base(anOwner, anObject)
    {
      dTree = (AlfaPresentationDecisionTree)anObject;
      mngr = dTree.DecisionTreeStateManager;
      ClassName = "jsobj po";
    }

    protected void AddEmbededScripts()
    {
      bool bMobil = owner.IsMobileBrowser;
      // The thread culture is cloned before being replaced so that the finally block can restore
      // it even if AddContentObject throws.
      this.curCulture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
      try
      {
        Thread.CurrentThread.CurrentCulture = new CultureInfo(127);
        StringBuilder sb = new StringBuilder();
        string sScript = "";
        // For example, varName "x", tree id "t1" and control ID "c1" give: x = new
        // DecisionTree("x", "t1", "c1");
        sScript = string.Format("{0} = new DecisionTree(\"{0}\", \"{1}\", \"{2}\");", varName, dTree.Id, ID);
        sb.AppendLine(sScript);

        owner.AddContentObject("",null, sb.ToString());
      }
      finally
      {
        Thread.CurrentThread.CurrentCulture = curCulture;
      }
    }

    public override void CreateContent(bool bInsertScript)
    {
      if (dTree == null)
        return;
      DecisionTreeNodeDef dn = mngr.CurrentNode;
      // Without a current node nothing is rendered, and no script is emitted either.
      if (dn == null)
        return;

      GenericControl tbl = CreateControl("table");
      tbl.Style["width"] = "100%";
      GenericControl row1 = null, td1 = null;
      string sCaption = dn.Caption.Trim();
      if (!String.IsNullOrEmpty(sCaption))
      {
        row1 = tbl.CreateControl("tr");
        td1 = row1.CreateControl("td");
        td1.Style["vertical-align"] = "top";
        // The caption is HTML-encoded before newlines become break tags, so the inserted tags are
        // not escaped.
        sCaption = System.Net.WebUtility.HtmlEncode(sCaption);
        sCaption = Utils.ReplaceNewLinesWithHtmlBreaks(sCaption);
        td1.InnerHtml = sCaption;
        this.Controls.Add(GenericControl.CreateClearDiv());
      }
      row1 = tbl.CreateControl("tr");
      td1 = row1.CreateControl("td");
      td1.Style["vertical-align"] = "top";
      td1.Style["text-align"] = "center";
      if (dn.ShowAsCombobox)
      {
        Combobox cb = new Combobox(owner);
        td1.Controls.Add(cb);
        cb.ID = dTree.Control.Id;
        cb.Style["margin"] = "10px 0px 10px 0px";
        cb.Style["width"] = "400px";
        cb.Style["display"] = "inline-block";
        // Item i is built from Branches[i], so a posted index maps straight back to a branch in
        // SetValue.
        for (int i = 0; i < dn.Branches.Count; i++)
        {
          DecisionTreeBranchDef db = dn.Branches[i];
          ValuePair vp = new ValuePair(db.Caption);
          cb.Items.Add(vp);
          // A branch is marked selected only when it is the same object the state manager holds.
          if (db == mngr.SelectedBranch)
            vp.Selected = true;
        }
        // The control gets the current tab index and the counter advances; afterwards the counter
        // is read back from the control, so any indices used while rendering carry over.
        cb.TabIndex = tabIndex++;
        cb.CreateContent(true);
        tabIndex = cb.TabIndex;
      }
      else
      {
        RadioButtonGroup rg = new RadioButtonGroup(owner);
        td1.Controls.Add(rg);
        rg.ID = dTree.Control.Id;
        rg.Style["margin"] = "10px 0px 10px 0px";
        rg.Style["width"] = "400px";
        rg.Style["display"] = "inline-block";
        rg.Style["overflow-y"] = "visible";
        for (int i = 0; i < dn.Branches.Count; i++)
        {
          DecisionTreeBranchDef db = dn.Branches[i];
          ValuePair vp = new ValuePair(db.Caption);
          rg.Items.Add(vp);
          if (db == mngr.SelectedBranch)
            vp.Selected = true;
        }
        rg.TabIndex = tabIndex++;
        rg.CreateContent(true);
        tabIndex = rg.TabIndex;
      }
      if (bInsertScript)
        AddEmbededScripts();
    }

    public static void SetValue(AlfaPresentationDecisionTree aTree, XmlElement aCtrlVal)
    {
      DecisionTreeStateManager mngr = aTree.DecisionTreeStateManager;
      string v = aCtrlVal.GetAttribute("value");
      // A missing or non-numeric value attribute makes int.Parse throw.
      int idx = int.Parse(v);

      DecisionTreeNodeDef dn = mngr.CurrentNode;
      DecisionTreeBranchDef dbn = dn.Branches[idx];
      mngr.SelectBranch(dbn);
    }
  }
}
