/*
 * Builds the HTML for an object's profile view. CreateContent first renders the attribute groups
 * of the profile's attribute view. It then renders a link block for each navigation item of the
 * object view's content root, and registers a client-side script object when asked.
 * CreateAttributes uses ShowControl to decide whether a group has anything visible, and
 * CreateEntry turns a menu button into a clickable link that carries a navigation action. The
 * inherited tabIndex counter is shared by all these steps, so elements get rising tab indices in
 * the order they are created.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.UI;
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Html;

namespace TelbeVo
{
  /// <summary>
  /// класа за визуализације на Profile view - дефинира
  /// DIV за непроменливиот дел и напбива групи и контроли користејќи ги помошните методи
  /// </summary>
  public class ObjectProfileControl : POControl
  {
    /// <summary>
    /// These are cached by the constructor: the profile, its view, and that view's object view,
    /// whose ContentRoot supplies the menu tree read by CreateContent.
    /// </summary>
    protected AlfaPresentationProfile profile = null;
    protected AlfaView view = null;
    protected AlfaObjectView objView = null;

    public ObjectProfileControl(IContentProvider anOwner, AlfaPresentationProfile anObj) : base(anOwner, anObj)
    {
      this.profile = anObj;
      this.view = profile.View;
      this.objView = view.ObjectView;
      this.ClassName = "jsobj";               
      // The jsobj class and the var_name attribute tie this element to the script variable that
      // AddEmbededScripts emits under the same name, which is the profile Id.
      this.varName = profile.Id;
      this.Attributes["var_name"] = varName;
      this.Style["border"] = "0px";
      this.Style["overflow"] = "auto";
    }

    protected void AddEmbededScripts()
    {
      bool bootstrap = owner.IsMobileBrowser;
      // The current culture is cloned and saved so the finally block can restore it even if
      // building the script throws; String.Format below follows the temporary culture.
      this.curCulture = (CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
      try
      {
        System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo(127);
        StringBuilder ret = new StringBuilder();
        String js = "";

        // For a profile Id of pr7 this emits pr7 = new Profile("pr7", "pr7", "<control ID>"),
        // because varName and profile.Id are the same value.
        js = String.Format("{0} = new Profile(\"{0}\", \"{1}\", \"{2}\")", varName, profile.Id, this.ID);
        ret.AppendLine(js);

        owner.AddContentObject("", null, ret.ToString());
      }
      finally
      {
        System.Threading.Thread.CurrentThread.CurrentCulture = this.curCulture;
      }
    }

    public override void CreateContent(Boolean bInsertScript)
    {
      if (profile.View == null)
        return;

      AlfaButton menuButton = objView.ContentRoot;
     
      // Counts the menu items that are neither Profile nor Cockpit entries; if only those exist,
      // no navigation section is rendered at all.
      int navigationButtonsCount = 0;
      for (int i = 0; i < menuButton.MenuItems.Count; i++)
      {
        var menuItem = menuButton.MenuItems[i];
        if (menuItem.View.Equals("Profile") || menuItem.View.Equals("Cockpit"))
        {          
        }
        else
          navigationButtonsCount++;
      }

      ClientKeyNavHelper.EnableKeyNavigation(this, "ckn_objprofile", Tr.Translate("Object Profile View"));

      // Attributes come before navigation, followed by a clearing div so floated groups do not run
      // into the link blocks.
      if (profile.AttributeView != null)
      {
        CreateAttributes(this);
        this.Controls.Add(GenericControl.CreateClearDiv());
      }

      if (navigationButtonsCount > 0)
      {
        // create navigations
        for (int i = 0; i < menuButton.MenuItems.Count; i++)
        {
          var menuItem = menuButton.MenuItems[i];
          // Unlike the counting loop, Profile and Cockpit entries are skipped here only when the
          // view type is None; otherwise they fall through to the branches below.
          if (view.ViewType == AlfaViewType.None  && (menuItem.View.Equals("Profile") || menuItem.View.Equals("Cockpit")))
          {
          }
          else if (menuItem.Tag is AlfaWorkSpaceDef)
          {
            // A workspace item gets one group panel. The panel holds an optional caption and one
            // link per sub-item, each link followed by a clearing div.
            var pnlWorkSpace = CreateControl("div");
            pnlWorkSpace.ClassName = "vc_group";
            pnlWorkSpace.Style["width"] = "600px";
            pnlWorkSpace.Style["overflow-y"] = "visible";
            
            if(menuItem.View.Equals("WorkSpace") && !string.IsNullOrEmpty(menuItem.Caption))
            {
              var span = pnlWorkSpace.CreateControl("span");
              span.AddClass("workspace_cap");
              span.InnerText = menuItem.Caption.CleanInvalidXmlChars();
              // With ARIA enabled, the caption joins the tab order and is labelled with its own
              // text.
              if (owner.UseAria)
              {
                span.SetTabIndexAttribute(tabIndex++);
                span.AddClass(FocusMarkerClass);
                span.Attributes["aria-label"] = span.InnerText;
              }
              pnlWorkSpace.Controls.Add(GenericControl.CreateClearDiv());
            }
            for (int j = 0; j < menuItem.MenuItems.Count; j++)
            {
              var navItem = menuItem.MenuItems[j];

              CreateEntry(pnlWorkSpace, navItem);
              pnlWorkSpace.Controls.Add(GenericControl.CreateClearDiv());
            }
          }
          else // navigation button without subitems
          {
            // A navigation item without sub-items gets its own group panel containing a single
            // link.
            var pnlNav = CreateControl("div");
            pnlNav.ClassName = "vc_group";
            pnlNav.Style["width"] = "600px";
            pnlNav.Style["overflow-y"] = "visible";

            CreateEntry(pnlNav, menuItem);
            
            this.Controls.Add(GenericControl.CreateClearDiv());
          }          
        } 
      }

      if (bInsertScript)
        AddEmbededScripts();
    }

    /// <summary>
    /// Renders the button as an anchor only when its Tag is a view definition or a report; any
    /// other Tag produces nothing. The action is a prefixed string: a view definition named Map
    /// yields "GraphicView:Map", and a report yields "Report:" plus its Reference. The action is
    /// combined with the object's base reference and the button parameters to build the alfaview
    /// attribute.
    /// </summary>
    private void CreateEntry(GenericControl aParent, AlfaButton aBtn)
    {
      if ((aBtn.Tag is AlfaViewDef) || (aBtn.Tag is AlfaCore.AlfaReport))
      {
        var urlDiv = aParent.CreateControl("a");
        urlDiv.ClassName = "prf_view_link";
        urlDiv.Style["color"] = ColorTranslator.ToHtml(owner.GuiScheme.LinkForeColor);
        String action = "";
        if (aBtn.Tag is AlfaViewDef)
          action = action + "GraphicView:" + ((AlfaViewDef)(aBtn.Tag)).Name;
        else if (aBtn.Tag is AlfaCore.AlfaReport)
          action = action + "Report:" + ((AlfaCore.AlfaReport)(aBtn.Tag)).Reference;
        
        AlfaActionInfo actionInfo = new AlfaActionInfo();
        actionInfo.Reference = presObj.BaseReference;
        actionInfo.Parameters = aBtn.Parameters;
        actionInfo.View = action;
        String viAlfaViewAttr = ControlRenderingHelper.CreateViewNavigationLink(owner, "", actionInfo, 0, null);
        // The alfaview attribute is set only when the helper returns a non-empty value.
        if (!String.IsNullOrEmpty(viAlfaViewAttr))
        {
          urlDiv.Attributes["alfaview"] = viAlfaViewAttr;           
        }
        
        urlDiv.Style["cursor"] = "pointer";
        urlDiv.Style["pointer-events"] = "all";        
        urlDiv.Style["max-width"] = "";
        urlDiv.Style["min-width"] = "";
        // Each link takes the next value of the shared tab counter.
        urlDiv.SetTabIndexAttribute(tabIndex++);
       
        urlDiv.ID = aBtn.Id;
        // has_focus marks the selected button for the client side.
        if (aBtn.Selected)
          urlDiv.Attributes["has_focus"] = "true";
        var urlSpan = urlDiv.CreateControl("span");
        urlSpan.ClassName = "vc_cap_nav";
        urlSpan.InnerText = aBtn.Caption.CleanInvalidXmlChars();
        // A hint becomes a separate comment span in the parent, placed after the link below a
        // clearing div rather than inside the anchor.
        if (!string.IsNullOrEmpty(aBtn.Hint))
        {
          aParent.Controls.Add(GenericControl.CreateClearDiv());
          urlSpan = aParent.CreateControl("span");
          urlSpan.ClassName = "vc_comment";
          urlSpan.InnerText = aBtn.Hint.CleanInvalidXmlChars();
        }
      }
    }

    /// <summary>
    /// Only top-level GroupBox controls are rendered; other top-level control types are passed
    /// over. A group whose children are all hidden by ShowControl is skipped entirely, so no empty
    /// caption appears.
    /// </summary>
    private void CreateAttributes(GenericControl aPanel)
    {
      for (int i = 0; i < profile.AttributeView.Controls.Count; i++)
      {
        AlfaControl control = profile.AttributeView.Controls[i];
        if (control.Type.Equals("GroupBox"))
        {
          bool bAllHiden = true;
          for (int j = 0; j < control.Controls.Count; j++)
          {
            AlfaControl subControl = control.Controls[j];
            if (ShowControl(owner, subControl))
            {
              bAllHiden = false;
              break;
            }
          }
          if (bAllHiden)
            continue;

          var groupCaption = new AttributeGroupControl(owner, control);
          // The group control may use up tab indices while creating itself, so the counter is
          // handed to it and read back afterwards.
          groupCaption.TabIndex = this.tabIndex;
          groupCaption.Create();
          aPanel.Controls.Add(groupCaption);
          this.tabIndex = groupCaption.TabIndex;
          for (int j = 0; j < control.Controls.Count; j++)
          {
            AlfaControl subControl = control.Controls[j];
            if (!ShowControl(owner, subControl))
              continue;

            // The counter is advanced before each child and passed by reference, so the panel
            // factory can take further indices.
            tabIndex++;
            GenericControl subPanel = ViewPanel.CreateControl(owner, subControl, false, ref tabIndex);
            // A child that the factory cannot build is left out without any message.
            if (subPanel == null)
              continue;

            groupCaption.Controls.Add(subPanel);

            if (subControl.Type.Equals("ValueControl"))
            {
              if (subControl.SubType.Equals("AttributeQuery")) // read-only mode for query reports
              {
                // For attribute queries, the profile class goes on each inner element instead of
                // on the wrapping panel.
                foreach (GenericControl item in subPanel.Controls)
                  item.AddClass("vc_inprofile"); 
              }
              else
              {
                subPanel.AddClass("vc_inprofile");
              }
            }
            else 
            {
              // Anchor-type static texts are restyled to match the navigation links.
              if (subControl.Type.Equals("StaticText") && subControl.SubType.Equals("Anchor"))
              {
                var sAnchor = subPanel.GetFirstChildByTagName("a");
                if (sAnchor != null)
                {
                  sAnchor.AddClass("prf_view_link");
                  sAnchor.Style["margin"] = "0px";
                  sAnchor.Style["color"] = ColorTranslator.ToHtml(owner.GuiScheme.LinkForeColor);
                }
              }
              
              subPanel.AddClass("vc");
            }
            // InsertBreakAfter adds a clearing div after a child inside its group, or after the
            // whole group at the top level.
            if (subControl.ControlDef.InsertBreakAfter)
              groupCaption.Controls.Add(GenericControl.CreateClearDiv());
          }
          if (control.ControlDef.InsertBreakAfter)
            aPanel.Controls.Add(GenericControl.CreateClearDiv());
        }        
      }
    }

    /// <summary>
    /// Hides a control only when all three conditions hold: it is empty, its definition does not
    /// ask to show empty values, and the owner cannot edit it. An empty but editable control is
    /// therefore still shown so it can be filled in.
    /// </summary>
    private static bool ShowControl(IContentProvider anOwner, AlfaControl aControl)
    {
      bool show = true;
      if (aControl.IsEmpty && !aControl.ControlDef.ShowEmptyValue && !ValueControl.IsPropertyEditable(anOwner, aControl))
        show = false;
      return show;
    }
  }
}
