/*
 * Builds a report whose BusinessGraphics control holds a sunray definition of width 800. It opens
 * the sunray web designer on that report through ReportTreeDesigner, pastes a definition of width
 * 1234, and requires the positive exit to write 1234 back into the control's XmlDef.
 */
using AlfaCore;
using FenmeTo;
using PrideRen;
using QuanoLix;
using Xunit;

namespace ITPlanDesign.Tests
{
    /// <summary>
    /// A whole report pasted onto the report node of the sunray designer is what a positive exit
    /// writes back into the report's control.
    /// </summary>
    public class SunrayDiagramReportDesignerWebTests
    {
        [Fact]
        public void AWholeReportPastedOnTheReportNodeIsSavedOnExit()
        {
            AlfaModelSource ms = new AlfaModelSource(true);
            AlfaControlDef graphic = new AlfaControlDef { Type = "Presentation", SubType = "BusinessGraphics" };
            graphic.XmlDef = "<SunrayDiagramReportDef Width=\"800\" Height=\"600\" />";
            AlfaViewDef viewDef = new AlfaViewDef();
            viewDef.Controls.Add(graphic);
            AlfaReport report = new AlfaReport("Sunray") { ViewDef = viewDef };

            AlfaView editor = ReportTreeDesigner.OpenView(ms, report, "SunrayDiagramReportDesignerWeb");
            SunrayDiagramReportDesignerWeb handler = new SunrayDiagramReportDesignerWeb();
            handler.SetContext(new AlfaContext(ms));
            handler.OnEnterView(editor);
            // This stops the test early, showing the handler's message, if entering the view
            // failed.
            Assert.True(editor.ErrorState.IsEmpty, editor.ErrorState.Message);

            AlfaPresentationDesignTree designTree = ReportTreeDesigner.DesignTree(ms, handler, editor);
            // The selected node of the freshly filled design tree is taken as the report node that
            // receives the whole pasted definition.
            ReportTreeDesigner.Paste(handler, designTree.SelectedNode, "<SunrayDiagramReportDef Width=\"1234\" Height=\"600\" />");

            // Passing true makes this a positive exit, the path that writes the definition back
            // into the control.
            handler.OnExitView(editor, true);
            Assert.Contains("Width=\"1234\"", graphic.XmlDef);
        }
    }
}
