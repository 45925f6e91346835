/*
 * Builds a presentation object's toolbar from its RootButton menu tree and emits the client script
 * that drives it. CreateContent turns each visible top-level button into a button element carrying
 * data attributes (oper, js, button_event, submit_form, client_action), with a hidden dropdown
 * table for child items built by AddSubitems. It then adds an optional design-mode link and
 * right-floated image buttons, enables key navigation, and finally registers the scripts.
 * GetEnablerScript walks the whole button tree to produce a compact id:enabled:checked string that
 * the client object's EnableButtons method consumes, and it can be called separately to refresh
 * states.
 */
using System;
using System.Collections.Generic;
using System.Text;

using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;

using PrideRen;

namespace TelbeVo
{
  public class POToolBar : GenericControl
  {
    private AlfaPresentationObject po = null;
    private string varName = "";
    private AlfaIconType iconType = AlfaIconType.Small;
    private bool bShowDesignInfo = true;
    private string caption = "";

    public POToolBar(IContentProvider anOwner, AlfaPresentationObject anObj)
      : base(anOwner, "div")
    {
      po = anObj;
      // For an object id "7", the element ID is "7_ptb" and the script variable is "_ptb_7".
      ID = po.Id + "_ptb";
      varName = GetVarName(anObj);

      ClassName = "po_toolbar jsobj";
      Attributes["var_name"] = varName;

      Attributes["role"] = "toolbar";
      Attributes["aria-label"] = Tr.Translate("Presentation object toolbar");

      // Taken from the presentation object and used by GetPicture to choose between system .gif
      // icons and gallery icons.
      iconType = anObj.ToolbarIconType;
    }

    public AlfaIconType IconType
    {
      get { return iconType; }
      set { iconType = value; }
    }

    public bool ShowDesignInfo
    {
      get { return bShowDesignInfo; }
      set { bShowDesignInfo = value; }
    }

    public string Caption
    {
      get { return caption; }
      set { caption = value; }
    }

