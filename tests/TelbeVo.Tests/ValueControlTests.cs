using AlfaCore;
using Moq;
using PrideRen;
using QuanoLix;
using TelbeVo;
using Xunit;

namespace TelbeVo.Tests
{
	public class ValueControlTests
	{
		// a value control rendered as ViewPanel renders one: new ValueControl(owner, control), then
		// Create()
		private static string Render(AlfaModelSource ms, AlfaControl aControl)
		{
			Mock<IContentProvider> provider = new Mock<IContentProvider>();
			provider.SetupGet(p => p.App).Returns(new AlfaPresentationApp(ms));
			provider.SetupGet(p => p.GuiScheme).Returns(new AlfaGuiScheme(AlfaGuiScheme.GetNewName()));
			ValueControl value = new ValueControl(provider.Object, aControl);
			value.Create();
			return value.GetOuterHtmlString();
		}

		// a control with inline navigation over a query's row (NAME, LINK)
		private static string RenderRow(string aLink)
		{
			AlfaModelSource ms = new AlfaModelSource(true);
			AlfaControl control = new AlfaControl(new AlfaView(ms, new AlfaViewDef(), "v"), new AlfaControlDef { InlineNavigation = true }, "1");
			AlfaDataSet ds = new AlfaDataSet();
			ds.AddColumn("NAME", AlfaValueType.String);
			ds.AddColumn("LINK", AlfaValueType.String);
			AlfaDataSetRow row = ds.AddEmptyRow();
			row.Reference = new AlfaReference(57, 1);
			row.Values[0].Set("Notes");
			row.Values[1].Set(aLink);
			control.DataSet = ds;
			return Render(ms, control);
		}

		// a URI link control with the link AlfaView took from its query's LINK column
		private static string RenderUriLink(string aLink)
		{
			AlfaModelSource ms = new AlfaModelSource(true);
			AlfaControl control = new AlfaControl(new AlfaView(ms, new AlfaViewDef(), "v"), new AlfaControlDef { SubType = "AlfaUriLink" }, "1");
			control.ControlDef.ValueControlDef.DisplayStyle = ValueDisplayStyle.UrlValue;
			control.Data = "Notes";
			control.Picture = aLink;
			return Render(ms, control);
		}

		/// <summary>
		/// A LINK column's address becomes the link's target when it is a web address; an address
		/// of a scheme outside the ones links may open leaves the link without a target.
		/// </summary>
		[Fact]
		public void LinkColumnIsTheTargetOnlyForAnAddressOfALinkScheme()
		{
			RuntimePaths.Init();
			Assert.Contains("href=\"https://example.org/notes\"", RenderRow("https://example.org/notes"));
			Assert.Contains("href=\"https://example.org/notes\"", RenderUriLink("https://example.org/notes"));

			string row = RenderRow("data:text/plain,Notes"), uriLink = RenderUriLink("data:text/plain,Notes");
			Assert.Contains(">Notes</a>", row);
			Assert.DoesNotContain("href=", row);
			Assert.Contains(">Notes</a>", uriLink);
			Assert.DoesNotContain("href=", uriLink);
		}
	}
}
