using Moq;
using TelbeVo;
using Xunit;

namespace TelbeVo.Tests
{
	public class EditDropdownTests
	{
		/// <summary>
		/// An edit dropdown rendered with its scripts and no explicit client name takes its name
		/// from its ID, and the client object is created under that same name.
		/// </summary>
		[Fact]
		public void ClientObjectGetsTheNameDerivedFromTheId()
		{
			RuntimePaths.Init();
			Mock<IContentProvider> provider = new Mock<IContentProvider>();
			string script = null;
			provider.Setup(p => p.AddContentObject("", null, It.IsAny<string>()))
				.Callback<string, GenericControl, string>((id, ctrl, s) => script = s);

			EditDropdown edit = new EditDropdown(provider.Object);
			edit.ID = "ed1";
			edit.CreateContent(true);

			Assert.Contains("_flpckr_ed1 = new EditDropdown(\"_flpckr_ed1\", \"ed1\"", script);
		}
	}
}