    public override void CreateContent(bool bInsertScript)
    {
      // Any non-empty ToolbarCaption gets a one-cell table rendered before the buttons.
      if (po.ToolbarCaption != "")
      {
        GenericControl ptbc = CreateControl("table");
        ptbc.AddClass("po_toolbar_capt");
        GenericControl tr = ptbc.CreateControl("tr");
        GenericControl td = tr.CreateControl("td");
        td.InnerText = po.ToolbarCaption;
      }

      GenericControl lastIcon = null;
      for (int i = 0; i < po.RootButton.MenuItems.Count; i++)
      {
        AlfaButton button = po.RootButton.MenuItems[i];
        // Hidden buttons and "-" separators are skipped at top level, and ShowLegend is never
        // rendered for business graphics.
        if (!button.Visible || button.Caption == "-")
          continue;

        if ((po is AlfaPresentationBusinessGraphics) && (button.Operation == ButtonOperation.ShowLegend))
          continue;

        GenericControl btnCtrl = CreateControl("button");
        btnCtrl.AddClass("po_toolbar_btn");
        btnCtrl.AddClass(FocusMarkerClass);
        btnCtrl.AddClass("torlafen_fleft");
        btnCtrl.ID = button.Id;
        btnCtrl.Attributes["role"] = "button";
        // Uses the running tabIndex counter and advances it, so buttons get increasing tab order
        // in menu order.
        btnCtrl.Attributes["tabindex"] = (tabIndex++).ToString();

        // Marked for form submission only when the button has both child items and action
        // definitions. Leaf buttons never get this attribute here.
        if (button.MenuItems.Count > 0 && button.ActionDefs.Count > 0)
          btnCtrl.Attributes["submit_form"] = "true";

        bool isPictureAdded = false;

        string captionText = Tr.TranslateMM(button.Caption).Trim();
        string hintText = Tr.TranslateMM(button.Hint);

        if (button.Picture != "")
        {
          GenericControl img = btnCtrl.CreateControl("img");
          img.Attributes["src"] = GetPicture(button.Picture, iconType);
          // Alt text prefers the translated hint and falls back to the caption.
          AddAltAttribute(img, hintText != "" ? hintText : captionText, owner);

          isPictureAdded = true;
          lastIcon = img;
        }

        if (button.Hint != "")
          btnCtrl.Attributes["title"] = hintText;

        btnCtrl.Attributes["oper"] = button.Operation.ToString();

        // On a mobile browser a button that has a picture shows no caption span, so it is
        // icon-only. Every other button gets the span.
        if ((!owner.IsMobileBrowser) || (!isPictureAdded))
        {
          GenericControl capSpan = btnCtrl.CreateControl("span");
          capSpan.ClassName = "po_toolbar_cap";

          // A button with neither caption nor picture shows its hint as caption text, so it is not
          // rendered empty.
          if (string.IsNullOrEmpty(captionText) && string.IsNullOrEmpty(button.Picture))
            captionText = Tr.TranslateMM(button.Hint).Trim();

          capSpan.InnerText = captionText.CleanInvalidXmlChars();

          // aria-label is set only inside this block, so icon-only mobile buttons get no
          // aria-label here.
          btnCtrl.Attributes["aria-label"] = captionText != "" ? captionText : hintText;
        }

        if (!string.IsNullOrEmpty(button.JavaScript))
          btnCtrl.Attributes["js"] = button.JavaScript;

        if (button.ClientEvent.HasContent())
        {
          btnCtrl.Attributes["button_event"] = button.ClientEvent;
        }

        // Only when the button's DelegatingOwner is a presentation object is its id passed to the
        // client as sender-id.
        AlfaPresentationObject pres = button.DelegatingOwner as AlfaPresentationObject;
        if (pres != null)
        {
            btnCtrl.Attributes["sender-id"] = pres.Id;
        }

        // The "c" text marks the dropdown arrow, and ddid (set in AddSubitems) links the button to
        // its hidden submenu.
        if (button.MenuItems.Count > 0)
        {
          btnCtrl.Attributes["aria-haspopup"] = "true";
          GenericControl dd = btnCtrl.CreateControl("span");
          dd.ClassName = "po_toolbar_dd";
          dd.InnerText = "c";

          AddSubitems(btnCtrl, button);
        }

        // client_action is set only on leaf buttons. Dropdown buttons never carry it.
        if ((button.MenuItems.Count == 0) && button.IsClientAction)
        {
            btnCtrl.Attributes["client_action"] = "1";
        }
      }

      // Only the last picture added gets the onload handler, so OnResize runs once that image has
      // loaded.
      if (lastIcon != null)
      {
        lastIcon.Attributes["onload"] = varName + ".OnResize();";
      }

      // In design mode, a link opening DesignInfo.aspx in a new tab is added, with the object id
      // and sub-session uid in the query string and the object name in brackets.
      if (po.Application.WebAppMode == AlfaWebAppMode.Design && bShowDesignInfo)
      {
        GenericControl lbl = CreateControl("span");
        lbl = CreateControl("a");
        lbl.Attributes["href"] = string.Format("DesignInfo.aspx?poid={0}&ssg={1}", po.Id, owner.SubSessionUid);
        lbl.Attributes["target"] = "_blank";
        lbl.Attributes["tabindex"] = "-1";

        lbl.ClassName = "view_syscap";
        lbl.Style["cursor"] = "pointer";
        lbl.AddClass("torlafen_fright");
        lbl.Style["margin"] = "6px 10px 0px 10px";
          lbl.AddClass("torlafen_fright");

        string labelText = "[" + po.Name.CleanInvalidXmlChars() + "]";
        lbl.InnerText = labelText;
      }


      // Each right-side button is a bare img whose onclick runs the button's JavaScript directly,
      // floated right.
      if (po.ToolbarRightButtos.Count > 0)
      {

        for (int i = 0; i < po.ToolbarRightButtos.Count; i++)
        {
          AlfaButton button = po.ToolbarRightButtos[i];

          GenericControl btnCtrl = CreateControl("img");
          btnCtrl.AddClass("po_toolbar_right_btn");
          btnCtrl.AddClass("torlafen_fright");

          // The icon type 0 is cast to TorlafenIconType here.
          btnCtrl.Attributes["src"] = AlfaRunTimeEnv.GetGalleryIconFullPath(button.Picture, 0);
          btnCtrl.Attributes["onclick"] = button.JavaScript;
          btnCtrl.Tooltip = button.Hint;
          // An element ID is assigned only when the button has a non-empty id.
          if (!string.IsNullOrEmpty(button.Id))
            btnCtrl.ID = button.Id;
        }
      }

      // Key navigation is enabled after every child is created.
      ClientKeyNavHelper.EnableKeyNavigation(this, "ckn_potoolbar", Tr.Translate("Presentation Toolbar"));

      Attributes["var_name"] = varName;
      // Unlike POTool, scripts are registered after the markup is built.
      if (bInsertScript)
        AddEmbededScripts();
    }

