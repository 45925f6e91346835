/*
 * Builds the server-side markup for a collaboration desktop's discussion pane and handles the
 * events that change it. CreateContent makes an info section (hidden title, topic owner, object
 * bookmark, description, tags, Details button) and a chat section. The chat section holds one
 * table per dataset row, built by AddPostItem, plus an input area while the collaboration is open.
 * It can also add a script that creates the client-side object. HandleCollaborationMessage applies
 * an event to the desktop, then rebuilds the whole pane and hands it to the content provider.
 * DownloadDiscussion writes a standalone HTML page from GetDiscussionDownloadHTML to a temporary
 * file and offers it for download.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Web;
using System.IO;
using AlfaCore;
using QuanoLix;
using PrideRen;
using PrideRen.Html;

namespace TelbeVo
{
  /// <summary>
  /// Pane control bound to one collaboration desktop. Each instance renders once through
  /// CreateContent, and every change is shown by building a fresh instance rather than updating
  /// this one.
  /// </summary>
  public class CollaborationPane : POControl
  {
    /// <summary>
    /// Name of the client-side variable the embedded script assigns. The onclick handlers in
    /// FillChatPane spell the same name literally ("_discuss_pane."), so renaming this constant
    /// means editing those strings too.
    /// </summary>
    public const String JsVarName = "_discuss_pane";

    /// <summary>
    /// ID of the hidden div that FillChatPane always creates and that AddEmbededScripts passes to
    /// the client constructor. Both places read this constant, so they stay in step.
    /// </summary>
    public const string HiddenDivId = "_dhf_div";

    /// <summary>
    /// Post rows of the desktop, one row per post, read by FillChatPane. When null, the chat
    /// section holds only the hidden div.
    /// </summary>
    protected AlfaDataSet ds = null;

    /// <summary>
    /// The constructor's desktop viewed as AlfaInternalCollaborationDesktop. Every fill method and
    /// the embedded script read from this object.
    /// </summary>
    protected AlfaInternalCollaborationDesktop poCollObj = null;

    /// <summary>
    /// Marks the pane with the cllb_pane class and the fixed ID "dscuss_pane".
    /// HandleCollaborationMessage uses the same string when it re-adds a rebuilt pane. The dataset
    /// is taken once here, so rows added later only show up in a new instance.
    /// </summary>
    public CollaborationPane(IContentProvider anOwner, AlfaCollaborationDesktop aPresCollObj) :
    base(anOwner, aPresCollObj)
    {
      AddClass("cllb_pane");
      ID = "dscuss_pane";
      poCollObj = aPresCollObj as AlfaInternalCollaborationDesktop;
      ds = aPresCollObj.DataSet;
    }

    /// <summary>
    /// Builds the info div first and then the chat div, so the info section comes first among the
    /// pane's children. Pass bInsertScript as true to also register the client constructor script.
    /// The event handler always does this when it rebuilds the pane.
    /// </summary>
    public override void CreateContent(bool bInsertScript)
    {
      GenericControl infoPane = CreateControl("div");
      infoPane.AddClass("info_pane");
      FillInfoPane(infoPane);

      GenericControl collPane = CreateControl("div");
      collPane.AddClass("chat_pane");
      FillChatPane(collPane);

      if (bInsertScript)
        AddEmbededScripts();
    }

    /// <summary>
    /// Does nothing when there is no current collaboration. Otherwise each block below is added
    /// only when its data exists: owner info needs a non-empty owner that resolves to user info,
    /// and the description block needs a non-empty description.
    /// </summary>
    private void FillInfoPane(GenericControl infoPane)
    {
      CollaborationInfo collInfo = poCollObj.CurrentCollaboration;
      if (collInfo != null)
      {
        // Created on the pane itself, not inside infoPane, and hidden. It carries the
        // collaboration name in the markup under the ID "newcap" without showing it.
        GenericControl titleSpn = CreateControl("span");
        titleSpn.ID = "newcap";
        titleSpn.InnerText = collInfo.Name;
        titleSpn.Style["display"] = "none";

        if (!collInfo.Owner.IsEmpty)
        {
          CollaborationUserInfo usInfo = poCollObj.GetUserInfo(collInfo.Owner);
          if (usInfo != null)
          {
            // Owner row, a two-column table: the owner's picture, then a text cell with the
            // caption and name. The IsRTL flag goes along with each horizontal offset so positions
            // follow the page direction.
            GenericControl userInfo = infoPane.CreateControl("div");
            userInfo.AddClass("usrinf");
            userInfo.SetLeftPos("20px", owner.IsRTL);
            GenericControl tbl = userInfo.CreateControl("table");
            GenericControl tbl_dfs = tbl.CreateControl("colgroup");
            tbl_dfs.CreateControl("col");
            tbl_dfs.CreateControl("col");
            GenericControl tbl_rw = tbl.CreateControl("tr");
            GenericControl tbl_cl = tbl_rw.CreateControl("td");
            GenericControl img = tbl_cl.CreateControl("img");
            // An empty picture value falls back to the system UnknownPerson.png icon, so the img
            // never gets an empty src.
            if (!string.IsNullOrEmpty(usInfo.Picture))
              img.Attributes["src"] = AlfaRunTimeEnv.GetTmpRelFilePath(usInfo.Picture);
            else
              img.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("UnknownPerson.png");
            img.AddClass("clbreflink clbruser");
            // The clbreflink classes together with the alfaref attribute tag elements that carry
            // an object reference. The same pattern is repeated for users, bookmarks and documents
            // throughout this file.
            img.Attributes["alfaref"] = usInfo.Reference.ToString();

            tbl_cl = tbl_rw.CreateControl("td");
            tbl_cl.AddClass("txt");
            tbl_cl.SetLeftPadding("10px", owner.IsRTL);
            
            GenericControl hdrSpan = tbl_cl.CreateControl("span");
            hdrSpan.AddClass("ipcap");
            hdrSpan.InnerText = Tr.Translate("Topic Owner") + ": ".CleanInvalidXmlChars();
            GenericControl usrSpan = tbl_cl.CreateControl("span");
            usrSpan.AddClass("clbreflink clbruser");
            usrSpan.Attributes["alfaref"] = usInfo.Reference.ToString();
            usrSpan.InnerText = usInfo.Name.CleanInvalidXmlChars();

            // The object bookmark is shown only for object-based collaborations that have one. An
            // empty text cell is added first, and the bookmark span goes in the cell after it,
            // referencing the desktop's base reference.
            if (poCollObj.CollaborationType == CollaborationType.ObjectBased &&
                collInfo.ObjectBookmark != null)
            {
              tbl_cl = tbl_rw.CreateControl("td");
              tbl_cl.AddClass("txt");

              tbl_cl = tbl_rw.CreateControl("td");
              tbl_cl.AddClass("txt");
              GenericControl bmkSpan = tbl_cl.CreateControl("span");
              bmkSpan.AddClass("clbreflink clbrbmk");
              bmkSpan.Attributes["alfaref"] = poCollObj.BaseReference.ToString();
              bmkSpan.InnerText = collInfo.ObjectBookmark.Caption.CleanInvalidXmlChars();
            }
          }
        }

        if (!string.IsNullOrEmpty(collInfo.Description))
        {
          GenericControl dsDiv = infoPane.CreateControl("div");
          dsDiv.AddClass("txt");
          dsDiv.SetLeftPos("80px", owner.IsRTL);
          dsDiv.SetRightPos("0px", owner.IsRTL);
          GenericControl dspSpan = dsDiv.CreateControl("div");
          dspSpan.AddClass("descr");
          dspSpan.InnerText = collInfo.Description.CleanInvalidXmlChars();

          // Tags are shown under the description, so they appear only when a description exists.
          // Each tag becomes its own span prefixed with "#", and a trailing space is added to
          // every span except the last. For example, tags "x" and "y z" give "#x " and then "#y" +
          // "z" with the blank replaced by Utils.ReplaceBlanksWithHtmlNbsp.
          if (collInfo.Tags != null && collInfo.Tags.Count > 0)
          {
            GenericControl divTg = dsDiv.CreateControl("div");
            divTg.AddClass("tags");
            for (int i = 0; i < collInfo.Tags.Count; i++)
            {
              string tagStr = collInfo.Tags[i];
              GenericControl tgSpan = divTg.CreateControl("span");
              string str = "#" + Utils.ReplaceBlanksWithHtmlNbsp(tagStr);
              if (i < collInfo.Tags.Count - 1)
                str += " ";
              tgSpan.InnerText = str;
            }

          }
        }

        // The Details button appears only when the desktop has an "Edit" button and that button is
        // enabled. The btnid attribute carries that button's Id so the client can act on it.
        AlfaButton btn = poCollObj.FindButtonByName("Edit");
        if (btn != null && btn.Enabled)
        {
          GenericControl btnDiv2 = infoPane.CreateControl("button");
          btnDiv2.ID = "clbr_details";
          btnDiv2.AddClass("dtls");
          btnDiv2.SetLeftPos("16px", owner.IsRTL);
          btnDiv2.InnerText = Tr.Translate("Details");
          btnDiv2.Attributes["btnid"] = btn.Id;
        }
      }
    }

    /// <summary>
    /// The hidden div is added before the null check, so it exists even when there is no dataset
    /// and the script's reference to it always resolves.
    /// </summary>
    private void FillChatPane(GenericControl chatPane)
    {
      GenericControl emptyDiv = chatPane.CreateControl("div");
      emptyDiv.ID = CollaborationPane.HiddenDivId;
      emptyDiv.Style["display"] = "none";

      if (ds == null)
        return;

      GenericControl feedPane = chatPane.CreateControl("div");
      feedPane.AddClass("feed_pane");
      // Posts are appended in dataset order, one chat_item table per row, using the same static
      // builder that other callers can use for a single row.
      for (int i = 0; i < ds.Count; i++)
      {
        AddPostItem(feedPane, poCollObj, i);
      }

      // The splitter and input area exist only while the collaboration is open. The "smaller"
      // class on the feed marks that it shares the space with them. A closed collaboration renders
      // read-only.
      if (poCollObj.IsCollaborationOpen())
      {
        feedPane.AddClass("smaller");

        GenericControl splitter = chatPane.CreateControl("div");
        splitter.AddClass("splitter_bar");

        GenericControl inputPane = chatPane.CreateControl("div");
        inputPane.AddClass("input_pane");

        GenericControl toolBar = inputPane.CreateControl("div");
        toolBar.AddClass("chtoolbar");

        GenericControl btnDiv;
        // Each of the three toolbar icons is added only when the desktop exposes a button with
        // that name. Its title and btnid come from that button. The download icon further down is
        // added unconditionally.
        AlfaButton btn = poCollObj.FindButtonByName("AddBookmark");
        if (btn != null)
        {
          btnDiv = toolBar.CreateControl("img");
          btnDiv.Attributes["src"] = AlfaRunTimeEnv.GetGalleryIconFullPath("AddObject");
          btnDiv.ID = "chatAddBookmarkBtn";
          btnDiv.Attributes["title"] = btn.Hint;
          btnDiv.Attributes["btnid"] = btn.Id;
        }
        btn = poCollObj.FindButtonByName("AddDocument");
        if (btn != null)
        {
          btnDiv = toolBar.CreateControl("img");
          btnDiv.Attributes["src"] = AlfaRunTimeEnv.GetGalleryIconFullPath("AttachDocument");
          btnDiv.ID = "chatAddDocBtn";
          btnDiv.Attributes["title"] = btn.Hint;
          btnDiv.Attributes["btnid"] = btn.Id;          
        }
        btn = poCollObj.FindButtonByName("AddUser");
        if (btn != null)
        {
          btnDiv = toolBar.CreateControl("img");
          btnDiv.Attributes["src"] = AlfaRunTimeEnv.GetGalleryIconFullPath("AddUser");
          btnDiv.ID = "chatAddUserBtn";
          btnDiv.Attributes["title"] = btn.Hint;
          btnDiv.Attributes["btnid"] = btn.Id;
        }

        btnDiv = toolBar.CreateControl("img");
        btnDiv.Attributes["src"] = AlfaRunTimeEnv.GetGalleryIconFullPath("DownloadContent");
        btnDiv.ID = "chatDnlContBtn";
        btnDiv.Attributes["title"] = Tr.Translate("Download collaboration content.");

        // The message box is offset 20px from the leading edge and 100px from the trailing edge,
        // which leaves room for the Post button.
        GenericControl msgInput = inputPane.CreateControl("div");
        msgInput.AddClass("txtdiv");
        msgInput.SetLeftPos("20px", owner.IsRTL);
        msgInput.SetRightPos("100px", owner.IsRTL);

        GenericControl post_input = msgInput.CreateControl("textarea");
        post_input.SetPlaceholderAttribute(Tr.Translate("Type a message here"));
        post_input.ID = "txt_inpt_postmsg";

        GenericControl post_btn = inputPane.CreateControl("button");
        post_btn.ID = "_discuss_send";
        post_btn.SetRightPos("16px", owner.IsRTL);
        post_btn.InnerText = Tr.Translate("Post");

        // The list of pending attachments appears only when at least one temporary bookmark,
        // document or user exists. The message box is then pulled in to 400px from the trailing
        // edge so the list fits beside it.
        if (poCollObj.TempBookmarks.Count > 0 || poCollObj.TempDocuments.Count > 0 ||
            poCollObj.TempUsers.Count > 0)
        {
          GenericControl linkDiv = inputPane.CreateControl("div");
          linkDiv.AddClass("linkdiv");
          linkDiv.SetRightPos("16px", owner.IsRTL);
          GenericControl tbl = linkDiv.CreateControl("table");
          GenericControl tbl_dfs = tbl.CreateControl("colgroup");
          tbl_dfs.CreateControl("col");

          tbl = tbl.CreateControl("tbody");

          msgInput.SetRightPos("400px", owner.IsRTL);

          // Every pending item gets a row with a remove cell and a name cell. The remove cell's
          // onclick calls the client object's RemoveBookmark, RemoveDocument or RemoveUser with
          // the item's reference as a quoted string. The three loops differ only in that call and
          // the title prefix.
          for (int i = 0; i < poCollObj.TempBookmarks.Count; i++)
          {
            AlfaRefImage ri = poCollObj.TempBookmarks[i];

            GenericControl tbl_rw = tbl.CreateControl("tr");
            GenericControl tbl_cl = tbl_rw.CreateControl("td");
            tbl_cl.AddClass("removelink");
            tbl_cl.Attributes["onclick"] = "_discuss_pane.RemoveBookmark(\"" + ri.Reference.ToString() + "\");";

            tbl_cl = tbl_rw.CreateControl("td");
            tbl_cl.AddClass("lnktxt");
            tbl_cl.InnerText = ri.Image;
            tbl_cl.Attributes["title"] = Tr.Translate("Bookmark") + ": " + ri.Image;
          }

          for (int i = 0; i < poCollObj.TempDocuments.Count; i++)
          {
            AlfaRefImage ri = poCollObj.TempDocuments[i];

            GenericControl tbl_rw = tbl.CreateControl("tr");
            GenericControl tbl_cl = tbl_rw.CreateControl("td");
            tbl_cl.AddClass("removelink");
            tbl_cl.Attributes["onclick"] = "_discuss_pane.RemoveDocument(\"" + ri.Reference.ToString() + "\");";

            tbl_cl = tbl_rw.CreateControl("td");
            tbl_cl.AddClass("lnktxt");
            tbl_cl.InnerText = ri.Image;
            tbl_cl.Attributes["title"] = Tr.Translate("Document") + ": " + ri.Image;
          }

          for (int i = 0; i < poCollObj.TempUsers.Count; i++)
          {
            AlfaRefImage ri = poCollObj.TempUsers[i];

            GenericControl tbl_rw = tbl.CreateControl("tr");
            GenericControl tbl_cl = tbl_rw.CreateControl("td");
            tbl_cl.AddClass("removelink");
            tbl_cl.Attributes["onclick"] = "_discuss_pane.RemoveUser(\"" + ri.Reference.ToString() + "\");";

            tbl_cl = tbl_rw.CreateControl("td");
            tbl_cl.AddClass("lnktxt");
            tbl_cl.InnerText = ri.Image;
            tbl_cl.Attributes["title"] = Tr.Translate("User") + ": " + ri.Image;
          }
        }
      }

    }

    /// <summary>
    /// Static so it needs no pane instance: it reads everything from aPO and row dsIndex, which
    /// must be a valid row index. It appends one chat_item table to aParentControl. It reads the
    /// parent's Owner for the IsRTL flag.
    /// </summary>
    public static void AddPostItem(GenericControl aParentControl, AlfaCollaborationDesktop aPO, int dsIndex)
    {
      AlfaDataSet ds = aPO.DataSet;
      AlfaReference post_usr_ref = ds.GetReference(dsIndex, "USER");
      String post_usr_name = ds.GetString(dsIndex, "POSTUSERNAME");
      String post_cont = ds.GetString(dsIndex, "CONTENT");
      String tags = ds.GetString(dsIndex, "TAGS");
      DateTime post_date = ds.GetDate(dsIndex, "DATE");
      String post_img = ds.GetString(dsIndex, "IMAGE");

      // Three columns: picture, user name, and date. The picture cell spans two rows, and the
      // message cell spans the name and date columns over two rows. An otherwise empty third row
      // is what those rowspans extend into.
      GenericControl tbl = aParentControl.CreateControl("table");
      tbl.AddClass("chat_item");
      GenericControl tbl_dfs = tbl.CreateControl("colgroup");
      GenericControl tbl_col;
      tbl_col = tbl_dfs.CreateControl("col");
      tbl_col = tbl_dfs.CreateControl("col");
      tbl_col = tbl_dfs.CreateControl("col");

      tbl = tbl.CreateControl("tbody");
      GenericControl tbl_rw = tbl.CreateControl("tr");
      GenericControl tbl_cl = tbl_rw.CreateControl("td");
      tbl_cl.AddClass("usrpic");
      tbl_cl.Attributes["rowspan"] = "2";
      GenericControl img = tbl_cl.CreateControl("img");
      if (!string.IsNullOrEmpty(post_img))
        img.Attributes["src"] = AlfaRunTimeEnv.GetTmpRelFilePath(post_img);
      else
        img.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("UnknownPerson.png");
      img.AddClass("clbreflink clbruser");
      img.Attributes["alfaref"] = post_usr_ref.ToString();
      img.SetLeftMargin("10px", aParentControl.Owner.IsRTL);

      tbl_cl = tbl_rw.CreateControl("td");
      tbl_cl.AddClass("usrname");
      tbl_cl.AddClass("torlafen_tal");
      GenericControl usrSpan = tbl_cl.CreateControl("span");
      usrSpan.AddClass("clbreflink clbruser");
      usrSpan.Attributes["alfaref"] = post_usr_ref.ToString();
      usrSpan.InnerText = post_usr_name;
      tbl_cl = tbl_rw.CreateControl("td");
      // The date and time use the current culture's short formats joined by the translated word
      // "at", so the exact text depends on the server's culture settings.
      tbl_cl.InnerText = post_date.ToShortDateString() + " " + Tr.Translate("at") + " " + post_date.ToShortTimeString();

      tbl_rw = tbl.CreateControl("tr");
      tbl_cl = tbl_rw.CreateControl("td");
      tbl_cl.Attributes["colspan"] = "2";
      tbl_cl.Attributes["rowspan"] = "2";
      tbl_cl.AddClass("msgtxt");
      tbl_cl.AddClass("torlafen_tal");
      GenericControl msg = tbl_cl.CreateControl("span");
      msg.InnerText = post_cont;

      tbl_rw = tbl.CreateControl("tr");
      tbl_cl = tbl_rw.CreateControl("td");

      // Attachments are looked up by the post row's own reference. A null list adds no row. An
      // empty non-null list still adds a row showing only its caption.
      List<CollaborationBookmarkInfo> listb = aPO.GetPostBookmarks(ds[dsIndex].Reference);
      List<CollaborationDocInfo> listd = aPO.GetPostDocuments(ds[dsIndex].Reference);

      if (listb != null)
      {
        // The first cell of each attachment row is left empty so the links line up under the name
        // and date columns, next to the picture column.
        tbl_rw = tbl.CreateControl("tr");
        tbl_cl = tbl_rw.CreateControl("td");
        tbl_cl = tbl_rw.CreateControl("td");
        tbl_cl.AddClass("lnks");
        tbl_cl.Attributes["colspan"] = "2";
        GenericControl cptSpane = tbl_cl.CreateControl("span");
        cptSpane.AddClass("attcptn");
        cptSpane.SetRightMargin("20px", aParentControl.Owner.IsRTL);
        cptSpane.InnerText = Tr.Translate("Bookmarks") + ": ";
        for (int i = 0; i < listb.Count; i++)
        {
          CollaborationBookmarkInfo ri = listb[i];
          GenericControl span = tbl_cl.CreateControl("span");
          span.AddClass("clbreflink clbrbmk");
          span.Attributes["alfaref"] = ri.Reference.ToString();
          span.SetRightMargin("20px", aParentControl.Owner.IsRTL);
          span.InnerText = ri.Name;
        }
      }
      if (listd != null)
      {
        tbl_rw = tbl.CreateControl("tr");
        tbl_cl = tbl_rw.CreateControl("td");
        tbl_cl = tbl_rw.CreateControl("td");
        tbl_cl.AddClass("lnks");
        tbl_cl.Attributes["colspan"] = "2";
        GenericControl cptSpane = tbl_cl.CreateControl("span");
        cptSpane.AddClass("attcptn");
        cptSpane.InnerText = Tr.Translate("Documents") + ": ";
        for (int i = 0; i < listd.Count; i++)
        {
          CollaborationDocInfo rd = listd[i];
          GenericControl span = tbl_cl.CreateControl("span");
          span.AddClass("clbreflink clbrdoc");
          span.Attributes["alfaref"] = rd.Reference.ToString();
          span.InnerText = rd.Name;
        }
      }
    }

    /// <summary>
    /// With the constants and the constructor's ID this formats to: _discuss_pane = new
    /// CollaborationPane("_discuss_pane", "dscuss_pane", "&lt;desktop id&gt;", "_dhf_div"). The
    /// script is handed to the owner under an empty name with no control.
    /// </summary>
    private void AddEmbededScripts()
    {
      string script = string.Format("{0} = new CollaborationPane(\"{0}\", \"{1}\", \"{2}\", \"{3}\")",
        JsVarName, ID, poCollObj.Id, CollaborationPane.HiddenDivId);

      owner.AddContentObject("", null, script);
    }


    /// <summary>
    /// Returns null on every path. The sender must be an AlfaCollaborationDesktop, otherwise
    /// nothing happens. Events that change what is shown end by building a fresh pane with its
    /// script and passing it to the provider under "dscuss_pane", the pane's fixed ID.
    /// </summary>
    public static PresentationEvent HandleCollaborationMessage(PresentationEvent ev, IContentProvider contProvider)
    {      
      AlfaCollaborationDesktop collPO = ev.Sender as AlfaCollaborationDesktop;
      if (collPO == null)
        return null;

      switch (ev.Type)
      {
        // Removing a user only asks the view, when there is one, to delete the collaboration
        // object. No pane is rebuilt for this event.
        case PresentationEventType.CLBR_RemoveUser:
          if (collPO.View != null)
            collPO.View.DeleteCollaborationPO();
          break;
        case PresentationEventType.CLBR_SendPost:
          // The post is created first so the rebuilt pane reads a dataset that already contains
          // it. The collPane variable declared here is reused by the later cases, since all cases
          // share one scope.
          collPO.CreateNewPost(ev);
          CollaborationPane collPane = new CollaborationPane(contProvider, collPO);
          collPane.CreateContent(true);
          contProvider.AddContentObject("dscuss_pane", collPane, "");
          break;
        case PresentationEventType.CLBR_Download:
          DownloadDiscussion(collPO, contProvider);
          break;
        case PresentationEventType.CollaborationRemovePost:
        case PresentationEventType.CLBR_RemoveBookmark:
        case PresentationEventType.CLBR_RemoveDocument:
          // The pane is rebuilt only when the desktop reports that the removal took effect. If it
          // returns false, the client keeps its current pane.
          if (collPO.ExecuteRemoveEvent(ev))
          {
            collPane = new CollaborationPane(contProvider, collPO);
            collPane.CreateContent(true);
            contProvider.AddContentObject("dscuss_pane", collPane, "");
          }
          break;
        case PresentationEventType.CLBR_SelectCollaboration:
          // The chosen collaboration arrives as the value attribute of the first CtrlVal element,
          // an index into ObjectCollaborations. No CtrlVal element means the event is ignored. A
          // non-numeric value makes int.Parse throw FormatException.
          XmlNodeList nodes = ev.XmlDocument.GetElementsByTagName("CtrlVal");
          if (nodes.Count == 0)
            return null;
          XmlElement elmnt = nodes[0] as XmlElement;
          string val = elmnt.GetAttribute("value");
          int idx = int.Parse(val);
          AlfaReference ref_coll = collPO.ObjectCollaborations[idx].Reference;

          // The desktop switches to the chosen collaboration before the new pane is built, so the
          // rebuilt pane shows that collaboration.
          collPO.SetCollaboration(ref_coll);

          collPane = new CollaborationPane(contProvider, collPO);
          collPane.CreateContent(true);
          contProvider.AddContentObject("dscuss_pane", collPane, "");
          break;
      }
      return null;
    }

    /// <summary>
    /// A new GUID-based name keeps each download's temporary file separate. The user is offered it
    /// as "Collaboration.html". File.WriteAllText writes UTF-8, which matches the charset the page
    /// declares.
    /// </summary>
    public static void DownloadDiscussion(AlfaCollaborationDesktop aPO, IContentProvider contProvider)
    {
      string fname = AlfaGuid.New() + ".html";
      string path = Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath, fname);
      path = WebUtils.NormalizeFileName(path);
      string html = GetDiscussionDownloadHTML(aPO);
      File.WriteAllText(path, html);
      contProvider.PrepareFileDownload(path, "Collaboration.html", "");
    }

    /// <summary>
    /// Builds a complete HTML document as a string. The head with inline CSS is written by hand.
    /// The body is a GenericControl tree that is rendered at the end and followed by the closing
    /// html tag. The class names in the CSS (info, ccapt, objbmkt, item, usr, time, txt, capt,
    /// link) are the ones the tree below assigns.
    /// </summary>
    public static string GetDiscussionDownloadHTML(AlfaCollaborationDesktop aPO)
    {
      CollaborationInfo collInfo = aPO.CurrentCollaboration;
      string page = "<!DOCTYPE html><html><head><title>" + HttpUtility.HtmlEncode(collInfo.Name.CleanInvalidXmlChars()) +
        "</title>" + Environment.NewLine + "<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\">" + Environment.NewLine;

      page += "<style type=\"text/css\">" + Environment.NewLine;
      page += "body {" + Environment.NewLine;
      page += "  overflow-y: auto;" + Environment.NewLine;
      page += "  font-family: arial, tahoma;" + Environment.NewLine;
      page += "  font-size: 12px;" + Environment.NewLine;
      page += "}" + Environment.NewLine;
      page += "div.info {" + Environment.NewLine;
      page += "  overflow:visible;" + Environment.NewLine;
      page += "  margin:20px 0px;" + Environment.NewLine;
      page += "}" + Environment.NewLine;
      page += "div.info > table {" + Environment.NewLine;
      page += "  width:600px;" + Environment.NewLine;
      page += "  border-bottom:Solid 1px #888;" + Environment.NewLine;
      page += "}" + Environment.NewLine;
      page += "div.info > table tr > td.ccapt {" + Environment.NewLine;
      page += "  padding:0px 0px 10px 0px !important;" + Environment.NewLine;
      page += "  color:#888 !important;" + Environment.NewLine;
      page += "  font-weight:bold !important;" + Environment.NewLine;
      page += "  font-size:18px !important;" + Environment.NewLine;
      page += "}" + Environment.NewLine;
      page += "div.info > table tr > td.objbmkt{" + Environment.NewLine;
      page += "  padding:0px 0px 10px 0px !important;" + Environment.NewLine;
      page += "  color:#888 !important;" + Environment.NewLine;
      page += "  font-weight:bold !important;" + Environment.NewLine;
      page += "}" + Environment.NewLine;
      // In the info table, the first cell of a row is the grey bold label and the second is the
      // value. pre-line on the value keeps the "\r\n" separators used for bookmark and document
      // lists as line breaks.
      page += "div.info > table tr > td:nth-child(1) {" + Environment.NewLine;
      page += "  text-align:left;" + Environment.NewLine;
      page += "  vertical-align:top;" + Environment.NewLine;
      page += "  padding:0px 0px 10px 0px;" + Environment.NewLine;
      page += "  color:#888;" + Environment.NewLine;
      page += "  font-weight:bold;" + Environment.NewLine;
      page += "  white-space:nowrap;" + Environment.NewLine;
      page += "}" + Environment.NewLine;
      page += "div.info > table tr > td:nth-child(2) {" + Environment.NewLine;
      page += "  text-align:left;" + Environment.NewLine;
      page += "  vertical-align:top;" + Environment.NewLine;
      page += "  padding:0px 0px 10px 20px;" + Environment.NewLine;
      page += "  color:#333;" + Environment.NewLine;
      page += "  font-weight:normal;" + Environment.NewLine;
      page += "  white-space:pre-line;" + Environment.NewLine;
      page += "}" + Environment.NewLine;
      page += ".item {" + Environment.NewLine;
      page += "  table-layout:fixed;" + Environment.NewLine;
      page += "  width:600px;" + Environment.NewLine;
      page += "  margin:20px 0px;" + Environment.NewLine;
      page += "}" + Environment.NewLine;
      page += ".item .usr {" + Environment.NewLine;
      page += "  padding-left: 20px;" + Environment.NewLine;
      page += "  text-align:left;" + Environment.NewLine;
      page += "  font-weight:bolder;" + Environment.NewLine;
      page += "}" + Environment.NewLine;

      page += ".item .time {" + Environment.NewLine;
      page += "  padding-right: 20px;" + Environment.NewLine;
      page += "  text-align:right;" + Environment.NewLine;
      page += "  font-weight:normal;" + Environment.NewLine;
      page += "}" + Environment.NewLine;

      page += ".item .txt {" + Environment.NewLine;
      page += "  padding: 10px;" + Environment.NewLine;
      page += "  text-align:left;" + Environment.NewLine;
      page += "  white-space:pre-line;" + Environment.NewLine;
      page += "  font-weight:normal;" + Environment.NewLine;
      page += "  color:#888;" + Environment.NewLine;
      page += "}" + Environment.NewLine;
      page += ".item .txt span.capt{" + Environment.NewLine;
      page += "  display:inline-block;" + Environment.NewLine;
      page += "  margin-right:20px;" + Environment.NewLine;
      page += "  font-weight:bold;" + Environment.NewLine;
      page += "  color:#333;" + Environment.NewLine;
      page += "}" + Environment.NewLine;
      page += ".item .txt span.link{" + Environment.NewLine;
      page += "  display:inline-block;" + Environment.NewLine;
      page += "  margin-right:20px;" + Environment.NewLine;
      page += "  color:#888;" + Environment.NewLine;
      page += "}" + Environment.NewLine;
      page += "</style>" + Environment.NewLine;
      page += "</head>" + Environment.NewLine;

      // The info table always starts with the name row spanning both columns. Every other row is
      // added only when its data is present.
      GenericControl root = new GenericControl("body");

      GenericControl cllDiv = root.CreateControl("div");
      cllDiv.AddClass("info");
      GenericControl cll_Tbl = cllDiv.CreateControl("table");
      GenericControl cll_rw = cll_Tbl.CreateControl("tr");
      GenericControl cll_cl = cll_rw.CreateControl("td");
      cll_cl.AddClass("ccapt");
      cll_cl.Attributes["colspan"] = "2";
      cll_cl.InnerText = collInfo.Name;

      if (collInfo.ObjectBookmark != null)
      {
        cll_rw = cll_Tbl.CreateControl("tr");
        cll_cl = cll_rw.CreateControl("td");
        cll_cl.AddClass("objbmkt");
        cll_cl.Attributes["colspan"] = "2";
        cll_cl.InnerText = collInfo.ObjectBookmark.Caption;
      }

      CollaborationUserInfo usInfo = aPO.GetUserInfo(collInfo.Owner);
      if (usInfo != null)
      {
        cll_rw = cll_Tbl.CreateControl("tr");
        cll_cl = cll_rw.CreateControl("td");
        cll_cl.InnerText = Tr.Translate("Topic owner") + ": ";
        cll_cl = cll_rw.CreateControl("td");
        cll_cl.InnerText = usInfo.Name;
      }

      if (!string.IsNullOrEmpty(collInfo.Description))
      {
        cll_rw = cll_Tbl.CreateControl("tr");
        cll_cl = cll_rw.CreateControl("td");
        cll_cl.InnerText = Tr.Translate("Description") + ": ";
        cll_cl = cll_rw.CreateControl("td");
        cll_cl.InnerText = collInfo.Description;
      }
      if (collInfo.Bookmarks != null && collInfo.Bookmarks.Count > 0)
      {
        cll_rw = cll_Tbl.CreateControl("tr");
        cll_cl = cll_rw.CreateControl("td");
        cll_cl.InnerText = Tr.Translate("Bookmarks") + ": ";
        cll_cl = cll_rw.CreateControl("td");
        // Names are joined with "\r\n" between them but not after the last. For example, bookmarks
        // A, B and C give "A\r\nB\r\nC", which the pre-line style shows as three lines.
        string strb = "";
        for (int i = 0; i < collInfo.Bookmarks.Count; i++)
        {
          CollaborationBookmarkInfo clmk = collInfo.Bookmarks[i];
          strb += clmk.Name;
          if (i < collInfo.Bookmarks.Count - 1)
            strb += "\r\n";
        }
        cll_cl.InnerText = strb.CleanInvalidXmlChars();
      }
      if (collInfo.Documents != null && collInfo.Documents.Count > 0)
      {
        cll_rw = cll_Tbl.CreateControl("tr");
        cll_cl = cll_rw.CreateControl("td");
        cll_cl.InnerText = Tr.Translate("Documents") + ": ";
        cll_cl = cll_rw.CreateControl("td");
        string strd = "";
        for (int i = 0; i < collInfo.Documents.Count; i++)
        {
          CollaborationDocInfo cldoc = collInfo.Documents[i];
          strd += cldoc.Name;
          if (i < collInfo.Documents.Count - 1)
            strd += "\r\n";
        }
        cll_cl.InnerText = strd.CleanInvalidXmlChars();
      }

      if (collInfo.Tags != null && collInfo.Tags.Count > 0)
      {
        cll_rw = cll_Tbl.CreateControl("tr");
        cll_cl = cll_rw.CreateControl("td");
        cll_cl.InnerText = Tr.Translate("Tags") + ": ";
        cll_cl = cll_rw.CreateControl("td");
        for (int i = 0; i < collInfo.Tags.Count; i++)
        {
          string tagStr = collInfo.Tags[i];
          GenericControl tgSpan = cll_cl.CreateControl("span");
          // The tag is HTML-encoded before its blanks are replaced, so the tag's own text is
          // escaped while the replacement's entities are left as they are. The result goes in as a
          // literal control instead of InnerText.
          string str = "#" + Utils.ReplaceBlanksWithHtmlNbsp(HttpUtility.HtmlEncode(tagStr));
          if (i < collInfo.Tags.Count - 1)
            str += " ";
          LiteralControl lc = new LiteralControl(str);
          tgSpan.Controls.Add(lc);
        }
      }

      AlfaDataSet ds = aPO.DataSet;

      // Each post becomes a two-column item table: user and time, then the message text across
      // both columns, then optional bookmark and document rows. Picture and reference attributes
      // are left out, unlike the live pane.
      if (aPO.DataSet != null)
      {
        for (int i = 0; i < ds.Count; i++)
        {
          String post_usr_name = ds.GetString(i, "POSTUSERNAME");
          String post_cont = ds.GetString(i, "CONTENT");
          DateTime post_date = ds.GetDate(i, "DATE");

          GenericControl tbl = root.CreateControl("table");
          tbl.AddClass("item");
          GenericControl tbl_rw = tbl.CreateControl("tr");
          GenericControl tbl_cl = tbl_rw.CreateControl("td");
          tbl_cl.AddClass("usr");
          tbl_cl.InnerText = post_usr_name;
          tbl_cl = tbl_rw.CreateControl("td");
          tbl_cl.AddClass("time");
          tbl_cl.InnerText = post_date.ToShortDateString() + " " + Tr.Translate("at") + " " + post_date.ToShortTimeString();

          tbl_rw = tbl.CreateControl("tr");
          tbl_cl = tbl_rw.CreateControl("td");
          tbl_cl.Attributes["colspan"] = "2";
          tbl_cl.AddClass("txt");
          tbl_cl.InnerText = post_cont;

          List<CollaborationBookmarkInfo> listb = aPO.GetPostBookmarks(ds[i].Reference);
          List<CollaborationDocInfo> listd = aPO.GetPostDocuments(ds[i].Reference);

          GenericControl divTg = null;
          // As in AddPostItem, a null list adds no row, and an empty list adds only the caption
          // span. divTg is reused for the caption and for each link span.
          if (listb != null)
          {
            tbl_rw = tbl.CreateControl("tr");
            tbl_cl = tbl_rw.CreateControl("td");
            tbl_cl.AddClass("txt");
            tbl_cl.Attributes["colspan"] = "2";
            divTg = tbl_cl.CreateControl("span");
            divTg.AddClass("capt");
            divTg.InnerText = Tr.Translate("Bookmarks") + ": ";
            for (int j = 0; j < listb.Count; j++)
            {
              CollaborationBookmarkInfo ri = listb[j];
              divTg = tbl_cl.CreateControl("span");
              divTg.AddClass("link");
              divTg.InnerText = ri.Name;
            }
          }
          if (listd != null)
          {
            tbl_rw = tbl.CreateControl("tr");
            tbl_cl = tbl_rw.CreateControl("td");
            tbl_cl.AddClass("txt");
            tbl_cl.Attributes["colspan"] = "2";
            divTg = tbl_cl.CreateControl("span");
            divTg.AddClass("capt");
            divTg.InnerText = Tr.Translate("Documents") + ": ";
            for (int j = 0; j < listd.Count; j++)
            {
              CollaborationDocInfo rd = listd[j];
              divTg = tbl_cl.CreateControl("span");
              divTg.AddClass("link");
              divTg.InnerText = rd.Name;
            }
          }
        }
      }
      page += root.GetOuterHtml();
      page += "</html>";

      return page;
    }

  }
}
