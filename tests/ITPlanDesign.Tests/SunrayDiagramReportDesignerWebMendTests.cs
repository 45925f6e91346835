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
    /// A whole report pasted onto the report node of the sunray designer is what a positive exit
    /// writes back into the report's control.
    /// </summary>
    public class SunrayDiagramReportDesignerWebMendTests
    {
        [Fact]
        public void AWholeReportPastedOnTheReportNodeIsSavedOnExit()
        {
            AlfaModelSource ms = new AlfaModelSource(true);
            AlfaViewDef treeViewDef = new AlfaViewDef { Name = "ReportDesigner", CheckRights = false };
            AlfaView treeView = new AlfaView(ms, treeViewDef, "ReportDesigner") { Globals = new AlfaGlobalVars("View") };
            AlfaPresentationDesignTree tree = new AlfaPresentationDesignTree(treeView, null);
            tree.Init();
            ReportDesigner designer = new ReportDesigner(ms, ExpandModule.Designers.Reports);
            designer.DesignTree = tree;
            tree.Designer = designer;

            AlfaControlDef graphic = new AlfaControlDef { Type = "Presentation", SubType = "BusinessGraphics" };
            graphic.XmlDef = "<SunrayDiagramReportDef Width=\"800\" Height=\"600\" />";
            AlfaViewDef viewDef = new AlfaViewDef();
            viewDef.Controls.Add(graphic);
            AlfaReport report = new AlfaReport("Sunray") { ViewDef = viewDef };
            tree.SelectedNode = new AlfaExplNode { Tag = report };

            AlfaView editor = new AlfaView(ms, "SunrayDiagramReportDesignerWeb") { Globals = treeView.Globals.CreateNext("Editor") };
            editor.Activator = tree;
            SunrayDiagramReportDesignerWeb handler = new SunrayDiagramReportDesignerWeb();
            handler.SetContext(new AlfaContext(ms));
            handler.OnEnterView(editor);
            Assert.True(editor.ErrorState.IsEmpty, editor.ErrorState.Message);

            // the designer's own tree, with a grid for the selected node's properties
            AlfaViewDef designViewDef = new AlfaViewDef { Name = "SunrayDesign", CheckRights = false };
            AlfaView designView = new AlfaView(ms, designViewDef, "SunrayDesign") { Globals = treeView.Globals.CreateNext("Design") };
            AlfaPresentationDesignTree designTree = new AlfaPresentationDesignTree(designView, null);
            designTree.Init();
            designTree.Grid = new AlfaPresentationPropertyGrid(designView, null);
            handler.OnGetExplorerNodes(designTree);
            AlfaExplNode reportNode = designTree.SelectedNode;

            XmlReader reader = new XmlTextReader(new StringReader(
                "<DefFragment><SunrayDiagramReportDef Width=\"1234\" Height=\"600\" /></DefFragment>"));
            typeof(SunrayDiagramReportDesignerWeb)
                .GetMethod("PasteReportObject", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(handler, new object[] { null, reader, reportNode });

            handler.OnExitView(editor, true);
            Assert.Contains("Width=\"1234\"", graphic.XmlDef);
        }
    }
}