    public static string GetVarName(AlfaPresentationObject anObj)
    {
      return "_ptb_" + anObj.Id;
    }

    /// <summary>
    /// Produces one EnableButtons call covering every visible button at every nesting depth, not
    /// only the top level.
    /// </summary>
    public static string GetEnablerScript(IContentProvider anOwner, AlfaPresentationObject anObj)
    {
      string res = "";

      List<AlfaButton> itemList = new List<AlfaButton>();

      for (int i = 0; i < anObj.RootButton.MenuItems.Count; i++)
      {
        AlfaButton b = anObj.RootButton.MenuItems[i];
        if (!b.Visible)
          continue;

        if ((anObj is AlfaPresentationBusinessGraphics) && (b.Operation == ButtonOperation.ShowLegend))
          continue;

        itemList.Add(b);
      }

      // The list works as a queue (take from the front, append children at the back), so buttons
      // are listed breadth-first: all top-level items, then their children.
      while (itemList.Count > 0)
      {
        AlfaButton button = itemList[0];
        itemList.RemoveAt(0);

        if (!button.Visible)
          continue;

        // Separators add no entry, but their visible children are still queued below.
        if (button.Caption != "-")
        {

          if (res != "")
            res += ";";

          string enabled = "0";

          // Enabled when the view is in test mode and the button is not design-time only, or when
          // IsButtonEnabled is true. Either way, a Setting button on a "DevExpressPivotLayout"
          // object stays disabled.
          if ((anObj.View != null && ((AlfaPresentationObject)anObj.View).TestMode != AlfaViewTestMode.None && button.ApplyTo != "DesignTime")
              || anObj.IsButtonEnabled(button))
            if ((button.Operation != ButtonOperation.Setting) || !"DevExpressPivotLayout".Equals(anObj.Tag))
              enabled = "1";

          res += button.Id + ":" + enabled;


          // Each entry is id:enabled:checked, so an enabled unchecked A and a disabled checked B
          // give "A:1:0;B:0:1".
          res += ":" + (button.Checked ? "1" : "0");
        }


        for (int i = 0; i < button.MenuItems.Count; i++)
        {
          AlfaButton item = button.MenuItems[i];
          if (!item.Visible)
            continue;

          itemList.Add(item);
        }

      }

      // For object id "7" this gives _ptb_7.EnableButtons("A:1:0;B:0:1");
      String sRes = GetVarName(anObj) + ".EnableButtons(\"" + res + "\");";

      return sRes;
    }

