/*
 * Application page: writes the page response headers, checks the browser version on load, and
 * registers ApplicationContentProvider.CreateContent as its on-load script.
 */
using System;
using System.Net;
using SolnoLor.Common;

namespace SolnoLor
{
	public class Application : HtmlPage
	{
		static Application()
		{
			// Runs once, before the type is first used, and lets the operating system choose the
			// TLS versions for outgoing connections of the whole process.
			ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
		}

		protected virtual void Page_Load(object sender, EventArgs e)
		{
			Common.ResponseHelper.CreatePageResponseHeader(new AlfaWebRequestContext(Context));
			CheckBrowserVersionValid();
		}

		protected override void AddHeaderScripts()
		{
			AddOnLoadScript(typeof (ApplicationContentProvider), "CreateContent", true);
		}
	}
}
