using System;
using System.IO;
using System.Reflection;
using System.Web;
using Xunit;

namespace TelbeVo.Tests
{
	/// <summary>
	/// 033's view switcher offers a switch between the desktop and the mobile view only where the
	/// friendly URLs' switch route is registered; the site registers none, so the control hides
	/// itself (a desktop browser stays in the desktop view).
	/// </summary>
	public class SolnoLorViewSwitcherTests
	{
		[Fact]
		public void SwitcherHidesWithoutTheSwitchRoute()
		{
			HttpContext previous = HttpContext.Current;
			HttpRequest request = new HttpRequest("Home.aspx", "http://localhost/Home.aspx", "");
			request.Browser = new HttpBrowserCapabilities { Capabilities = new System.Collections.Hashtable { { "isMobileDevice", "false" } } };
			HttpContext.Current = new HttpContext(request, new HttpResponse(new StringWriter()));
			try
			{
				SolnoLor.ViewSwitcher switcher = new SolnoLor.ViewSwitcher();
				typeof(SolnoLor.ViewSwitcher).GetMethod("Page_Load", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(switcher, new object[] { switcher, EventArgs.Empty });
				Assert.False(switcher.Visible);
				Assert.Equal("Desktop", typeof(SolnoLor.ViewSwitcher).GetProperty("CurrentView", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(switcher));
			}
			finally
			{
				HttpContext.Current = previous;
			}
		}
	}
}
