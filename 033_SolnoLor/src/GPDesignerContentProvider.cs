/*
 * Server-side content provider for the guide page designer. CreateContent checks the login,
 * creates the designer and builds the page and preview. HandleEvent turns each request into a
 * PresentationEvent and sends it to the designer or the base class. HandleDesignerResponse then
 * reads the designer's CommandResponse and queues content objects and scripts for the client:
 * tree, preview, grid, project combo, error table, toolbar state and messages. UploadFiles routes
 * an XML upload to the designer as a project command and passes image uploads to the base class.
 * The designer response is reset before each event and after it is applied, so one event's
 * response is not applied to another.
 */
using System;
using System.IO;
using QuanoLix;
using PrideRen;
using PrideRen.Expand;
using PrideRen.Html;
using TelbeVo;
using ZendeLin;
using AlfaCore;
using SolnoLor.Common;
using System.Collections.Generic;
using System.Globalization;
using static ZendeLin.GPDesigner;

namespace SolnoLor
{
  public class GPDesignerContentProvider : DesignerContentProvider
  {
    #region Constructors & Destructors

    public GPDesignerContentProvider(IAlfaRequestContext aContext, IAlfaSessionState aSessionState)
      : base(aContext, aSessionState)
    {
      this.appClientType = AppClientType.Standard;
    }

    public GPDesignerContentProvider(ContentProvider aProvider)
      : base(aProvider)
    {
      this.appClientType = AppClientType.Standard;
    }

    #endregion

    #region Content Creation

    /// <summary>
    /// Looked up from the application on every access instead of being stored. It is null when
    /// there is no application or the registered designer is not a GPDesigner.
    /// </summary>
    public GPDesigner Designer
    {
      get
      {
        GPDesigner designer = null;
        if (App != null)
        {
          WebDesignerBase webDesigner = AlfaExpandDesktop.GetDesigner(App);
          if (webDesigner != null && webDesigner is GPDesigner)
            designer = (GPDesigner)webDesigner;
        }

        return designer;
      }
    }

    public override void CreateContent()
    {
      // Clears the presentation manager first, so objects from an earlier page build do not stay
      // next to the new page.
      PresentationManager.Clear();

      // When LoginRequired(null) is true nothing below runs: the sub-session stays marked as first
      // access and no designer is created.
      if (LoginRequired(null))
        return;

      subSession.FirstAccess = false;

      // Created before the page and preview are built; UpdatePreview reads the Designer property
      // and does nothing when it yields null.
      designer = AlfaExpandDesktop.CreateGuidePageDesigner(App);

      CreatePageHtml();

      UpdatePreview(false);
    }

    /// <summary>
    /// Answers a request for the topics markup of one navigator item, whose id is the event
    /// argument. The item is rendered into a div and sent as the inner HTML of the element with
    /// that id, followed by a script calling the client's NavItemAfterSelect. The current page is
    /// cast to GPStartPage, so it must be a start page. The event is marked as succeeded even when
    /// no item matches, and then nothing is sent.
    /// </summary>
    private void GPGetTopicsPageMarkupDesign(PresentationEvent ev)
    {
      GPStartPage gpStartPage = (GPStartPage)Designer.Project.CurrentPage;

      ev.Type = PresentationEventType.ActionSucceeded;
      string navId = (string)ev.Arg;

      GPNavigatorItem navItem = gpStartPage.Navigator.FindItemById(navId);
      if (navItem != null)
      {
        GenericControl topicsPageContainer = new GenericControl("div");

        GPRenderer gpRenderer = new GPRenderer(gpStartPage, this, true);
        // 900 keeps these controls after the 500 and 700 tab indexes used by the preview renderer.
        gpRenderer.TabIndex = 900;
        gpRenderer.PicturesPath = Designer.Project.DesignRelativeImgDirectoryPath;

        gpRenderer.RenderTopicsPageContent(navItem, topicsPageContainer);

        var topicsContentObject = AddContentObject(navId, topicsPageContainer, "");
        topicsContentObject.HtmlInsertType = HtmlInsertType.InnerHtml;
        topicsContentObject.HtmlSourceType = HtmlSourceType.OuterHtml;

        // A content object with no control carries only a script; the same pattern is used
        // throughout this class.
        AddContentObject(navId, null, "window.guidePage.NavItemAfterSelect('" + navId + "');");
      }
    }

