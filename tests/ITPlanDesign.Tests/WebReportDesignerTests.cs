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
    /// The report designer's tree (AlfaPresentationDesignTree, whose Designer is the ReportDesigner)
    /// opens a report's web designer: the presentation handler creates the designer's view with the
    /// tree, the event's sender, as its Activator. The designer reads the report from the
    /// ReportDesigner's selected node and, on a positive exit, writes its definition back.
    /// </summary>
    public class WebReportDesignerTests
    {
        [Fact]
        public void TheGanttDesignerOpenedFromTheReportTreeWritesTheReportsGanttBack()
        {
            AlfaModelSource ms = new AlfaModelSource(true);
            AlfaViewDef treeViewDef = new AlfaViewDef { Name = "ReportDesigner", CheckRights = false };
            AlfaView treeView = new AlfaView(ms, treeViewDef, "ReportDesigner") { Globals = new AlfaGlobalVars("View") };
            AlfaPresentationDesignTree tree = new AlfaPresentationDesignTree(treeView, null);
            tree.Init();
            ReportDesigner designer = new ReportDesigner(ms, ExpandModule.Designers.Reports);
            designer.DesignTree = tree;
            tree.Designer = designer;

            AlfaControlDef gantt = new AlfaControlDef { Type = "Presentation", SubType = "GanttDiagram" };
            gantt.XmlDef = "<GanttReport StartYear=\"2024\" EndYear=\"2026\" />";
            AlfaViewDef viewDef = new AlfaViewDef();
            viewDef.Controls.Add(gantt);
            AlfaReport report = new AlfaReport("Plan") { ViewDef = viewDef };
            tree.SelectedNode = new AlfaExplNode { Tag = report };

            AlfaView editor = new AlfaView(ms, "CustomGanttReport_DesignerWeb") { Globals = treeView.Globals.CreateNext("Editor") };
            editor.Activator = tree;
            CustomGanttReport_DesignerWeb handler = new CustomGanttReport_DesignerWeb();
            handler.SetContext(new AlfaContext(ms));

            handler.OnEnterView(editor);
            Assert.True(editor.ErrorState.IsEmpty, editor.ErrorState.Message);

            // the definition goes back into the control before the designer is told of the change
            // (which needs the expand manager of a repository's model)
            handler.OnExitView(editor, true);
            Assert.Contains("ShowLegend", gantt.XmlDef);
        }
    }
}
