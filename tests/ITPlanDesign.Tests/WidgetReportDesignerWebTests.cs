/*
 * Opens the widget report designer on a report whose view definition is registered with the widget
 * manager, enters the designer, then leaves it without saving. The test passes only if the report
 * still holds the very same view definition object afterwards.
 */
using AlfaCore;
using FenmeTo;
using PrideRen;
using QuanoLix;
using Xunit;

namespace ITPlanDesign.Tests
{
    /// <summary>
    /// Cancelling the widget report designer leaves the report with the view it was opened with.
    /// </summary>
    public class WidgetReportDesignerWebTests
    {
        [Fact]
        public void CancellingTheDesignerKeepsTheReportsView()
        {
            AlfaModelSource ms = new AlfaModelSource(true);
            AlfaViewDef viewDef = new AlfaViewDef();
            AlfaCore.Widget.AlfaWidgetManager.AddPresentationObjectDef(viewDef);
            AlfaReport report = new AlfaReport("Widgets") { ViewDef = viewDef };

            AlfaView editor = ReportTreeDesigner.OpenView(ms, report, "WidgetReportDesignerWeb");
            WidgetReportDesignerWeb handler = new WidgetReportDesignerWeb();
            handler.SetContext(new AlfaContext(ms));
            handler.OnEnterView(editor);
            // Entering must leave the editor's error state empty; if it does not, its message
            // shows as the failure text, before the cancel path is tested.
            Assert.True(editor.ErrorState.IsEmpty, editor.ErrorState.Message);

            // The false argument is the Cancel exit.
            handler.OnExitView(editor, false);
            // Assert.Same checks object identity, so an equal copy put back in its place would
            // fail.
            Assert.Same(viewDef, report.ViewDef);
        }
    }
}
