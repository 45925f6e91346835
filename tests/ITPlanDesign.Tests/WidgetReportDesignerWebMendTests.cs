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
    /// Cancelling the widget report designer leaves the report with the view it was opened with.
    /// </summary>
    public class WidgetReportDesignerWebMendTests
    {
        [Fact]
        public void CancellingTheDesignerKeepsTheReportsView()
        {
            AlfaModelSource ms = new AlfaModelSource(true);
            AlfaViewDef treeViewDef = new AlfaViewDef { Name = "ReportDesigner", CheckRights = false };
            AlfaView treeView = new AlfaView(ms, treeViewDef, "ReportDesigner") { Globals = new AlfaGlobalVars("View") };
            AlfaPresentationDesignTree tree = new AlfaPresentationDesignTree(treeView, null);
            tree.Init();
            ReportDesigner designer = new ReportDesigner(ms, ExpandModule.Designers.Reports);
            designer.DesignTree = tree;
            tree.Designer = designer;

            AlfaViewDef viewDef = new AlfaViewDef();
            AlfaCore.Widget.AlfaWidgetManager.AddPresentationObjectDef(viewDef);
            AlfaReport report = new AlfaReport("Widgets") { ViewDef = viewDef };
            tree.SelectedNode = new AlfaExplNode { Tag = report };

            AlfaView editor = new AlfaView(ms, "WidgetReportDesignerWeb") { Globals = treeView.Globals.CreateNext("Editor") };
            editor.Activator = tree;
            WidgetReportDesignerWeb handler = new WidgetReportDesignerWeb();
            handler.SetContext(new AlfaContext(ms));
            handler.OnEnterView(editor);
            Assert.True(editor.ErrorState.IsEmpty, editor.ErrorState.Message);

            handler.OnExitView(editor, false);
            Assert.Same(viewDef, report.ViewDef);
        }
    }
}
