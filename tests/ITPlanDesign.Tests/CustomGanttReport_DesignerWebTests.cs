/*
 * Opens the Gantt web designer from a report tree, pastes a clipboard fragment onto a node of the
 * designer's own tree, and checks that a positive exit writes the pasted values into the Gantt
 * control's XmlDef. OpenDesigner must run first in each test, because it sets all four fields: it
 * wraps aXmlDef in a one-control report, enters the designer view, and has the handler fill the
 * design tree. xUnit creates a new instance for each test, so the fields never carry over between
 * tests.
 */
using AlfaCore;
using FenmeTo;
using PrideRen;
using QuanoLix;
using Xunit;

namespace ITPlanDesign.Tests
{
    /// <summary>
    /// The Gantt web designer opened from the report tree, as in WebReportDesignerTests: a paste
    /// from the designer's clipboard (a DefFragment) onto a node of its own tree, then a positive
    /// exit that writes the definition back into the Gantt control.
    /// </summary>
    public class CustomGanttReport_DesignerWebTests
    {
        /// <summary>
        /// The test reads this control's XmlDef after exit to see what the designer saved.
        /// </summary>
        private AlfaControlDef gantt;
        private AlfaView editor;
        private CustomGanttReport_DesignerWeb handler;
        private AlfaPresentationDesignTree designTree;

        private void OpenDesigner(string aXmlDef)
        {
            AlfaModelSource ms = new AlfaModelSource(true);
            gantt = new AlfaControlDef { Type = "Presentation", SubType = "GanttDiagram" };
            gantt.XmlDef = aXmlDef;
            AlfaViewDef viewDef = new AlfaViewDef();
            viewDef.Controls.Add(gantt);
            AlfaReport report = new AlfaReport("Plan") { ViewDef = viewDef };

            editor = ReportTreeDesigner.OpenView(ms, report, "CustomGanttReport_DesignerWeb");
            handler = new CustomGanttReport_DesignerWeb();
            handler.SetContext(new AlfaContext(ms));
            handler.OnEnterView(editor);
            // This stops the test early, showing the handler's message, if entering the view
            // failed.
            Assert.True(editor.ErrorState.IsEmpty, editor.ErrorState.Message);

            designTree = ReportTreeDesigner.DesignTree(ms, handler, editor);
        }

        private AlfaExplNode ReportNode()
        {
            // The first child of the root is treated as the report node, and both tests paste onto
            // it or onto its children.
            return (AlfaExplNode)designTree.Explorer.RootNode.Nodes[0];
        }

        [Fact]
        public void AReportPastedOntoTheReportNodeIsWhatTheExitSaves()
        {
            OpenDesigner("<GanttReport StartYear=\"2024\" EndYear=\"2026\" />");

            // The start year goes from 2024 to 2031, so finding 2031 in XmlDef after exit can only
            // come from the paste.
            ReportTreeDesigner.Paste(handler, ReportNode(), "<GanttReport StartYear=\"2031\" EndYear=\"2033\" />");
            handler.OnExitView(editor, true);

            Assert.Contains("StartYear=\"2031\"", gantt.XmlDef);
        }

        [Fact]
        public void AConnectionQueryPastedOntoTheConnectionQueryNodeReplacesIt()
        {
            OpenDesigner("<GanttReport StartYear=\"2024\" EndYear=\"2026\"><GanttReportConnectionQuery From=\"Old\" /></GanttReport>");
            AlfaExplNode queryNode = null;
            // This scans the report node's children for the node whose Tag is the connection
            // query; if several match, the last one wins.
            foreach (AlfaExplNode node in ReportNode().Nodes)
                if (node.Tag is ITPlanSolution.GanttReportConnectionQuery)
                    queryNode = node;
            Assert.NotNull(queryNode);

            ReportTreeDesigner.Paste(handler, queryNode, "<GanttReportConnectionQuery From=\"Predecessor\" To=\"Successor\" />");
            handler.OnExitView(editor, true);

            // The original query had From="Old", so finding Predecessor shows the pasted query
            // replaced it rather than being ignored.
            Assert.Contains("From=\"Predecessor\"", gantt.XmlDef);
        }
    }
}
