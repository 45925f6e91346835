using System;
using System.IO;
using System.Reflection;
using System.Web;
using AlfaCore;
using MibeNor.Model.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using SolnoLor;
using Xunit;

namespace TelbeVo.Tests
{
	/// <summary>
	/// 033's DesignTestSys page takes the designer's system commands from its encrypted query:
	/// ?Design_System=RegisterDesignGuid with the guid as ContextArgs registers the design guid
	/// with the web application.
	/// </summary>
	public class SolnoLorDesignTestSysTests
	{
		[Fact]
		public void SystemCommandRegistersTheDesignGuid()
		{
			AlfaUrlManager urls = new AlfaUrlManager(Options.Create(new BriritorRuntimeOptions { EncryptBriritorUrlParameters = true }));
			AlfaModelSource ms = new AlfaModelSource(true);
			ms.ServiceProvider = new ServiceCollection().AddSingleton(urls).BuildServiceProvider();
			FieldInfo mainMS = typeof(AlfaWebApplication).GetField("_mainMS", BindingFlags.NonPublic | BindingFlags.Static);
			mainMS.SetValue(null, ms);
			DesignTestSys page = new DesignTestSys();
			HttpContext previous = HttpContext.Current;
			string guid = Guid.NewGuid().ToString("N");
			string query = urls.EncryptUrlDataString("?Design_System=RegisterDesignGuid&ContextArgs=" + guid);
			HttpContext.Current = new HttpContext(new HttpRequest("DesignTestSys.aspx", "http://localhost/DesignTestSys.aspx" + query, query.TrimStart('?')), new HttpResponse(new StringWriter()));
			// the request the page handler gets (ProcessRequest would set it)
			typeof(System.Web.UI.Page).GetField("_request", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(page, HttpContext.Current.Request);
			try
			{
				typeof(DesignTestSys).GetMethod("Page_Load", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, new object[] { page, EventArgs.Empty });

				Assert.True(AlfaWebApplication.IsDesignGuidRegistered(guid));
			}
			finally
			{
				AlfaWebApplication.RemoveDesignGuide(guid);
				HttpContext.Current = previous;
				mainMS.SetValue(null, null);
			}
		}
	}
}
