/*
 * Renders a workflow step's HTML page with a clickable button bar at the top. Callers fill Buttons
 * and set ShowMyActivitiesButton before rendering. PreprocessBody then reads them, together with
 * the step reference passed to the constructor, and inserts a table of buttons whose clicks raise
 * step events for that step. It adds a separator and an empty paragraph ahead of the existing body
 * content.
 */
using AlfaCore;
using System.Xml;
using QuanoLix;
using System.Collections.Specialized;
using PrideRen;

namespace ITPlanSolution  
{
  #region Class: WFStepHtmlTemplate
  public class WFStepHtmlTemplate : AlfaXHtmlDocument
  {
    protected bool bMyActivities;
    protected AlfaButtonArray buttons = new AlfaButtonArray();
    /// <summary>
    /// Step reference written into every button's onclick handler, so the client event knows which
    /// step to act on.
    /// </summary>
    protected AlfaReference stepRef = AlfaReference.Empty;

    public WFStepHtmlTemplate(AlfaModelSource aMS, AlfaReference aStepRef) : base (aMS)
    {
      stepRef = aStepRef;
    }

    public AlfaButtonArray Buttons
    {
      get {return buttons;}
    }

    public bool ShowMyActivitiesButton
    {
      get {return bMyActivities;}
      set {bMyActivities = value;}
    }

    protected override void PreprocessBody(XmlNode aBodyNode, NameValueCollection aParams)
    {
      base.PreprocessBody(aBodyNode, aParams);

      ((XmlElement)aBodyNode).SetAttribute("oncontextmenu", "return false;");

      // Nothing is inserted when there are no buttons, so the activities link below never appears
      // on its own either.
      if( buttons.Count > 0 )
      {
        XmlElement buttonsDiv = CreateElement("table");
        // Prepending makes the table the first child of body. The separator and paragraph are
        // later inserted after it, giving the order table, div, p, then the original content.
        aBodyNode.PrependChild(buttonsDiv);
        buttonsDiv.SetAttribute("class", "wfButtons");

        XmlElement tr = CreateElement("tr");
        buttonsDiv.AppendChild(tr);

        for( int i=0; i<buttons.Count; i++ )
        {
          XmlElement td2 = CreateElement("td");
          tr.AppendChild(td2);
          td2.SetAttribute("class", "wfButton");
          td2.SetAttribute("style", "cursor:pointer;");

          // Each operation maps to an event name passed to alfaHtmlEvent along with the step
          // reference. An operation not listed here leaves the cell without an onclick, so the
          // button shows but does nothing when clicked.
          switch(buttons[i].Operation) 
          {
            case ButtonOperation.WorkflowStepPerform:
              td2.SetAttribute("onclick", "alfaHtmlEvent(this, 'WF_StepPerform', '" + stepRef + "', null);");
            break;                              
            case ButtonOperation.WorkflowStepComplete:
              td2.SetAttribute("onclick", "alfaHtmlEvent(this, 'WF_StepComplete', '" + stepRef + "', null);");
            break;
            case ButtonOperation.WorkflowStepConfirm:
              td2.SetAttribute("onclick", "alfaHtmlEvent(this, 'WF_StepConfirm', '" + stepRef + "', null);");
            break;
            case ButtonOperation.WorkflowStepDelegate:
              td2.SetAttribute("onclick", "alfaHtmlEvent(this, 'WF_StepDelegate', '" + stepRef + "', null);");
            break;
            case ButtonOperation.WorkflowStepRefuse:
              td2.SetAttribute("onclick", "alfaHtmlEvent(this, 'WF_StepRefuse', '" + stepRef + "', null);");
            break;
          }

          XmlElement tbl2 = CreateElement("table");
          td2.AppendChild(tbl2);

          XmlElement tr2 = CreateElement("tr");
          tbl2.AppendChild(tr2);

          // The first inner cell holds the icon. It stays empty when no picture is set, so the
          // caption still lands in the second cell.
          XmlElement td3 = CreateElement("td");
          tr2.AppendChild(td3);
          if( !string.IsNullOrEmpty(buttons[i].Picture) )
          {
            XmlElement img = CreateElement("img");
            // Written as a self-closing tag.
            img.IsEmpty = true;
            td3.AppendChild(img);
            string imgPath = AlfaRunTimeEnv.GetGalleryIconFullPath(buttons[i].Picture, AlfaIconType.Large);
            img.SetAttribute("src", imgPath);
            img.SetAttribute("style", "text-align:left;vertical-align:middle;");
          }

          td3 = CreateElement("td");
          tr2.AppendChild(td3);

          td3.InnerText = buttons[i].Caption;
        }

        // Appended as the last cell of the same row, after all step buttons.
        if( bMyActivities ) 
        {
          XmlElement td2 = CreateElement("td");
          tr.AppendChild(td2);
          td2.InnerText = SolTr.Translate("Show All Workflow Activities...");
          td2.SetAttribute("class", "wfButton");
          td2.SetAttribute("style", "cursor:pointer;");
          td2.SetAttribute("onclick", "alfaHtmlEvent(this, 'Navigate_BusinessFunction=WFS_Explorer', null, null);");
        }

        XmlElement hr = CreateElement("div");
        // Forces an explicit closing tag, so the empty div is not written as a self-closing
        // element.
        hr.IsEmpty = false;
        hr.SetAttribute("class", "wfButtonSeparator");
        aBodyNode.InsertAfter(hr, buttonsDiv);
  
        XmlNode p = CreateElement("p");
        aBodyNode.InsertAfter(p, hr);
      }
    }
  }
  #endregion Class: WFStepHtmlTemplate
}
