using System.IO;
using System.Reflection;
using System.Xml;
using AlfaCore;
using AlfaCore.Design;
using FenmeTo;
using PrideRen;
using QuanoLix;
using Xunit;
using ZendeLin.Expand;

namespace ITPlanDesign.Tests
{
    /// <summary>
    /// The Gantt web designer opened from the report tree, as in WebReportDesignerTests: a paste
    /// from the designer's clipboard (a DefFragment) onto a node of its own tree, then a positive
    /// exit that writes the definition back into the Gantt control.
    /// </summary>
    public class CustomGanttReport_DesignerWebMendTests
    {
        private AlfaControlDef gantt;
        private AlfaView editor;
        private CustomGanttReport_DesignerWeb handler;
        private AlfaPresentationDesignTree designTree;

        private void OpenDesigner(string aXmlDef)
        {
            AlfaModelSource ms = new AlfaModelSource(true);
            AlfaViewDef treeViewDef = new AlfaViewDef { Name = "ReportDesigner", CheckRights = false };
            AlfaView treeView = new AlfaView(ms, treeViewDef, "ReportDesigner") { Globals = new AlfaGlobalVars("View") };
            AlfaPresentationDesignTree tree = new AlfaPresentationDesignTree(treeView, null);
            tree.Init();
            ReportDesigner designer = new ReportDesigner(ms, ExpandModule.Designers.Reports);
            designer.DesignTree = tree;
            tree.Designer = designer;

            gantt = new AlfaControlDef { Type = "Presentation", SubType = "GanttDiagram" };
            gantt.XmlDef = aXmlDef;
            AlfaViewDef viewDef = new AlfaViewDef();
            viewDef.Controls.Add(gantt);
            AlfaReport report = new AlfaReport("Plan") { ViewDef = viewDef };
            tree.SelectedNode = new AlfaExplNode { Tag = report };

            editor = new AlfaView(ms, "CustomGanttReport_DesignerWeb") { Globals = treeView.Globals.CreateNext("Editor") };
            editor.Activator = tree;
            handler = new CustomGanttReport_DesignerWeb();
            handler.SetContext(new AlfaContext(ms));
            handler.OnEnterView(editor);
            Assert.True(editor.ErrorState.IsEmpty, editor.ErrorState.Message);

            // the designer's own tree
            AlfaView designView = new AlfaView(ms, new AlfaViewDef { Name = "Designer", CheckRights = false }, "Designer") { Globals = editor.Globals };
            designTree = new AlfaPresentationDesignTree(designView, null);
            designTree.Init();
            designTree.Grid = new AlfaPresentationPropertyGrid(ms, null);
            handler.OnGetExplorerNodes(designTree);
        }

        private void Paste(AlfaExplNode aNode, string aFragment)
        {
            MethodInfo paste = typeof(CustomGanttReport_DesignerWeb).GetMethod("PasteReportObject", BindingFlags.NonPublic | BindingFlags.Instance);
            using (XmlTextReader reader = new XmlTextReader(new StringReader("<DefFragment>" + aFragment + "</DefFragment>")))
                paste.Invoke(handler, new object[] { null, reader, aNode });
        }

        private AlfaExplNode ReportNode()
        {
            return (AlfaExplNode)designTree.Explorer.RootNode.Nodes[0];
        }

        [Fact]
        public void AReportPastedOntoTheReportNodeIsWhatTheExitSaves()
        {
            OpenDesigner("<GanttReport StartYear=\"2024\" EndYear=\"2026\" />");

            Paste(ReportNode(), "<GanttReport StartYear=\"2031\" EndYear=\"2033\" />");
            handler.OnExitView(editor, true);

            Assert.Contains("StartYear=\"2031\"", gantt.XmlDef);
        }

        [Fact]
        public void AConnectionQueryPastedOntoTheConnectionQueryNodeReplacesIt()
        {
            OpenDesigner("<GanttReport StartYear=\"2024\" EndYear=\"2026\"><GanttReportConnectionQuery From=\"Old\" /></GanttReport>");
            AlfaExplNode queryNode = null;
            foreach (AlfaExplNode node in ReportNode().Nodes)
                if (node.Tag is ITPlanSolution.GanttReportConnectionQuery)
                    queryNode = node;
            Assert.NotNull(queryNode);

            Paste(queryNode, "<GanttReportConnectionQuery From=\"Predecessor\" To=\"Successor\" />");
            handler.OnExitView(editor, true);

            Assert.Contains("From=\"Predecessor\"", gantt.XmlDef);
        }
    }
}
