using System.Linq;
using System.Reflection;
using AlfaCore;
using Moq;
using PrideRen;
using QuanoLix;
using SolnoLor;
using SolnoLor.Common;
using Xunit;

namespace TelbeVo.Tests
{
	/// <summary>
	/// 033's home page content provider asks an anonymous caller to sign in: CreateLoginForm puts
	/// 051's LoginControl into the page root, which renders the sign-in form. The started
	/// application and the caller's sub-session stand on a model source without a repository
	/// (the start sets them from the repository: AlfaWebApplication's and the runtime's main model
	/// source, the sub-session's model source and presentation application).
	/// </summary>
	public class SolnoLorLoginFormTests
	{
		[Fact]
		public void HomeProviderRendersTheLoginControlsForm()
		{
			RuntimePaths.Init();
			AlfaModelSource ms = new AlfaModelSource(true);
			ms.Alias = new AlfaMSAlias { Name = "TESTALIAS" };
			typeof(AlfaWebApplication).GetField("_mainMS", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, ms);
			AlfaModelSource previous = AlfaRunTimeEnv.ModelSource;
			AlfaRunTimeEnv.ModelSource = ms;
			try
			{
				Mock<IAlfaRequestContext> context = new Mock<IAlfaRequestContext>();
				context.SetupGet(c => c.UserAgent).Returns("Mozilla/5.0 (X11; Linux x86_64; rv:120.0) Gecko/20100101 Firefox/120.0");
				context.SetupGet(c => c.BrowserName).Returns("Firefox");
				Mock<IAlfaSessionState> session = new Mock<IAlfaSessionState>();
				SubSession subSession = new SubSession(session.Object, "s1");
				typeof(SubSession).GetField("ms", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(subSession, ms);
				typeof(SubSession).GetField("app", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(subSession, new AlfaPresentationApp(ms));

				HomeContentProvider provider = new HomeContentProvider(context.Object, session.Object) { SubSession = subSession };
				provider.CreateLoginForm();

				string html = provider.ContentObjects.First(co => co.HmlControl != null).HmlControl.GetOuterHtmlString();
				Assert.StartsWith("<div id=\"page_root\"", html);
				Assert.Contains("id=\"lgctrl_tb_usr\"", html);
				Assert.Contains("type=\"password\"", html);
				Assert.Contains("TESTALIAS", html);
			}
			finally
			{
				AlfaRunTimeEnv.ModelSource = previous;
				typeof(AlfaWebApplication).GetField("_mainMS", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			}
		}
	}
}
