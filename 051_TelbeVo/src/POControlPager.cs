/*
 * Keeps one pageable control in step with its pager for paging toolbox buttons, client-side
 * keyboard paging and paging events. SetPOToolPages sets the toolbox's page text and turns off
 * buttons that can't move further. It also stores the toolbox's script variable name.
 * AddKeyboardPagingSupportScript reads that name, so it returns an empty string unless
 * SetPOToolPages ran first with more than one page. HandlePageEvent moves the pager, tells the
 * control, and queues the control's after-change script on the owner.
 */
using System;
using System.Globalization;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace TelbeVo
{
	public class POControlPager
	{
		private string toolboxJsVarName = "";
		private GenericControl control = null;

		private IPOPageableControl poControl = null; 
		private POPager pager = null;

		public POControlPager(IPOPageableControl aCtrl)
		{
			poControl = aCtrl;
			pager = poControl.Pager;
			// The pageable control must also be a GenericControl or this cast throws. Its Owner
			// receives the after-change script in HandlePageEvent.
			control = (GenericControl)poControl;;
		}

		public void SetPOToolPages(POTool aTool)
		{
			if (pager.PageCount > 1)
			{
				toolboxJsVarName = aTool.JsVarName;
				// CurrentPage counts from zero, so one is added for display. With CurrentPage 0
				// and PageCount 3 the text reads "Page 1 of 3".
				aTool.PageInfo = String.Format(Tr.Translate("Page {0} of {1}. Count: {2}"),
					pager.CurrentPage + 1, pager.PageCount,pager.ItemsCount);
				if (pager.CurrentPage == 0)
				{
					aTool.PageTop = false;
					aTool.PagePrevious = false;
				}
				if (pager.CurrentPage == pager.PageCount - 1)
				{
					aTool.PageNext = false;
					aTool.PageBottom = false;
				}
			}
		}

		public string AddKeyboardPagingSupportScript()
		{
			string ret = "";

			if (pager.PageCount > 1)
			{
				// This stays empty until SetPOToolPages has run for a pager with more than one
				// page.
				if (toolboxJsVarName != "")
				{
					ret = Environment.NewLine + poControl.VarName + ".pages = {" +
					"curr:" + pager.CurrentPage.ToString(CultureInfo.InvariantCulture) + "," +
					"count:" + pager.PageCount.ToString(CultureInfo.InvariantCulture) + "," +
					"call:'" + toolboxJsVarName + ".Page'};" + Environment.NewLine;
				}
			}

			return ret;
		}

		public bool HandlePageEvent(PresentationEvent ev)
		{
			bool succ = true;
			switch (ev.Type)
			{
				case PresentationEventType.SystemAction_PageNext:
					// Next on the last page fails and leaves the page as it is. With PageCount 3
					// and CurrentPage 2, 2 + 1 >= 3 sets succ to false.
					if (pager.CurrentPage + 1 >= pager.PageCount)
					{
						succ = false;
					}
					else
					{
						pager.CurrentPage++;
					}
					break;
				case PresentationEventType.SystemAction_PagePrevious:
					if (pager.CurrentPage - 1 < 0)
					{
						succ = false;
					}
					else
					{
						pager.CurrentPage--;
					}
					break;
				// Top and Bottom never fail, even when the pager is already on that page. Event
				// types not listed here also leave succ true, so PageChanged still runs.
				case PresentationEventType.SystemAction_PageTop:
					pager.CurrentPage = 0;
					break;
				case PresentationEventType.SystemAction_PageBottom:
					pager.CurrentPage = pager.PageCount - 1;
					break;
			}
			if (succ)
			{
				poControl.PageChanged(ev);
			}
			// The after-change script is asked for on success and on failure, with succ passed
			// along.
			string aftscript = poControl.GetAfterPageChangedScript(ev, succ);
			if(aftscript != "")
				control.Owner.AddContentObject("",null,aftscript);
			return succ;
		}
	}
}
