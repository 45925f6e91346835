using System.Collections.Specialized;
using AlfaCore;
using Moq;
using QuanoLix;
using SolnoLor;
using SolnoLor.Common;
using Xunit;

namespace TelbeVo.Tests
{
	/// <summary>
	/// PubSource.aspx's provider for the internal browser: a request without a publication or
	/// snapshot token gets the initial-load PubSourceContentProvider, which finds its export
	/// context by the request's ctxid and renders a page unless SVG export data is attached.
	/// </summary>
	public class SolnoLorPubSourceTests
	{
		[Fact]
		public void FactoryGivesInitialLoadProviderBoundToTheExportContext()
		{
			RuntimePaths.Init();
			// the site's virtual root, as the ASP.NET host sets it (the URL resolver reads it)
			if (System.AppDomain.CurrentDomain.GetData(".appVPath") == null)
				System.AppDomain.CurrentDomain.SetData(".appVPath", "/");
			string key = AlfaWebExportContextData.CreateUniqueKey();
			AlfaWebExportContextData ctx = new AlfaWebExportContextData();
			AlfaRunTimeEnv.ExportContextData[key] = ctx;
			try
			{
				Mock<IAlfaRequestContext> context = new Mock<IAlfaRequestContext>();
				context.SetupGet(c => c.QueryParameters).Returns(new NameValueCollection { { "ctxid", key } });
				Mock<IAlfaSessionState> session = new Mock<IAlfaSessionState>();

				ContentProvider provider = InternalBrowserContentProviderFactory.CreateContentProvider(context.Object, session.Object);

				PubSourceContentProvider pubSource = Assert.IsType<PubSourceContentProvider>(provider);
				Assert.False(string.IsNullOrEmpty(pubSource.InitialSubsessionId));
				Assert.True(pubSource.ShouldRenderOutput);
				ctx.ExportData = new AlfaWebExportContextData.InternalExportExchangeData();
				Assert.False(pubSource.ShouldRenderOutput);
			}
			finally
			{
				AlfaRunTimeEnv.ExportContextData.TryRemove(key, out _);
			}
		}
	}
}
