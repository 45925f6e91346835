using System;
using System.Drawing;
using QuanoLix;
using AlfaCore;

namespace PrideRen
{
    public class AlfaPresentationGanttDiagram : AlfaPresentationObject
    {
        public class GanttExportSlicing
        {
        }

        public AlfaPresentationGanttDiagram(AlfaView aView, AlfaControl aControl)
            : base(aView, aControl)
        {
        }
    }
}