    const string SubsessionDesignerKey = "gpdes";

    #endregion

    #region Event Handling

    public override void HandleEvent()
    {
      // A new sub-session is handled as an expired session, and no event is read from the request.
      if (subSession.IsNew)
      {
        HandleSessionExpired();
        return;
      }

      // Any exception from the handlers goes to HandleException instead of leaving the request;
      // PutEventIntoResponce is then skipped.
      try
      {
        // Clears any response left from an earlier command before this event runs.
        Designer.ResetResponse();

        PresentationEvent ev = CreateEventFromRequest();
        // With no event, nothing is put into the response.
        if (ev == null)
          return;

        switch (ev.Type)
        {
          // Login gets no handling here beyond being put back into the response.
          case PresentationEventType.Login:
            break;

          case PresentationEventType.CTRL_Tab_SelectPage:
            // A tab chosen in the start view switches the view page instead of going back to the
            // designer.
            if (ev.SenderId == "GP_START_VIEW")
            {
              AlfaView aView = ((GPStartView)Designer.Project.CurrentPage).View as AlfaView;
              SwitchViewPage(aView, ev);
            }
            else
            {
              base.HandleEvent();
              HandleDesignerResponse(Designer, ev);
            }
            break;

          // Topics markup needs no designer response, so HandleDesignerResponse is not called.
          case PresentationEventType.GP_GetTopicsMarkup:
            GPGetTopicsPageMarkupDesign(ev);
            break;

          case PresentationEventType.Message_Close:
            // user_data holds comma-separated values whose first entry is the command to run after
            // a "yes". For example, "RereadMM,x" with result "yes" sets cmd to "RereadMM" and
            // executes it. The check below then also calls RereadMM and returns.
            string userData = ev.XmlAttributes["user_data"];
            if (!string.IsNullOrEmpty(userData))
            {
              string[] arr = userData.Split(new char[] { ',' });
              string cmd1 = arr[0];
              if (ev.Result == "yes")
              {
                ev.XmlAttributes["cmd"] = cmd1;
                ExecuteDesignerCommand(ev);
              }
            }

            // "ClearChanges" and "RereadMM" return early, so this event is not put into the
            // response; any other cmd falls through to the break.
            string cmd = ev.XmlAttributes["cmd"];
            if (!string.IsNullOrEmpty(cmd))
            {
              if (cmd == "ClearChanges")
              {
                ClearMMChanges(ev);
                return;
              }
              else if (cmd == "RereadMM")
              {
                RereadMM(ev);
                return;
              }
            }
            break;

          case PresentationEventType.PresentationObjectChanged:
            base.HandleEvent();

            // After the base handles the change, a "SaveModel" command also refreshes the project
            // node caption, the project combo and the toolbar state.
            string cmd2 = ev.XmlAttributes["cmd"];
            if (cmd2 == "SaveModel")
            {
              UpdateProjectNodeCaption();
              UpdateProjectCombo();
              EnableToolbarButtons();
            }

            break;

          // LinkSelected has no statements of its own, so it falls into the labels below and is
          // executed as a designer command too.
          case PresentationEventType.LinkSelected:

          case PresentationEventType.PresentationExecuteCommand:
          case PresentationEventType.GPSetCurrentPage:
          case PresentationEventType.GPAddModalPage:
          case PresentationEventType.GPAddPage:
          case PresentationEventType.GPDeletePage:
          case PresentationEventType.GPAddTopic:
            ExecuteDesignerCommand(ev);
            break;

          default:
            base.HandleEvent();
            HandleDesignerResponse(Designer, ev);
            break;
        }

        PutEventIntoResponce(ev);
      }
      catch (Exception ex)
      {
        HandleException(ex);
      }
    }

