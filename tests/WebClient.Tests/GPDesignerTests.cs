/*
 * Drives a guide page designer with the same PresentationEvent commands the web client sends, on a
 * session model source built from the web host's presentation services and an in-memory
 * configuration. BuildPresentationServices, CreateSessionModelSource and CreateDesignerControl set
 * up the services, the scope's session model source and the one-control view the designer sits on,
 * and PMDesignerSelectorTests reuses all three. The test attaches the designer to its control
 * before Init and creates a project first. Every later lookup searches from designer.ProjectNode,
 * so each step relies on the tree the earlier commands built.
 */
using System.Collections.Generic;
using System.IO;
using AlfaCore;
using AlfaCore.Design;
using AlfaCore.ModelSource.ModelSourceServices;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using PrideRen;
using PrideRen.Infrastructure;
using QuanoLix;
using Xunit;
using ZendeLin;

namespace WebClient.Tests
{
    /// <summary>
    /// The guide page designer as the web client drives it (033's GPDesignerContentProvider hands
    /// the client's commands to GPDesigner.ExecuteCommand) on a model source with the presentation
    /// services of the web host and a designer session, without a repository.
    /// </summary>
    public class GPDesignerTests
    {
        /// <summary>
        /// Wraps one client command. The cmd attribute is set only when a command name is given, so
        /// node selections pass null and carry just the node id in Arg.
        /// </summary>
        private static void Run(GPDesigner designer, PresentationEventType aType, string aCommand, string anArg)
        {
            PresentationEvent ev = new PresentationEvent(designer, aType);
            if (aCommand != null)
                ev.XmlAttributes["cmd"] = aCommand;
            ev.Arg = anArg;
            designer.ExecuteCommand(ev);
        }

        /// <summary>
        /// Depth-first pre-order search that returns the first node whose Tag is a T. The node
        /// itself is tested before its sub-nodes, which are searched in order, and null comes back
        /// when nothing matches.
        /// </summary>
        private static AlfaExplNode FindNode<T>(AlfaExplNode aNode)
        {
            if (aNode.Tag is T)
                return aNode;
            // HasSubNodes is checked on each pass before Nodes is read.
            for (int i = 0; aNode.HasSubNodes && i < aNode.Nodes.Count; i++)
            {
                AlfaExplNode found = FindNode<T>((AlfaExplNode)aNode.Nodes[i]);
                if (found != null)
                    return found;
            }
            return null;
        }