    /// <summary>
    /// Builds a hidden table with one row per visible child. Rows are not nested further, because
    /// this method does not recurse into a child's own items.
    /// </summary>
    protected void AddSubitems(GenericControl aBtnCtrl, AlfaButton aBtn)
    {
      GenericControl subMenu = aBtnCtrl.CreateControl("table");

      subMenu.AddClass("ddmenu_table");
      subMenu.AddClass("has_limages");
      subMenu.AddClass("po_submenu");

      // The table ID is the button ID plus "_dd", stored on the button as ddid for the client to
      // find the dropdown.
      subMenu.ID = aBtnCtrl.ID + "_dd";
      aBtnCtrl.Attributes["ddid"] = subMenu.ID;
      subMenu.Style["display"] = "none";

      for (int i = 0; i < aBtn.MenuItems.Count; i++)
      {
        AlfaButton item = aBtn.MenuItems[i];
        if (!item.Visible)
          continue;

        // A separator row gets the _sep class and no id, button or action attributes.
        bool isSep = (item.Caption == "-");

        GenericControl tr = subMenu.CreateControl("tr");
        if (!isSep)
        {
          tr.ID = item.Id;
          tr.AddClass("_it");

          if (item.Checked)
            tr.Attributes["checked"] = "true";

          // A child item needs only action definitions to be marked for submission, unlike the
          // top-level check, which also requires subitems.
          if (item.ActionDefs.Count > 0)
            tr.Attributes["submit_form"] = "true";


          if (item.IsClientAction)
          {
              tr.Attributes["client_action"] = "1";
          }
        }
        else
          tr.AddClass("_sep");

        GenericControl leftTd = tr.CreateControl("td");

        GenericControl mBtn = null;
        if (!isSep)
        {

          mBtn = leftTd.CreateControl("button");

          if (!string.IsNullOrEmpty(item.JavaScript))
            tr.Attributes["js"] = item.JavaScript;

          if (item.ClientEvent.HasContent())
          {
              tr.Attributes["button_event"] = item.ClientEvent;
          }


          string capText = Tr.TranslateMM(item.Caption).Trim();
          if (string.IsNullOrEmpty(capText))
            capText = Tr.TranslateMM(item.Hint).Trim();


          // Items without a picture get a nil.gif image, so every row has an image in its left
          // cell.
          GenericControl imgCtrl = mBtn.CreateControl("img");
          if (item.Picture != "")
            imgCtrl.Attributes["src"] = GetPicture(item.Picture, iconType);
          else
          {
            imgCtrl.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("nil.gif");
          }

          AddAltAttribute(imgCtrl, capText, owner);

          GenericControl lbl = tr.CreateControl("td");

          lbl.AddClass("label");

          // The caption button has role menuitem and tab index -1, which leaves it out of normal
          // tab order.
          mBtn = lbl.CreateControl("button");
          mBtn.InnerText = capText.CleanInvalidXmlChars();
          mBtn.Attributes["role"] = "menuitem";
          mBtn.SetTabIndexAttribute(-1);

          if (item.Hint != "")
          {
            lbl.Attributes["title"] = Tr.TranslateMM(item.Hint);
          }
        }
        else
        {
            // A separator's single cell spans both columns and holds an empty div.
            leftTd.Attributes["colspan"] = "2";
          GenericControl img = leftTd.CreateControl("div");
        }
      }
    }

    /// <summary>
    /// For Small icons the name gets ".gif" appended and resolves to a system icon, while other
    /// types resolve through the gallery with that type.
    /// </summary>
    private static string GetPicture(string aPictName, AlfaIconType aType)
    {
      string res = "";
      if (aType == AlfaIconType.Small)
        res = AlfaRunTimeEnv.GetSystemIconFullPath(aPictName + ".gif");
      else
        res = AlfaRunTimeEnv.GetGalleryIconFullPath(aPictName, aType);

      return res;
    }

    protected void AddEmbededScripts()
    {
      StringBuilder scripts = new StringBuilder();

      string script = "";
      // For object id "7": _ptb_7 = new POToolBar("_ptb_7", "7_ptb", "7"). The statement has no
      // semicolon, and AppendLine ends the line.
      script = String.Format("{0} = new POToolBar(\"{0}\", \"{1}\", \"{2}\")", varName, this.ID, po.Id);
      scripts.AppendLine(script);

      // The object is created first, because the EnableButtons and SetupClicks lines that follow
      // call methods on it.
      scripts.AppendLine(GetEnablerScript(owner, po));
      scripts.AppendLine(varName + ".SetupClicks();");

      owner.AddContentObject("", null, scripts.ToString());
    }
  }
}
