/*
 * Renders an object view's tab strip as an ARIA tab list, with one list item for each sub-button
 * of the given tab button and the selected one marked active. Each item carries an alfaview query
 * string that opens that button in the object view. A client script object is registered when
 * requested.
 */
using System;
using System.Text;
using TelbeVo;
using PrideRen.Html;
using AlfaCore;
using PrideRen;
using QuanoLix;
using System.Threading;
using System.Globalization;

namespace TelbeVo
{
  public class ObjectViewTab : GenericControl
  {
    private AlfaView view = null;
    private AlfaButton tab = null;
    
    private string varName = "";

    public ObjectViewTab(IContentProvider anOwner, AlfaView aView, AlfaButton aTab) : base(anOwner, "div")
    {
      // Item tab indices start at 1100 and rise by one per tab.
      this.tabIndex = 1100;
      this.view = aView;
      this.tab = aTab;
      this.ID = aTab.Id;
      // The script variable is the tab Id prefixed with js, so an Id of t5 gives jst5.
      this.varName = "js" + aTab.Id;
      this.ClassName = "objview_tabs jsobj";
    }

    protected void AddEmbededScripts()
    {
      bool bootstrap = owner.IsMobileBrowser;
      // The culture is saved here and restored in finally around the script formatting.
      CultureInfo saveCulture = (CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
      try
      {
        System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo(127);
        System.Text.StringBuilder ret = new System.Text.StringBuilder();
        String js = "";

        js = String.Format("{0} = new ObjectViewTab(\"{0}\", \"{1}\", \"{2}\");", varName, view.Id, this.ID);
        ret.AppendLine(js);

        owner.AddContentObject("", null, ret.ToString());
      }
      finally
      {
        System.Threading.Thread.CurrentThread.CurrentCulture = saveCulture;
      }
    }

    public override void CreateContent(Boolean bInsertScript)
    {
      GenericControl tabsMenu = CreateControl("ul");
      tabsMenu.Attributes["role"] = "tablist";
      tabsMenu.Attributes["aria-label"] = Tr.Translate("Object View Tabs");

      if (tab.MenuItems.Count != 0)
      {
        for (int i = 0; i < tab.MenuItems.Count; i++)
        {
          AlfaButton subTab = tab.MenuItems[i];
          GenericControl tabControl = tabsMenu.CreateControl("li");
          tabControl.ID = subTab.Id;
          tabControl.SetTabIndexAttribute(tabIndex++);
          tabControl.Attributes["role"] = "tab";
          // Only the selected sub-tab gets the active class and aria-selected; the others carry no
          // aria-selected attribute.
          if (subTab.Selected)
          {
            tabControl.ClassName = "objview_tab objview_tab_act fcs";
            tabControl.Attributes["aria-selected"] = "true";
          }
          else
            tabControl.ClassName = "objview_tab fcs";
          tabControl.InnerText = subTab.Caption.CleanInvalidXmlChars();
          // The query string passes the object view's base reference, the sub-tab's button Id, and
          // the object view Id as the sender.
          tabControl.Attributes["alfaview"] = String.Format("?ObjectView_OpenItem={0}&ButtonId={1}&SenderID={2}", view.ObjectView.BaseReference, subTab.Id, view.ObjectView.Id);
        }
      }

      ClientKeyNavHelper.EnableKeyNavigation(this, "ckn_objviewtabs", Tr.Translate("Object View"));

      if (bInsertScript)
        AddEmbededScripts();


    }
  }
}
