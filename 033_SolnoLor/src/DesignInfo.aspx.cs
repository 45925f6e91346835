/*
 * Renders a bare HTML page that shows the design info text of one presentation object. The object
 * is found through the "poid" and "ssg" request parameters and the session's sub-session manager.
 * CreateChildControls builds an html/head/body tree into _pageRoot, and Render writes a doctype
 * and then that tree in place of the normal page output. A missing parameter, manager, sub-session
 * or matching object leaves the body empty.
 */
using System;
using System.Web;
using System.Web.UI;

using QuanoLix;
using PrideRen;
using AlfaCore;
using SolnoLor.Common;
using TelbeVo;
using PrideRen.Html;
using System.Net;

namespace SolnoLor
{
  public partial class DesignInfo : System.Web.UI.Page
  {
    private GenericControl _pageRoot;

    protected void Page_Load(object sender, EventArgs e)
    {
    }

    protected override void Render(HtmlTextWriter writer)
    {
      writer.WriteLine("<!DOCTYPE html>");

      // Stays null only if CreateChildControls has not run; the early returns there still leave
      // the html skeleton in place.
      if (_pageRoot != null)
      {
        _pageRoot.RenderHtml(writer);
      }
    }

    protected override void CreateChildControls()
    {
      _pageRoot = new GenericControl("html");
      _pageRoot.Attributes.Add("xmlns", "http://www.w3.org/1999/xhtml");

      GenericControl head = _pageRoot.CreateControl("head");
      GenericControl title = head.CreateControl("title");

      GenericControl body = _pageRoot.CreateControl("body");

      string poId = Request.Params["poid"];
      string sessionsGuid = Request.Params["ssg"];

      if (string.IsNullOrEmpty(poId) || string.IsNullOrEmpty(sessionsGuid))
        return;

      SubSessionManager manager = SubSessionManager.GetFromSession(new AlfaWebSessionState(Session));
      if (manager == null)
        return;

      SubSession sub = manager.FindSubSession(sessionsGuid);
      if (sub == null)
        return;

      IPresentationObject po = sub.Application.FindObjectById(poId);
      if (po == null || !(po is AlfaPresentationObject))
        return;

      AlfaPresentationObject apo = (AlfaPresentationObject)po;

      string info = apo.GetDesignInfo();
      
      // Encoding runs before the line breaks are added, so the break tags stay markup while any
      // markup inside the info text shows as plain text.
      info = WebUtility.HtmlEncode(info);
      info = Utils.ReplaceNewLinesWithHtmlBreaks(info);

      GenericControl p = body.CreateControl("p");
      p.Style["font-size"] = "12px";
      p.Style["font-family"] = "Arial";
      p.InnerHtml = info;
    }
  }
}
