/*
 * Shared base for explorer controls: a factory picks the concrete explorer from the explorer
 * definition's appearance, and helpers render the right-hand view. CreateRightView builds the
 * wrapper div and records the view's tab index on the presentation explorer.
 * CreateRightViewForEvent later reuses that tab index and replaces only the wrapper's inner HTML,
 * so it depends on the wrapper having been rendered first.
 */
using System.Web;
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Html;

namespace TelbeVo
{
    public abstract class ExplorerControlBase : POControl
    {
        /// <summary>
        /// AlphabetControl appearance gets a CharListExplorer; every other appearance gets the
        /// tree-based ExplorerControl.
        /// </summary>
        public static ExplorerControlBase CreateExplorer(IContentProvider anOwner, AlfaPresentationExplorer anObj)
        {
            ExplorerControlBase retVal = null;
            if (anObj.ExplorerDef.Appearance == ExplorerAppearance.AlphabetControl)
                retVal = new CharListExplorer(anOwner, anObj);
            else
                retVal = new ExplorerControl(anOwner, anObj);
            return retVal;
        }

        protected AlfaPresentationExplorer poExpl = null;

        public ExplorerControlBase(IContentProvider anOwner, AlfaPresentationExplorer anObj)
            : base(anOwner, anObj)
        {
            poExpl = anObj;
        }

        protected abstract void AddEmbededScripts();

        public abstract void HandleTreeEvent(PresentationEvent ev);

        public AlfaView RightView()
        {
            return poExpl.RightView;
        }

		private string GetWrapperId()
		{
			// The wrapper id is the explorer id plus "_rvwrapper", e.g. "po1_rvwrapper"; both
			// right view helpers use it to reach the same element.
			return poExpl.Id + "_rvwrapper";
		}

		protected GenericControl CreateRightView()
		{
			GenericControl rightView = new GenericControl(Owner, "div");
			rightView.ID = GetWrapperId();
			rightView.AddClass("rv_wrap");
			rightView.Style["bottom"] = "0px";			
			rightView.Style["top"] = "0px";			
			ViewPanel viewPanel = new ViewPanel(owner, poExpl.RightView);
			rightView.Controls.Add(viewPanel);
			// The tab index is stored on both the explorer and the view so that event re-renders
			// reuse it; the shared counter then resumes after the view's controls.
			viewPanel.TabIndex = tabIndex++;
			poExpl.ViewTabIndex = viewPanel.TabIndex;
			poExpl.RightView.RuntimeTabIndex= viewPanel.TabIndex;
			viewPanel.CreateContent();
			tabIndex = viewPanel.TabIndex;
			viewPanel.Style["left"] = "0px";			
	        // The panel offset depends on whether the view draws a header: 10px with one, -3px
	        // without.
	        if (poExpl.RightView.HasHeader)
                viewPanel.Style["top"] = "10px";
            else
                viewPanel.Style["top"] = "-3px";
			return rightView;
		}

		protected void CreateRightViewForEvent()
		{
			ViewPanel viewPanel = new ViewPanel(owner, poExpl.RightView);
			viewPanel.TabIndex = poExpl.ViewTabIndex;
			viewPanel.CreateContent();
			viewPanel.Style["left"] = "0px";
           if (poExpl.RightView.HasHeader)
                viewPanel.Style["top"] = "10px";
            else
                viewPanel.Style["top"] = "-3px";
            ContentObject cObj = owner.AddContentObject(GetWrapperId(), (GenericControl)viewPanel, "");
			cObj.HtmlInsertType = HtmlInsertType.InnerHtml;
            // Charts are disposed on <div> manipulations in IE and has to create again		
            if (owner.IsIE)
            	cObj.DisposeFusionCharts = true;
		}
    }
}