    private void ExecuteDesignerCommand(PresentationEvent ev)
    {
      // "CmDesignGuideView" opens the view designer for the selected node's tag and skips both
      // Designer.ExecuteCommand and HandleDesignerResponse. Every other command runs on the
      // designer, and its response is then applied.
      string cmd = ev.XmlAttributes["cmd"];
      if (!string.IsNullOrEmpty(cmd) && cmd == "CmDesignGuideView")
      {
        OpenViewDesigner(Designer.SelectedNode.Tag, Designer);
        return;
      }

      Designer.ExecuteCommand(ev);
      HandleDesignerResponse(Designer, ev);
    }

    protected override void HandleDesignerResponse(WebDesignerBase aDesigner, PresentationEvent ev)
    {
      // Nothing is applied for a user who is not logged in. The response is always read from the
      // Designer property, whatever aDesigner is passed.
      if (!subSession.IsUserLoggedIn())
        return;

      if (Designer != null)
      {
        CommandResponse resp = Designer.ExecutionResponse;
        if (resp != null)
        {
          switch (resp.Response)
          {
            case Response.UploadFilesFromFisk:
              // Builds a single-file upload form limited to ".xml". It carries the command name
              // "OnUploadProjectFromFiles", which UploadFiles looks for in its "_cmd" header to
              // send the file back to the designer.
              AlfaButton aButton = new AlfaButton(ButtonOperation.UploadFile);
              aButton.MultiSelect = false;
              ev.ActionInfo = new AlfaActionInfo(aButton);
              ev.FileExt = ".xml";
              ev.XmlAttributes["cmd"] = "OnUploadProjectFromFiles";

              CreateUploadFileForm(ev);
              break;
            case Response.ShowAddTopicDialog:
              ShowAddTopicDialog();
              break;

            default:
              DefaultCommand(resp, ev);
              break;
          }
        }

        // Resets after applying, so the same response is not applied twice.
        Designer.ResetResponse();
      }
    }

    private void DefaultCommand(CommandResponse resp, PresentationEvent ev)
    {
      if (resp != null)
      {
        // A full rebuild replaces the whole tree. Otherwise only the nodes the response lists are
        // rebuilt, and an empty list rebuilds none.
        if (resp.RebuildTree)
        {
          RecreateTree();
        }
        else
        {
          List<AlfaExplNode> nodes = resp.GetNodesToRebuild();
          for (int i = 0; i < nodes.Count; i++)
            RebuildTreeNode(nodes[i]);
        }

        // Asks the client tree to scroll its selection into view. This is skipped for page and
        // topic edits, for explorer selection and context-menu events, and when there is no
        // explorer.
        if (ev.Type != PresentationEventType.GPSetCurrentPage &&
            ev.Type != PresentationEventType.GPAddPage &&
            ev.Type != PresentationEventType.GPDeletePage &&
            ev.Type != PresentationEventType.GPAddTopic &&
            ev.Type != PresentationEventType.Explorer_SelectNode &&
            ev.Type != PresentationEventType.Explorer_GetCntxMenu &&
            Designer.Explorer != null)
        {
          string script = DesignTreeControl.GetJsVarName(Designer.ExplorerId) + ".EnsureSelectionVisible()";
          AddContentObject("", null, script);
        }

        // Selecting an explorer node always refreshes the preview, even when the response does not
        // ask for it. RewriteCssFile decides whether the design CSS is rewritten as well.
        if (resp.UpdatePreview || ev.Type == PresentationEventType.Explorer_SelectNode)
          UpdatePreview(resp.RewriteCssFile);

        if (resp.UpdateGrid)
          UpdateGrid();

        if (resp.UpdatePrjCombo)
          UpdateProjectCombo();

        if (resp.HideErrorPane)
          HideErrorPane();

        if (resp.InvalidLinks.Count > 0)
          UpdateInvalidLinks(resp);

        if (resp.MarkProjectChanged)
          UpdateProjectNodeCaption();

        if (resp.Menu != null)
        {
          DesignTreeControl.GetShowNodeMenuScript(this, resp.Menu, Designer.Explorer.SelectedNode.Id, Designer.ExplorerId, Designer.Id);
        }

        // Toolbar state is sent after every applied response, whatever flags it carries.
        EnableToolbarButtons();

        if (resp.MessageType != MessageType.None)
        {
          // A question becomes a yes/no prompt carrying PromptCommand; any other message type is
          // shown with an OK button.
          if (resp.MessageType == MessageType.Question)
            ShowPrompt(resp.MessageString, resp.PromptCommand);
          else
            ShowMessage(resp.MessageType, resp.MessageString);
        }
        SetSaveButtonState();
      }
    }

