using Moq;
using TelbeVo;
using Xunit;

namespace TelbeVo.Tests
{
	public class ShieldControlTests
	{
		/// <summary>
		/// A content provider puts the shield into its page as 033's providers do (new
		/// ShieldControl(this)): the overlay renders hidden above the page with its wait table, and
		/// the provider is handed the script that creates the client's shield.
		/// </summary>
		[Fact]
		public void ShieldRendersHiddenOverlayAndRegistersItsScript()
		{
			RuntimePaths.Init();
			Mock<IContentProvider> provider = new Mock<IContentProvider>();
			provider.SetupGet(p => p.UseAria).Returns(true);

			ShieldControl shield = new ShieldControl(provider.Object);
			string html = shield.GetOuterHtmlString();

			Assert.StartsWith("<div id=\"_shield\"", html);
			Assert.Contains("class=\"shield\"", html);
			Assert.Contains("display:none", html.Replace(" ", ""));
			Assert.Contains("z-index:25000", html.Replace(" ", ""));
			Assert.Contains("<table id=\"shield_progress\"", html);
			Assert.Contains("class=\"shldtx\"", html);
			Assert.EndsWith("</div>", html);
			provider.Verify(p => p.AddContentObject("", null, It.Is<string>(s => s.StartsWith("Shield.prototype.Create();"))), Times.Once());
		}
	}
}
