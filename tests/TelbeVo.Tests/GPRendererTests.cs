using AlfaCore;
using Moq;
using PrideRen;
using PrideRen.Html;
using TelbeVo;
using Xunit;

namespace TelbeVo.Tests
{
	public class GPRendererTests
	{
		/// <summary>
		/// A guide page's external link rendered at runtime as 033's application provider renders the
		/// start page (new GPRenderer(page, this, false)): an anchor with the tooltip as title (quotes
		/// dropped) whose click opens the absolute URL through the guide page's script; the same URL
		/// marked relative is refused (empty target, false).
		/// </summary>
		[Fact]
		public void ExternalLinkOpensItsUrlThroughTheGuidePage()
		{
			RuntimePaths.Init();
			Mock<IContentProvider> provider = new Mock<IContentProvider>();
			provider.SetupGet(p => p.App).Returns(new AlfaPresentationApp(new AlfaModelSource(true)));
			GPProject project = new GPProject();
			GPRenderer renderer = new GPRenderer(new GPStartPage(project), provider.Object, false);
			GPExternalLink link = new GPExternalLink(project);
			link.Text = "Docs";
			link.Url = "https://example.org/docs";
			link.Tooltip = "The \"docs\"";

			GenericControl parent = new GenericControl(provider.Object, "div");
			renderer.RenderExternalLink(link, parent);
			string html = parent.GetOuterHtmlString();

			Assert.Contains("title=\"The docs\"", html);
			Assert.Contains("window.guidePage.ExternalLinkClicked(event, &quot;https://example.org/docs&quot;,true)", html);
			Assert.Contains(">Docs</a>", html);

			link.Relative = true;
			parent = new GenericControl(provider.Object, "div");
			renderer.RenderExternalLink(link, parent);
			Assert.Contains("ExternalLinkClicked(event, &quot;&quot;,false)", parent.GetOuterHtmlString());
		}
	}
}