    private void RecreateTree()
    {
      // Replaces the inner content of the explorer element with a newly built tree; DisposeRoot is
      // set on this content object.
      DesignTreeControl aTreeControl = GPDesignerControl.CreateTree(Designer, this, null);
      var contentObject = AddContentObject(Designer.ExplorerId, aTreeControl, "");
      contentObject.HtmlInsertType = HtmlInsertType.InnerHtml;
      contentObject.HtmlSourceType = HtmlSourceType.OuterHtml;
      contentObject.DisposeRoot = true;
    }
    #endregion

    #region Uploads

    public override void UploadFiles()
    {
      // Only the first uploaded file is processed; with no files the call returns at once.
      IList<AlfaRequestFile> files = context.Files;
      if (files.Count < 1)
        return;

      string cmd = context.Headers["_cmd"];
      try
      {
        AlfaRequestFile requestFile = files[0];

        FileExtensionLists loader = DownloadManager.GetFileExtensionList(App.ModelSource);
        // The extension is checked against the model source's list before either branch below
        // runs.
        loader.CheckFileExtention(requestFile.FileName, null);


        if (!string.IsNullOrWhiteSpace(cmd) && cmd == "OnUploadProjectFromFiles")
        {
          string anExt = Path.GetExtension(requestFile.FileName);

          // The comparison ignores case, so "plan.XML" passes. A name with no extension gives an
          // empty string, which fails and throws.
          if (!anExt.Equals(".xml", StringComparison.InvariantCultureIgnoreCase))
            throw new AlfaSolutionException(Tr.Translate("An XML file is required."));

          PresentationEvent ev = new PresentationEvent();
          ev.Type = PresentationEventType.PresentationExecuteCommand;
          ev.XmlAttributes["cmd"] = cmd;
          // The stream of the first uploaded file becomes the argument that the designer command
          // reads.
          ev.Arg = context.Files[0].InputStream;
          ExecuteDesignerCommand(ev);
          return;
        }

        if (!GPImageFiles.IsImageAllowed(requestFile.FileName))
          throw new AlfaSolutionException(Tr.Translate("This file type is not allowed."));

        // Only images that pass GPImageFiles reach the base upload, and then the preview is
        // refreshed without rewriting the CSS.
        base.UploadFiles();
        UpdatePreview(false);
      }
      catch (Exception ex)
      {
        HandleException(ex);
      }
    }

    #endregion

    public static GenericControl CreateProjectsCombo(GPDesignerContentProvider anOwner, GenericControl aParentControl)
    {
      return GPDesignerContentHelper.CreateProjectsCombo(anOwner, anOwner.Designer, aParentControl);
    }

    #region Final Preview

