using System;
using System.Reflection;
using AlfaCore;
using ITPlanSolution;
using PrideRen;
using Xunit;

namespace ITPlanDesign.Tests
{
    /// <summary>
    /// The web client's calendar zoom on a Gantt: 058's presentation manager loads the designer
    /// FenmeTo.CustomGanttReport_DesignerWeb from assembly FenmeTo by name and calls its
    /// UpdateReportCalendarStep with the Gantt and the zoom unit.
    /// </summary>
    public class GanttDesignerTests
    {
        [Fact]
        public void TheCalendarZoomChangesTheTimeUnitOfTheGantt()
        {
            AlfaRunTimeEnv.InitAssemblyManager();
            AlfaModelSource ms = new AlfaModelSource(true);
            Assembly assembly = ms.AssemblyManager.GetAssembly("FenmeTo");
            Type type = assembly.GetType("FenmeTo.CustomGanttReport_DesignerWeb");
            object driver = Activator.CreateInstance(type);

            AlfaView view = new AlfaView(ms, "GanttView") { Globals = new QuanoLix.AlfaGlobalVars("View") };
            AlfaPresentationGanttDiagram gantt = new AlfaPresentationGanttDiagram(view, null);
            gantt.GanttDiagram = SolutionCommonUtil.CreateDefaultGanttDiagram(ms.GuiScheme, "Plan", "Monthly");

            MethodInfo update = type.GetMethod("UpdateReportCalendarStep");
            Assert.True((bool)update.Invoke(driver, new object[] { gantt, "quarters" }));
            Assert.Equal(AlfaGanttTimeUnit.Quarter, gantt.GanttDiagram.TimeUnit);
            // the same unit again changes nothing
            Assert.False((bool)update.Invoke(driver, new object[] { gantt, "quarters" }));
        }
    }
}
