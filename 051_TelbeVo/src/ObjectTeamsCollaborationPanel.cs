/*
 * Renders a floating popup panel that links a business object to an MS Teams channel.
 * CreateContent builds a header with an icon, a caption and a close button, then calls
 * CreateInnerView to fill the body. The body depends on whether the user is configured for Teams,
 * whether a team and channel are defined, and whether the channel exists and is accessible. When a
 * current collaboration can be shown, the toolbar and message area are hidden and a
 * TeamsCollaborationPane takes their place. A client script object named after the panel's encoded
 * ID is registered last, and the close button calls Close on it.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Html;
using System;
using System.Drawing;
using System.Globalization;
using System.Threading;

namespace TelbeVo
{
  public class ObjectTeamsCollaborationPanel : GenericControl
  {
    /// <summary>
    /// po holds the collaborations and answers the configuration and access queries. skin is the
    /// help-assistant window skin, used for the skin_name attribute and the accent border colour.
    /// </summary>
    private AlfaTeamsCollaborationDesktop po = null;
    private string varName = "";
    private AlfaGuiScheme.AutomatedHelpWindowSkin skin = null;

    public ObjectTeamsCollaborationPanel(IContentProvider anOwner, AlfaTeamsCollaborationDesktop anObject) : base(anOwner, "div")
    {      
      this.po = anObject;

      skin = anOwner.App.ModelSource.GuiScheme.GetWinSkin(AlfaGuiScheme.AutomatedWinSkinType.AutomatedHelpAssistant);
      AddClass("aut_popup_win_cont");
      // An object Id of p1 gives the element ID p1_panel; varName is the HTML-encoded form of that
      // ID and names the client script object.
      this.ID = anObject.Id + "_panel";
      this.AddClass("teams_obj_clbr_panel");
      // The horizontal position is set through helpers that also receive the owner's right-to-left
      // flag.
      this.SetRightPos("35px", anOwner.IsRTL);
      this.SetLeftPos("auto", anOwner.IsRTL);

      varName = owner.AntiXSS_HtmlEncode(this.ID);
      Attributes["varname"] = varName;      
      // The z-index is formatted with the invariant culture so no culture-specific digits reach
      // the style.
      Style["z-index"] = 15000.ToString(CultureInfo.InvariantCulture);
    }

    protected void AddEmbededScripts()
    {
      // The culture is saved here and restored in finally, even if building the script throws.
      CultureInfo saveCulture = (CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
      try
      {
        System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo(127);
        System.Text.StringBuilder ret = new System.Text.StringBuilder();
        string js = "";

        // For p1 this emits p1_panel = new TeamsObjClbrPanel("p1_panel", "p1", "p1_panel"); the
        // variable name and the element ID match unless HTML encoding changed characters.
        js = string.Format(CultureInfo.InvariantCulture, "{0} = new TeamsObjClbrPanel(\"{0}\", \"{1}\", \"{2}\");", varName, po.Id, this.ID);
        ret.AppendLine(js);

        owner.AddContentObject("", null, ret.ToString());
      }
      finally
      {        
        System.Threading.Thread.CurrentThread.CurrentCulture = saveCulture;
      }
    }

    /// <summary>
    /// The caption is the current collaboration's name, or a translated generic title when there is
    /// no current collaboration.
    /// </summary>
    private string GetCaptionText()
    {
      if (po.CurrentCollaboration != null)
        return po.CurrentCollaboration.Name.CleanInvalidXmlChars();
      else
        return Tr.Translate("Teams Collaboration");      
    }

    /// <summary>
    /// Builds the panel body in three stages. First it creates a toolbar with the optional
    /// NewObjectCollaboration button, plus a content div. Then the Teams checks set showPane and
    /// pick a message: an unconfigured user hides the pane, a team that is not defined hides it
    /// without a message, and a missing channel or missing access keeps the pane but flags a
    /// no-access view. Finally, a configured user sees either a hint to create a channel when none
    /// exists, or no create button when channels already exist.
    /// </summary>
    private void CreateInnerView(GenericControl parentDiv)
    {
      AlfaRefImageArray channelsArr = po.ObjectCollaborations;
      GenericControl toolbarDiv;

      var newToolbar = parentDiv.CreateControl("div");
      newToolbar.AddClass("po_toolbar");
      newToolbar.AddClass("teams_po_toolbar");
      newToolbar.AddClass("txt_po");

      var newChannelBtn = po.FindButtonByName("NewObjectCollaboration");
      GenericControl newChannelBtnControl = null;
      if (newChannelBtn != null)
      {
        newChannelBtnControl = TeamsCollaborationPane.CreateMainToolbarButton(newToolbar, newChannelBtn);
        newChannelBtnControl.AddClass("teams_obj_clbr_new_btn");
        newChannelBtnControl.AddClass("teams");
      }

      newToolbar.Controls.Add(GenericControl.CreateClearDiv());

      bool showPane = true;
      bool noTeamAccess = false;
      bool noChannel = false;
      
      var contentDiv = parentDiv.CreateControl("div");
      contentDiv.AddClass("teams_obj_clbr_content");

      if (!IsTeamsUserConfigured())
      {
        toolbarDiv = contentDiv.CreateControl("span");
        toolbarDiv.AddClass("teams_obj_clbr_text");
        string configMsg = "<b>" + Tr.Translate("The current user is not configured to access MS Teams.") + " </b>";
        if (!owner.App.ModelSource.User.IsReadOnlyUser)
        {
          configMsg += "<br />" + Tr.Translate("Going to the menu below your user name and performing 'Request MS Teams Authorization Code' might resolve this issue, in case you are just logged in with the wrong Microsoft account or having an outdated authorization code");
        }
        toolbarDiv.InnerHtml = configMsg;
        contentDiv.Controls.Add(GenericControl.CreateClearDiv());

        //also hide the common buttons
        if (newChannelBtnControl != null)
        {
          // An unconfigured user gets the create button disabled and hidden, on both the model
          // button and its rendered control, and the toolbar is hidden too; this happens only when
          // the button exists.
          newChannelBtn.Enabled = false;
          newChannelBtn.Visible = false;
          newChannelBtnControl.Visible = false;
          newToolbar.Visible = false;
        }

        showPane = false;       
      }
      else
      {
        var teamDefined = IsTeamDefined();
        if (!teamDefined)
        {
          showPane = false;        
        }
        else
        {
          // ChannelNotFound is checked before access, so a missing channel takes precedence over
          // an access problem.
          if (ChannelNotFound())
          {
            toolbarDiv = contentDiv.CreateControl("span");
            toolbarDiv.AddClass("teams_obj_clbr_text");
            toolbarDiv.InnerHtml = Tr.Translate("The current channel was not found in MS Teams.");
            showPane = true;
            noChannel = true;
          }
          else if (!IsTeamAccessible())
          {
            toolbarDiv = contentDiv.CreateControl("span");
            toolbarDiv.AddClass("teams_obj_clbr_text");
            showPane = true;
            noTeamAccess = true;
            toolbarDiv.InnerHtml = Tr.Translate("The current user does not have access to the MS Teams channel.");
          }          
        }
      }

      if (IsTeamsUserConfigured())
      {
        // When there are no collaborations yet, the body explains that the object is not
        // connected. If the create button is present and enabled, it also points the user to that
        // button by its translated caption.
        if (channelsArr.Count == 0)
        {
          toolbarDiv = contentDiv.CreateControl("span");
          toolbarDiv.AddClass("teams_obj_clbr_text");

          toolbarDiv.InnerText = Tr.Translate("This object is currently not connected to a channel in MS Teams.");

          if (!IsTeamsUserConfigured())
          {
            contentDiv.Controls.Add(GenericControl.CreateClearDiv());
            var toolbarDiv1 = contentDiv.CreateControl("span");
            toolbarDiv1.AddClass("teams_obj_clbr_text");
            string configMsg = "<p><b>" + Tr.Translate("The current user is not configured to access MS Teams.") + "</b></p>";
            configMsg += Tr.Translate("Going to the menu below your user name and performing 'Request MS Teams Authorization Code' might resolve this issue, in case you are just logged in with the wrong Microsoft account or having an outdated authorization code");
            toolbarDiv1.InnerHtml = configMsg;
          }

          contentDiv.Controls.Add(GenericControl.CreateClearDiv());

          if (newChannelBtnControl != null && newChannelBtn.Enabled)
          {
            toolbarDiv = contentDiv.CreateControl("span");
            toolbarDiv.AddClass("teams_obj_clbr_text");
            toolbarDiv.InnerHtml = string.Format(Tr.Translate(" Click the <b>{0}</b> button to connect to MS Teams."), Tr.TranslateMM(newChannelBtn.Caption));

            contentDiv.Controls.Add(GenericControl.CreateClearDiv());
          }
        }
        else
        {
          // When collaborations already exist, the create button and the toolbar are hidden,
          // leaving only the collaboration pane.
          if (newChannelBtn != null && IsTeamsUserConfigured())
          {
            newChannelBtn.Enabled = false;
            newChannelBtn.Visible = false;
            newChannelBtnControl.Visible = false;
            newToolbar.Visible = false;
          }
        }
      }
      // The message class is added only while the toolbar is still visible.
      if (newToolbar.Visible)
        contentDiv.AddClass("teams_obj_clbr_content_msg");

      // A pane is rendered only for a current collaboration while showPane is still true; it then
      // replaces the toolbar and the message area.
      if (po.CurrentCollaboration != null)
      {
        if (showPane == true)
        {
          if (newChannelBtnControl != null)
            newChannelBtnControl.Visible = false;
          newToolbar.Visible = false;
          contentDiv.Visible = false;
          TeamsCollaborationPane item = new TeamsCollaborationPane(owner, po);          
          parentDiv.Controls.Add(item);
          // For a missing channel or missing access, the pane shows its no-access content;
          // otherwise full content is created only when the user is configured and the team is
          // defined.
          if (noChannel | noTeamAccess)
          {
            item.CreateNoAccessContent(noChannel, noTeamAccess, true);
          }
          else
          {            
            if (IsTeamsUserConfigured() && IsTeamDefined())
            {
              item.CreateContent(true);
            }
          }
        }
      }
    } 

    public override void CreateContent(Boolean bInsertScript)
    {
      this.Attributes["skin_name"] = skin.WinClass.ToString();

      GenericControl panelHeader = CreateControl("div");
      panelHeader.Attributes["hdr"] = "";
      panelHeader.ClassName = "teams_obj_clbr_header";
      
      // With the accent-bar caption style, the panel gets a solid 4px border on its start side in
      // the skin's caption colour, and the header drops its own background and bottom border. The
      // !important flags let these values override stylesheet rules.
      if (owner.GuiScheme.WinCaptStyles.SecWin == AlfaGuiScheme.WindowsCaptionStyles.CaptionStyle.AccentBar)
      {
        Style[PageDirectionSupport.BorderLeftStyleProperty(owner)] = "Solid 4px " + ColorTranslator.ToHtml(skin.CaptionBackColor) + " !important";
        panelHeader.Style["background-color"] = "transparent !important";
        panelHeader.Style["border-bottom"] = "none !important";
      }
            
      var mainCaptionDiv = panelHeader.CreateControl("div");
      // mvgrip, hbtn and ifrp are marker attributes placed on the caption, close-button and body
      // divs.
      mainCaptionDiv.Attributes["mvgrip"] = "";
      var mainCaptionImg = mainCaptionDiv.CreateControl("img");
      var helpSkin = panelHeader.Owner.App.ModelSource.GuiScheme.GetWinSkin(AlfaGuiScheme.AutomatedWinSkinType.AutomatedHelpAssistant);
      mainCaptionImg.Attributes["src"] = AlfaRunTimeEnv.GetGalleryIconFullPath(helpSkin.ButtonPicture);
      mainCaptionImg.AddClass("torlafen_fleft");
      
      string captionText = GetCaptionText();
      if (!string.IsNullOrEmpty(captionText))
      {
        GenericControl captionSpan = mainCaptionDiv.CreateControl("span");
        captionSpan.AddClass("teams_clb_caption_span");
        captionSpan.InnerText = captionText;
        captionSpan.AddClass("torlafen_fleft");
      }

      var panHelpBtn = panelHeader.CreateControl("div");
      panHelpBtn.Attributes["hbtn"] = "";
      panHelpBtn.AddClass("torlafen_fright");
      GenericControl closeButtonImg = panHelpBtn.CreateControl("img");
      closeButtonImg.Attributes["src"] = AlfaRunTimeEnv.GetGalleryIconFullPath(helpSkin.CaptCrossPicture);
      // The close button calls Close on the client script object, which is registered here only
      // when bInsertScript is true.
      panHelpBtn.Attributes["onclick"] = varName + ".Close()";
      panHelpBtn.Tooltip = Tr.Translate("Click the button to close the MS Teams Collaboration panel");
      
      GenericControl panelContent = CreateControl("div");
      panelContent.Attributes["ifrp"] = "";
      CreateInnerView(panelContent);

      if (bInsertScript)
        AddEmbededScripts();

    }

    /// <summary>
    /// True only when po, its collaboration list and its current collaboration all exist, the list
    /// is non-empty, and the current collaboration has both a team Id and a channel Id.
    /// </summary>
    public bool IsTeamDefined()
    {
      bool result = false;
      if (po != null && po.ObjectCollaborations != null && po.ObjectCollaborations.Count > 0 && po.CurrentCollaboration != null)
      {
        if (!string.IsNullOrEmpty(po.CurrentCollaboration.TeamId) && !string.IsNullOrEmpty(po.CurrentCollaboration.ChannelId))
          result = true;
      }
      return result;
    }

    /// <summary>
    /// Returns false without asking po unless the user is configured and a team is defined, so an
    /// unconfigured user never reports a missing channel.
    /// </summary>
    public bool ChannelNotFound()
    {
      bool result = false;
      if (IsTeamsUserConfigured() && IsTeamDefined())
      {
        var channelNotFound = po.ChannelNotFound();
        result = channelNotFound;
      }
      return result;
    }

    /// <summary>
    /// Also returns false when the user is not configured or no team is defined; only otherwise is
    /// po asked whether the channel is accessible.
    /// </summary>
    public bool IsTeamAccessible()
    {
      bool result = (IsTeamsUserConfigured() && IsTeamDefined());
      if (result)
      {
        result = po.ChannelAccessible();
      }

      return result;
    }

    public bool IsTeamsUserConfigured()
    {
      var configured = po.UserConfigured();
      return configured;
    }
  }
}