    protected void GetPreviewContent(GPStartPageBase aGuidePage)
    {
      // A null page still sends an empty div, so any earlier preview in "_gpdviewpane" is
      // replaced.
      if (aGuidePage == null)
      {
        GenericControl tmpRoot = new GenericControl(this, "div");
        var emptyContent = AddContentObject("_gpdviewpane", tmpRoot, "");
        emptyContent.HtmlSourceType = HtmlSourceType.OuterHtml;
        emptyContent.HtmlInsertType = HtmlInsertType.InnerHtml;
        return;
      }

      bool isStartPage = aGuidePage is GPStartPage;

      GenericControl previewRoot = new GenericControl(this, "div");

      GPRenderer gpRenderer = new GPRenderer(aGuidePage, this, true);
      gpRenderer.TabIndex = 500;
      gpRenderer.PicturesPath = Designer.Project.DesignRelativeImgDirectoryPath;

      GenericControl viewContainer;

      if (HasTopMenu(aGuidePage))
      {
        GenericControl topBar = previewRoot.CreateControl("div");
        topBar.AddClass("gpSectionDiv");
        topBar.AddClass("_tm");

        topBar.Style["top"] = "0px";
        // The top bar's height and the view container's top offset use the same value. For
        // example, if GetTopMenuHeight returns 40, the bar is 40px high and the container starts
        // at 40px.
        topBar.Style["height"] = GetTopMenuHeight(aGuidePage).ToString(CultureInfo.InvariantCulture) + "px";

        gpRenderer.RenderTopMenu(topBar, aGuidePage.TopMenu);
      }

      if (isStartPage)
      {
        viewContainer = previewRoot.CreateControl("div");
      }
      else
      {
        // Any page that is not a GPStartPage is treated as a GPStartView, whose view is rendered
        // inside a ViewPanel.
        viewContainer = new ViewPanel(this, (aGuidePage as GPStartView).View as AlfaView);
        previewRoot.Controls.Add(viewContainer);
      }

      viewContainer.Style["position"] = "absolute";
      viewContainer.Style["top"] = (GetTopMenuHeight(aGuidePage)).ToString(CultureInfo.InvariantCulture) + "px";
      viewContainer.Style["bottom"] = "0px";

      // A fixed-width view is centred at the view's own width; otherwise the container stretches
      // from left 0 to right 0.
      if (!isStartPage && (aGuidePage as GPStartView).FixedWidth)
      {
        viewContainer.Style["margin-left"] = "auto";
        viewContainer.Style["margin-right"] = "auto";
        viewContainer.Style["width"] = ((aGuidePage as GPStartView).View as AlfaView).Width.ToString(CultureInfo.InvariantCulture) + "px";
      }
      else
      {
        viewContainer.Style["left"] = "0px";
        viewContainer.Style["right"] = "0px";
      }

      if (isStartPage)
      {
        viewContainer.ID = "_GP_container";

        ClientKeyNavHelper.EnableKeyNavigation(viewContainer, "", Tr.Translate("Guide Page Preview"));

        // Raised from 500 after the top menu is rendered, so the page content comes after the menu
        // in tab order.
        gpRenderer.TabIndex = 700;
        gpRenderer.RenderPage(viewContainer);
      }
      else
      {
        RenderGuideView((ViewPanel)viewContainer, (GPStartView)aGuidePage);
      }

      var contentObject = AddContentObject("_gpdviewpane", previewRoot, "");
      contentObject.HtmlSourceType = HtmlSourceType.OuterHtml;
      contentObject.HtmlInsertType = HtmlInsertType.InnerHtml;

      // The renderer's init script is sent after the markup content object; start pages also get
      // the script that restores the navigation state.
      string script = gpRenderer.GetPageInitScript();
      if (isStartPage)
      {
        script += GetRestoreNavStateScript();
      }

      AddContentObject("", null, script);
    }

    private void RenderGuideView(ViewPanel viewPanel, GPStartView aGuidePage)
    {
      viewPanel.CreateContent(true);
    }
    #endregion

    #region Explorers

    #endregion

    #region Tool Buttons

    private void EnableToolbarButtons()
    {
      // Tells the client which toolbar buttons to enable for the designer's current state.
      string script = POToolBar.GetEnablerScript(this, Designer);
      AddContentObject("", null, script);
    }
    #endregion

    #region Modals

    private void ShowPrompt(string aPromptString, string aCommand)
    {
      var ev = new PresentationEvent((IPresentationObject)null, PresentationEventType.Message_Show);
      ev.EventMessage = new EventMessage(aPromptString, MessageType.Question, MessageBoxButtons.YesNo);
      // The command travels as the event argument together with the yes/no question.
      ev.Arg = aCommand;

      CreateMessageFormFromEvent(ev);
    }

    private void ShowMessage(MessageType aMsgType, string aText)
    {
      PresentationEvent ev = new PresentationEvent((IPresentationObject)null, PresentationEventType.Message_Show);
      ev.EventMessage = new EventMessage(aText, aMsgType, MessageBoxButtons.OK);

      CreateMessageFormFromEvent(ev);
    }

    private void ShowAddTopicDialog()
    {
      AddTopicDialog nameDialog = new AddTopicDialog(this, Designer);
      // Places the dialog's tab indexes above those of the open modal level. For example,
      // ModalLevel 0 gives 4000 and ModalLevel 1 gives 7000.
      nameDialog.TabIndex = (PresentationManager.ModalLevel + 1) * 3000 + 1000;
      nameDialog.CreateContent(true);

      ModalDialogForm.ShowDialog(this, nameDialog);
    }
    #endregion

