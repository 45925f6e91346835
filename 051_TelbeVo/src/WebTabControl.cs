/*
 * Renders a tab control as a div with a header row of tab links, followed by the content of the
 * current page only. The header skips invisible pages and marks the current one for styling, ARIA
 * and the selected_page attribute. CreatePageContent builds the current page as a PanelControl and
 * passes the shared tabIndex counter through it, so numbering continues from the header links into
 * the page. It also records which control should get focus. If requested, a client-side TabControl
 * script is then registered.
 */
using System;

using QuanoLix;
using PrideRen;
using PrideRen.Html;
using QuanoLix.Utilities;
using TelbeVo;
using AlfaCore;




namespace TelbeVo
{
	public class WebTabControl : GenericControl
	{
		public WebTabControl(IContentProvider anOwner, AlfaControl aCtrl) : base(anOwner, "div")
		{
			control = aCtrl;

			ClassName = "tab_control jsobj";

			//control id is same as po presentation object id
			ID = aCtrl.Id;
		}

		private string _jsVarName = "";
		public string JsVarName
		{
			// Without an explicit name, the variable is derived from the ID, so ID "t7" gives
			// "_tab_t7".
			get { return !string.IsNullOrEmpty(_jsVarName) ? _jsVarName : "_tab_" + this.ID; }
			set { _jsVarName = value; }
		}

		private void AddEmbededScripts()
		{
			string res = Environment.NewLine + JsVarName + " = new TabControl(\"" +
							JsVarName + "\", \"" + ID + "\", \"" + control.View.Id + "\");" + Environment.NewLine;

			owner.AddContentObject("", null, res);
		}

		private AlfaControl control = null;

		public override void CreateContent(bool bInsertScript)
		{
			Attributes["var_name"] = JsVarName;

			GenericControl header = CreateControl("div");
			header.ClassName = "tab_header";

			if ( control.View != null && control.View.IsGuidePageView )
			{
				header.Style ["padding"] = string.Format ("{0}px {1}px {2}px {3}px", control.Style.Padding.Top, control.Style.Padding.Right, control.Style.Padding.Bottom, control.Style.Padding.Left );
			}

			header.Attributes["role"] = "tablist";


			// The current page index counts every child, hidden ones included, so it is compared
			// with i and not with the count of rendered tabs.
			int currPageIndex = control.View.GetCurrentPageIndex();
			int nPagesActive = 0;
			
			for (int i = 0; i < control.Controls.Count; i++)
			{
				AlfaControl page = control.Controls[i];
				
				if (!page.Visible) 
					continue; //we do not render not visible pages!!

				GenericControl cntPage;
				
				// A separator goes before each rendered tab except the first, so tabs hidden in
				// between never leave a double separator.
				if (nPagesActive > 0)
				{
					GenericControl separator = header.CreateControl("div");
					separator.ClassName = "tab_separator";
				}

				cntPage = header.CreateControl("div");

				nPagesActive++;

				
				// If the current page is invisible, no tab is marked active and selected_page is
				// not set.
				bool isCurrPage = (i == currPageIndex);

				if (isCurrPage)
				{
					cntPage.ClassName = "tab_page tab_page_act";
					Attributes["selected_page"] = page.Id;
				}
				else
					cntPage.ClassName = "tab_page";

				// This checks the first rendered tab, so the first visible page gets the zero
				// margin even when earlier pages are hidden.
				if (nPagesActive == 1)
					cntPage.Style["margin-left"] = "0px";


				GenericControl lnkPage = cntPage.CreateControl("a");
				lnkPage.ClassName = "tab_page_link fcs";
				lnkPage.Tooltip = page.Hint;
				
				lnkPage.ID = page.Id;
				// Each link takes the next counter value in the order of the visible pages; the
				// post-increment leaves the counter ready for the page content.
				lnkPage.Attributes["tabindex"] = tabIndex++.ToString();
				

				lnkPage.InnerText = page.Caption.CleanInvalidXmlChars();

				//Add aria support
				lnkPage.Attributes["role"] = "tab";

				if (isCurrPage)
					lnkPage.Attributes["aria-selected"] = "true";


				if (control != null && control.View.IsGuidePageView)
				{
					lnkPage.SetStyleFromControl(control);
				}
			}

			// The page content is built after the header, so its controls are numbered after all
			// tab links.
			GenericControl cnt = CreatePageContent(owner, control);
			if (cnt != null)
				this.Controls.Add(cnt);

			if (bInsertScript)
				AddEmbededScripts();
		}

		// ----------------------------------------------------------------------

		public GenericControl CreatePageContent(IContentProvider anOwner, AlfaControl aTabControl)
		{
			int currPageIndex = aTabControl.View.GetCurrentPageIndex();
			// A negative index means there is no current page; the header is still rendered, but
			// without a content area.
			if (currPageIndex < 0) return null;

			AlfaControl ctrl = aTabControl.Controls[currPageIndex];
			PanelControl cntPage = new PanelControl(anOwner, ctrl);
			
			cntPage.ID = "";
			// The counter is handed to the panel and read back after it builds its content, so the
			// tab control continues from wherever the page's controls stopped.
			cntPage.TabIndex = tabIndex;
			cntPage.CreateContent(true);
			
			tabIndex = cntPage.TabIndex;

			// set attribute FOCUS_CTRL in HTML div element of the tab control
			AlfaControl focusControl = aTabControl.View.GetFocusControl(currPageIndex);
			if ( focusControl != null )
            {
                // The focus target uses the presentation object's id when there is one, and
                // otherwise the control's own id.
                if (focusControl.PresentationObject != null)
				    Attributes["focus_ctrl"] = focusControl.PresentationObject.Id;
                else
                    Attributes["focus_ctrl"] = focusControl.Id;
            }

			cntPage.ClassName = "tab_content";

			// The full control style is applied only in guide page view, matching the extra header
			// padding and link styling used there.
			if ( aTabControl.View.IsGuidePageView )
				cntPage.SetFullControlStyle ( ctrl, aTabControl.View.IsGuidePageView, false );

			return cntPage;
		}

		

	}

}
