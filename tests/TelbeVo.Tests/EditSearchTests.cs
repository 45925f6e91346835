using Moq;
using TelbeVo;
using Xunit;

namespace TelbeVo.Tests
{
	public class EditSearchTests
	{
		/// <summary>
		/// An edit search rendered for an owner that uses ARIA, as an inplace dataset cell creates it
		/// (new EditSearch(owner, viewId, ctrlId, ...)): its input stays typable, as its
		/// aria-readonly="false" says.
		/// </summary>
		[Fact]
		public void InputStaysTypableWhenTheOwnerUsesAria()
		{
			RuntimePaths.Init();
			Mock<IContentProvider> provider = new Mock<IContentProvider>();
			provider.SetupGet(p => p.UseAria).Returns(true);

			EditSearch edit = new EditSearch(provider.Object, "v1", "c1", true, true);
			edit.ID = "cell1";
			edit.CreateContent(false);
			string html = edit.GetOuterHtmlString();

			Assert.Contains("id=\"cell1_edt\"", html);
			Assert.Contains("aria-readonly=\"false\"", html);
			Assert.DoesNotContain("readonly=\"true\"", html);
		}
	}
}