        // the web client's presentation services, without a repository
        internal static ServiceProvider BuildPresentationServices()
        {
            // The alias file path names a file in the temp folder that nothing here creates, so no
            // repository alias file is read.
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                ["BriritorPresentationSessionServiceConfig:alias"] = "TEST",
                ["BriritorPresentationSessionServiceConfig:msfile"] = Path.Combine(Path.GetTempPath(), "no-such-briritorms.xml"),
            }).Build();
            var services = new ServiceCollection();
            PresentationServicesBuilder.BuildPresentationServices(services, configuration);
            // The caller owns the returned provider and disposes it.
            return services.BuildServiceProvider();
        }

        // the user session's model source of the scope, as the designers find it, with its Expand manager
        internal static AlfaModelSource CreateSessionModelSource(IServiceScope scope)
        {
            // The model source uses the scope's provider and is registered as that scope's user
            // session model source. Anything resolving IUserSessionModelSourceAccessor from the
            // same scope therefore gets this instance.
            AlfaModelSource ms = new AlfaModelSource(true) { ServiceProvider = scope.ServiceProvider };
            scope.ServiceProvider.GetRequiredService<IUserSessionModelSourceAccessor>().UserModelSource = ms;
            ms.ExpandManager = new ExpandManager(ms);
            return ms;
        }

        // a designer's view as AlfaExpandDesktop makes it: one Presentation control of the designer's subtype
        internal static AlfaControl CreateDesignerControl(AlfaModelSource ms, string aViewName, string aSubType, string anId)
        {
            // The control definition's name expnddsgnr_ctrl is also the name FindControlByName
            // looks up after Init, so the two strings must stay equal.
            AlfaViewDef viewDef = new AlfaViewDef();
            viewDef.Name = aViewName;
            AlfaControlDef controlDef = new AlfaControlDef();
            controlDef.Name = "expnddsgnr_ctrl";
            controlDef.Type = "Presentation";
            controlDef.SubType = aSubType;
            viewDef.Controls.Add(controlDef);
            AlfaView view = new AlfaView(ms, viewDef, anId);
            view.Init();
            return view.FindControlByName("expnddsgnr_ctrl");
        }

        [Fact]
        public void The_designer_edits_a_new_guide_page_project_and_pastes_a_copied_navigator_item()
        {
            // Using declarations unwind in reverse, so the scope is disposed before the provider.
            using var provider = BuildPresentationServices();
            using var scope = provider.CreateScope();
            AlfaModelSource ms = CreateSessionModelSource(scope);

            AlfaControl control = CreateDesignerControl(ms, "ALFA_GPD", "GPDesigner", "GPD_1");
            GPDesigner designer = new GPDesigner(control.View, control);
            // The designer becomes the control's presentation object before Init runs.
            control.PresentationObject = designer;
            designer.Init();

            // A new project leaves its start page selected, so the grid holds a
            // StartPageDescriptor.
            Run(designer, PresentationEventType.PresentationExecuteCommand, "OnNewProject", null);
            GPProject project = designer.Project;
            Assert.IsType<StartPageDescriptor>(designer.Grid.SelectedObject);

            // the project node is a designer node with its own property sheet
            Run(designer, PresentationEventType.Explorer_SelectNode, null, designer.ProjectNode.Id);
            Assert.IsType<ProjectDescriptor>(designer.Grid.SelectedObject);

            // Selecting the navigator node makes OnAddNavigatorItem add to that navigator and
            // leave the new item selected.
            AlfaExplNode navigatorNode = FindNode<GPNavigator>(designer.ProjectNode);
            Run(designer, PresentationEventType.Explorer_SelectNode, null, navigatorNode.Id);
            Run(designer, PresentationEventType.PresentationExecuteCommand, "OnAddNavigatorItem", null);
            Assert.IsType<NavigatorItemDescriptor>(designer.Grid.SelectedObject);
            GPNavigatorItem item = (GPNavigatorItem)designer.SelectedNode.Tag;
            item.Text = "Products";
            // Both commands act on the current selection: a topic is created under the item, then
            // an external link is added to it, and the link ends up selected.
            Run(designer, PresentationEventType.PresentationExecuteCommand, "OnCreateTopic", null);
            Run(designer, PresentationEventType.PresentationExecuteCommand, "OnAddTopicExtLink", null);
            Assert.IsType<ExternalLinkDescriptor>(designer.Grid.SelectedObject);

            // The selection moved to the link, so the item is found again from the project node
            // before it is copied.
            Run(designer, PresentationEventType.Explorer_SelectNode, null, FindNode<GPNavigatorItem>(designer.ProjectNode).Id);
            Run(designer, PresentationEventType.PresentationExecuteCommand, "OnCopyToClipboard", null);
            navigatorNode = FindNode<GPNavigator>(designer.ProjectNode);
            Run(designer, PresentationEventType.Explorer_SelectNode, null, navigatorNode.Id);
            Run(designer, PresentationEventType.PresentationExecuteCommand, "OnPasteFromClipboard", null);

            GPNavigator navigator = (GPNavigator)navigatorNode.Tag;
            // Paste appends the copy after the original, so there are two items and the copy is at
            // index 1. It has the same text but its own Id, and it shares the very same topic
            // instance (Assert.Same).
            Assert.Equal(2, navigator.Items.Count);
            GPNavigatorItem copy = (GPNavigatorItem)navigator.Items[1];
            Assert.Equal("Products", copy.Text);
            Assert.NotEqual(item.Id, copy.Id);
            Assert.Same(item.Topics[0], copy.Topics[0]);
            Assert.Equal(new[] { "Products", "Products" }, navigator.GetAllItemsNames(null));

            // the saved project reads back with the topic's link
            GPProject reread = new GPProject();
            // The project's clipboard string is read back as UTF-8 XML into a fresh GPProject. The
            // first start page's first navigator item must still hold a topic with exactly one
            // link, the external one.
            reread.ReadXml(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(project.GetClipboardString())));
            GPTopic topic = (GPTopic)((GPNavigatorItem)reread.StartPages[0].Navigator.Items[0]).Topics[0];
            Assert.IsType<GPExternalLink>(Assert.Single(topic.Links));
        }
    }
}
