using System.Collections.Generic;
using System.IO;
using AlfaCore;
using AlfaCore.Design;
using AlfaCore.ModelSource.ModelSourceServices;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Moq;
using PrideRen;
using PrideRen.Infrastructure;
using TelbeVo;
using Xunit;
using ZendeLin;

namespace TelbeVo.Tests
{
	public class GPDesignerControlTests
	{
		/// <summary>
		/// The classic web client's guide page designer page: the Expand desktop's factory creates the
		/// designer (as 033's GPDesignerContentProvider does), a new project is made by the designer's
		/// command, and 051's GPDesignerControl renders its tree (the project node with its caption
		/// and the page node) beside the property grid of the selected node.
		/// </summary>
		[Fact]
		public void TheDesignerControlRendersTheTreeOfANewGuidePageProject()
		{
			RuntimePaths.Init();
			IConfiguration configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
			{
				["BriritorPresentationSessionServiceConfig:alias"] = "TEST",
				["BriritorPresentationSessionServiceConfig:msfile"] = Path.Combine(Path.GetTempPath(), "no-such-briritorms.xml"),
			}).Build();
			ServiceCollection services = new ServiceCollection();
			PresentationServicesBuilder.BuildPresentationServices(services, configuration);
			// the logger factory that the web host registers beside the presentation services
			services.AddSingleton<MibeNor.Factories.IBriritorLoggerFactory, LogHelperLoggerFactoryImpl>();
			using (ServiceProvider provider = services.BuildServiceProvider())
			using (IServiceScope scope = provider.CreateScope())
			{
				AlfaModelSource ms = new AlfaModelSource(true) { ServiceProvider = scope.ServiceProvider };
				scope.ServiceProvider.GetRequiredService<IUserSessionModelSourceAccessor>().UserModelSource = ms;
				ms.ExpandManager = new ExpandManager(ms);
				AlfaPresentationApp app = new AlfaPresentationApp(ms);

				GPDesigner designer = AlfaExpandDesktop.CreateGuidePageDesigner(app);
				Assert.Same(designer, AlfaExpandDesktop.CreateGuidePageDesigner(app));
				PresentationEvent ev = new PresentationEvent(designer, PresentationEventType.PresentationExecuteCommand);
				ev.XmlAttributes["cmd"] = "OnNewProject";
				designer.ExecuteCommand(ev);

				Mock<IContentProvider> contentProvider = new Mock<IContentProvider>();
				contentProvider.SetupGet(p => p.App).Returns(app);
				contentProvider.SetupGet(p => p.PresentationManager).Returns(new AlfaPresentationManager(ms, app));
				GPDesignerControl control = new GPDesignerControl(contentProvider.Object, designer);
				control.CreateContent(false);
				string html = control.GetOuterHtmlString();

				Assert.Contains("GP Project 1*", html);
				Assert.Contains("Guide Page 1", html);
				Assert.Contains("id=\"" + designer.GridId + "\"", html);
			}
		}
	}
}
