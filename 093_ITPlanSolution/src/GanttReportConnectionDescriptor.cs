/*
 * Property-grid descriptors for Gantt report connections and connection queries. Both pass the
 * base descriptor the same caption and name a design template by an assembly-qualified type name
 * built with typeof, so the name follows the template type if it is renamed. The query descriptor
 * also hides the name row.
 */
using System.Windows.Forms;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    public class GanttReportConnectionDescriptor : GanttReportConnectionDescriptorBase
    {
        public GanttReportConnectionDescriptor(
            IAlfaPropertyGrid aGrid,
            GanttReportConnection anObject)
            : base(aGrid, anObject, "Report Connection Description", typeof(GanttReportConnectionTemplate).FullName + "," + typeof(GanttReportConnectionTemplate).Assembly.GetName().Name)
        {
        }
    }

    public class GanttReportConnectionQueryDescriptor : GanttReportConnectionDescriptorBase
    {
        public GanttReportConnectionQueryDescriptor(
            IAlfaPropertyGrid aGrid,
            GanttReportConnectionQuery anObject)
            : base(aGrid, anObject, "Report Connection Description", typeof(GanttReportConnectionQueryTemplate).FullName + "," + typeof(GanttReportConnectionQueryTemplate).Assembly.GetName().Name)
        {
            NameVisible = false;
        }
    }
}
