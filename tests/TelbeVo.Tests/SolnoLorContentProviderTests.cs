using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using AlfaCore;
using AlfaCore.Design;
using AlfaCore.ModelSource.ModelSourceServices;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Moq;
using PrideRen;
using PrideRen.Infrastructure;
using QuanoLix;
using SolnoLor;
using SolnoLor.Common;
using TelbeVo;
using Xunit;
using ZendeLin;

namespace TelbeVo.Tests
{
	/// <summary>
	/// 033's content providers on the events the page sends them, each on a sub-session that stands
	/// on a model source without a repository.
	/// </summary>
	public class SolnoLorContentProviderTests
	{
		private class PublicationProvider : ApplicationContentProvider
		{
			public PublicationProvider(IAlfaRequestContext aContext, IAlfaSessionState aSession) : base(aContext, aSession)
			{
			}

			public void Preprocess(PresentationEvent ev)
			{
				PreprocessManagerEvent(ev);
			}
		}

		private class DesignTestProvider : DesignTestContentProvider
		{
			public DesignTestProvider(IAlfaRequestContext aContext, IAlfaSessionState aSession) : base(aContext, aSession)
			{
			}

			public void Init(string aSubSessionId, string anUrl)
			{
				InitSubsessionInternal(aSubSessionId, 0, "", anUrl);
			}
		}

		private class WFDiagramProvider : WFDiagramDesignerContentProvider
		{
			public WFDiagramProvider(IAlfaRequestContext aContext, IAlfaSessionState aSession) : base(aContext, aSession)
			{
			}

			public PresentationEvent Complete(AlfaWFDiagramDesigner aDesigner, PresentationEvent ev)
			{
				return CompleteDiagramActionEvent(aDesigner, ev);
			}
		}

		private static XmlDocument Data(string aControls)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<r><data>" + aControls + "</data></r>");
			return doc;
		}

		/// <summary>
		/// A publication button other than Complete (here Save) takes the publication chosen in the
		/// combo before the event goes on.
		/// </summary>
		[Fact]
		public void PublicationButtonTakesTheChosenPublication()
		{
			AlfaModelSource ms = new AlfaModelSource(true) { ServiceProvider = new ServiceCollection().AddOptions().BuildServiceProvider() };
			AlfaView view = new AlfaView(ms, new AlfaViewDef(), "1");
			AlfaPresentationPublication publication = new AlfaPresentationPublication(view, new AlfaControl(view, new AlfaControlDef(), "1.1"));
			AlfaPublicationDef def = new AlfaPublicationDef();
			publication.Publications.Add(def);
			PresentationEvent ev = new PresentationEvent(publication, PresentationEventType.Action, ButtonOperation.Generate_For_Publication, ButtonOperation.Save.ToString());
			ev.XmlDocument = Data("<c id=\"cmbPublication\" value=\"1\" />");
			PublicationProvider provider = new PublicationProvider(new Mock<IAlfaRequestContext>().Object, new Mock<IAlfaSessionState>().Object);

			provider.Preprocess(ev);

			Assert.Same(def, publication.SelectedPublication);
		}

		/// <summary>
		/// A design test request whose sub-session id is not (or no longer) known and that names no
		/// URL goes on to the sub-session's creation, which here, without a started web
		/// application, reports the missing main model source.
		/// </summary>
		[Fact]
		public void UnknownSubSessionWithoutUrlGoesOnToTheSubSessionCreation()
		{
			Mock<IAlfaSessionState> session = new Mock<IAlfaSessionState>();
			session.Setup(s => s["SubSessionManager"]).Returns(new SubSessionManager(session.Object));
			DesignTestProvider provider = new DesignTestProvider(new Mock<IAlfaRequestContext>().Object, session.Object);

			System.Exception ex = Record.Exception(() => provider.Init("gone", ""));

			Assert.NotNull(ex);
			Assert.Contains("Main model source has not been initialized", ex.Message);
		}