    protected void RebuildTreeNode(AlfaExplNode anExplNode)
    {
      DesignTreeControl.RebuildNode(this, Designer.Explorer, anExplNode, Designer.Id);
    }

    #region Controls update

    public void UpdatePreview(bool bUpdateCssFile)
    {
      // With no designer nothing is sent. Without a project or current page the pane is emptied.
      // When ShowPreviewInDesign is false the pane is emptied too, but the CSS can still be
      // rewritten.
      if (Designer != null)
      {
        if (Designer.Project != null && Designer.Project.CurrentPage != null)
        {
          GetPreviewContent(Designer.Project.ShowPreviewInDesign ? Designer.Project.CurrentPage : null);
          if (bUpdateCssFile)
            UpdateGPDesignCSS(Designer.Project);
        }
        else
          GetPreviewContent(null);
      }
    }

    private void UpdateGrid()
    {
      // The property grid control is built with the designer's GridId, so it replaces the inner
      // content of the element with that id.
      PropertyGridControl aGridControl = new PropertyGridControl(this, Designer.Grid);
      aGridControl.ID = Designer.GridId;
      aGridControl.CreateContent(true);

      var contentObject = AddContentObject(aGridControl.ID, aGridControl, "");
      contentObject.HtmlInsertType = HtmlInsertType.InnerHtml;
      contentObject.HtmlSourceType = HtmlSourceType.OuterHtml;
    }

    private void HideErrorPane()
    {
      string script = "js_GPD.ShowHideErrorPanel(false);" + Environment.NewLine;
      AddContentObject("", null, script);
    }

    private void UpdateInvalidLinks(CommandResponse resp)
    {
      // Adds one row per invalid link: a zero-based number, name and type, with the node id as an
      // attribute. For example, two links give rows numbered 0 and 1. The rows are appended to
      // "_gpderrortable", and then the error panel is shown and initialised.
      GenericControl errTable = CreateErrorTable(null);

      for (int i = 0; i < resp.InvalidLinks.Count; i++)
      {
        var lnk = resp.InvalidLinks[i];

        GenericControl row = errTable.CreateControl("tr");
        row.Attributes["nodeid"] = lnk.NodeId;

        GenericControl cell = row.CreateControl("td");
        cell.InnerText = i.ToString(CultureInfo.InvariantCulture);

        cell = row.CreateControl("td");
        cell.InnerText = lnk.Name;

        cell = row.CreateControl("td");
        cell.InnerText = lnk.Type;
      }

      var contentObject = AddContentObject("_gpderrortable", errTable, "");
      contentObject.HtmlInsertType = HtmlInsertType.AddItem;
      contentObject.HtmlSourceType = HtmlSourceType.OuterHtml;

      string script = "js_GPD.ShowHideErrorPanel(true);" + Environment.NewLine;
      script += "js_GPD.ErrorTableInit()";

      AddContentObject("", null, script);
    }

    public void UpdateProjectCombo()
    {
      // The combo is built inside a wrapper div. Only the div's inner HTML is sent, and it
      // replaces the whole "gpd_prjcbx" element.
      GenericControl combo = new GenericControl("div");
      CreateProjectsCombo(this, combo);

      var contentObject = AddContentObject("gpd_prjcbx", combo, "");
      contentObject.HtmlInsertType = HtmlInsertType.OuterHtml;
      contentObject.HtmlSourceType = HtmlSourceType.InnerHtml;
    }

    private void UpdateProjectNodeCaption()
    {
      // Skipped when there is no explorer. Otherwise the designer updates the caption, and then
      // only the project node is rebuilt on the client.
      if (Designer.Explorer != null)
      {
        Designer.UpdateProjectNodeCaption();
        RebuildTreeNodePartial(Designer, Designer.ProjectNode, false);
      }
    }

    public static GenericControl CreateErrorTable(GenericControl aParent)
    {
      return GPDesignerContentHelper.CreateErrorTable(aParent);
    }

    #endregion
  }
}
