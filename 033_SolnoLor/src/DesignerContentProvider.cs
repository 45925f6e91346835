/*
 * Content provider base for designer panes. After the sub-session is set up, it fetches the
 * application's designer when a view is current, and it uses that designer's expand caption as the
 * pane caption.
 */
using System.Web;
using QuanoLix;
using PrideRen;
using PrideRen.Expand;
using PrideRen.Html;
using ZendeLin;
using AlfaCore;
using TelbeVo;

using SolnoLor.Common;

namespace SolnoLor
{
  public class DesignerContentProvider : ExpandContentProvider
  {
    /// <summary>
    /// Stays null until InitSubSession finds a current view; GetCaption then falls back to the
    /// translated "Expand".
    /// </summary>
    protected WebDesignerBase designer = null;

    public DesignerContentProvider(IAlfaRequestContext aContext, IAlfaSessionState aSessionState)
      : base(aContext, aSessionState)
    {
    }

    public DesignerContentProvider(ContentProvider aProvider)
      : base(aProvider)
    {
    }

    #region Content Creation

    #endregion

    #region Event Handling

    public override void InitSubSession()
    {
      base.InitSubSession();

      if (App.CurrentView != null)
        designer = AlfaExpandDesktop.GetDesigner(App);
    }
    #endregion

    protected override string GetCaption()
    {
      string expandPaneCaption = designer != null ? designer.GetExpandCaption() : Tr.Translate("Expand");
      return expandPaneCaption;
    }
  }
}
