using System.Text.RegularExpressions;
using AlfaCore;
using Moq;
using PrideRen;
using TelbeVo;
using Xunit;

namespace TelbeVo.Tests
{
	public class GPTopicIncludedViewTests
	{
		/// <summary>
		/// A topic that includes a report, rendered as 033's application provider renders a topics
		/// page: the renderer keeps 100 tab positions for the included view, and the topic carries the
		/// index (TabIndex) from which 033 numbers the view's controls (TabIndex - 100); no element of
		/// the topic itself takes an index of that range.
		/// </summary>
		[Fact]
		public void TopicKeepsTheTabRangeOfItsIncludedView()
		{
			RuntimePaths.Init();
			Mock<IContentProvider> provider = new Mock<IContentProvider>();
			provider.SetupGet(p => p.App).Returns(new AlfaPresentationApp(new AlfaModelSource(true)));
			GPProject project = new GPProject();
			GPRenderer renderer = new GPRenderer(new GPStartPage(project), provider.Object, false);
			renderer.TabIndex = 10;
			GPTopic topic = new GPTopic(project);
			topic.InclObjType = GPIncludedObjectType.Report;
			topic.Report = "Applications";

			GenericControl parent = new GenericControl(provider.Object, "div");
			renderer.RenderTopic(topic, parent);
			string html = parent.GetOuterHtmlString();

			Assert.Contains("id=\"" + GPTopic.GetViewContaitnerId(topic) + "\"", html);
			Assert.True(topic.TabIndex - 100 > 10);
			foreach (System.Text.RegularExpressions.Match m in Regex.Matches(html, "tabindex=\"(\\d+)\""))
			{
				int index = int.Parse(m.Groups[1].Value);
				Assert.False(index >= topic.TabIndex - 100 && index < topic.TabIndex, "tab index " + index + " is in the included view's range");
			}
		}
	}
}