		/// <summary>
		/// A refresh of the guide page designer's project list (after a save, or when a command
		/// asks for it) replaces the list on the page: the content object puts the new combo in
		/// the old one's place.
		/// </summary>
		[Fact]
		public void ProjectListRefreshReplacesTheOldList()
		{
			RuntimePaths.Init();
			IConfiguration configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
			{
				["BriritorPresentationSessionServiceConfig:alias"] = "TEST",
				["BriritorPresentationSessionServiceConfig:msfile"] = Path.Combine(Path.GetTempPath(), "no-such-briritorms.xml"),
			}).Build();
			ServiceCollection services = new ServiceCollection();
			PresentationServicesBuilder.BuildPresentationServices(services, configuration);
			services.AddSingleton<MibeNor.Factories.IBriritorLoggerFactory, LogHelperLoggerFactoryImpl>();
			using (ServiceProvider serviceProvider = services.BuildServiceProvider())
			using (IServiceScope scope = serviceProvider.CreateScope())
			{
				AlfaModelSource ms = new AlfaModelSource(true) { ServiceProvider = scope.ServiceProvider };
				scope.ServiceProvider.GetRequiredService<IUserSessionModelSourceAccessor>().UserModelSource = ms;
				ms.ExpandManager = new ExpandManager(ms);
				AlfaPresentationApp app = new AlfaPresentationApp(ms);
				Mock<IAlfaSessionState> session = new Mock<IAlfaSessionState>();
				SubSession subSession = new SubSession(session.Object, "s1");
				typeof(SubSession).GetField("ms", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(subSession, ms);
				typeof(SubSession).GetField("app", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(subSession, app);
				GPDesigner designer = AlfaExpandDesktop.CreateGuidePageDesigner(app);
				PresentationEvent newProject = new PresentationEvent(designer, PresentationEventType.PresentationExecuteCommand);
				newProject.XmlAttributes["cmd"] = "OnNewProject";
				designer.ExecuteCommand(newProject);
				GPDesignerContentProvider provider = new GPDesignerContentProvider(new Mock<IAlfaRequestContext>().Object, session.Object) { SubSession = subSession };

				provider.UpdateProjectCombo();

				WebXmlObject xml = new WebXmlObject();
				xml.LoadXml("<r />");
				provider.ContentObjects.Last().CreateXml(xml);
				XmlElement co = (XmlElement)xml.DocumentElement.FirstChild;
				Assert.Equal(GPDesignerContentHelper.PrjComboId, co.GetAttribute("sourceid"));
				Assert.Equal("outer", co.GetAttribute("htmltype"));
				string html = co["html"].InnerText;
				Assert.Contains("id=\"" + GPDesignerContentHelper.PrjComboId + "\"", html.Substring(0, html.IndexOf('>')));
				Assert.Contains("GP Project 1*", html);
			}
		}

		/// <summary>
		/// The workflow diagram designer's page split settings form, confirmed with OK, applies its
		/// settings to the diagram and answers the diagram commands.
		/// </summary>
		[Fact]
		public void ConfirmedPageSplitSettingsAreApplied()
		{
			RuntimePaths.Init();
			AlfaDiagram diagram = new AlfaDiagram();
			diagram.Attributes = new AlfaDiagramAttributes();
			diagram.Engine = new DiagramBaseEngine(diagram);
			diagram.State = new AlfaDiagramDrawState(null, null, null);
			diagram.UndoManager.Activate();
			AlfaWFDiagramDesigner designer = new AlfaWFDiagramDesigner(null, null) { Diagram = diagram, JSConverter = new DiagramJSONConverter(diagram) };
			DDiagramEvent dev = new DDiagramEvent { type = DDiagramEventType.PageSplitSettings.ToString() };
			PresentationEvent ev = new PresentationEvent(designer, PresentationEventType.DiagramAction_Complete);
			ev.ActionInfo = new AlfaActionInfo();
			ev.ActionInfo.Argument = dev;
			ev.Result = "ok";
			ev.XmlDocument = Data("<CtrlVal id=\"dlg_ds_view_split\" value=\"true\" />");
			Assert.False(diagram.Attributes.ViewPrintLayout);
			WFDiagramProvider provider = new WFDiagramProvider(new Mock<IAlfaRequestContext>().Object, new Mock<IAlfaSessionState>().Object);

			provider.Complete(designer, ev);

			Assert.True(diagram.Attributes.ViewPrintLayout);
			Assert.NotEqual("ok", ev.Result);
		}
	}
}
