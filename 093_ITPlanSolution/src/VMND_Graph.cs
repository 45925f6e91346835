/*
 * Draws a diagram with one text box per stereotype definition of the value manager, stacked
 * vertically, each labelled with the stereotype's name. A box's width grows with the number of
 * value nodes of that stereotype.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using FlexCel.Core;
using System.Drawing;
using System;
using System.Drawing.Imaging;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class VMND_Graph : AlfaExecutable
    {  
        private ValueManager vm;
        private AlfaDiagram aDiagram;

        public VMND_Graph()
        { }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDiagram anObject)
        {
            try
            {
                if (vm == null)
                {
                    vm = SolutionFactory.CreateValueManager(Cntx);
                }

                AlfaSql vnsql = new AlfaSql("ValueNode", "Name,Stereotype", "Name");
                // Only value nodes allowed by the current user's mandate mask are counted.
                vnsql.Mandates = Cntx.GetCurrentUser().MandateMask;
                AlfaDataSet vnDs = Cntx.GetDataSet(vnsql);
                vnsql = new AlfaSql("ValueArc", "Head,Tail", "");
                AlfaDataSet vaDs = Cntx.GetDataSet(vnsql);

                aDiagram = anObject.CreateDiagram();

                Point curpos = new Point(5, 5);
                Point offset = new Point(curpos.X, curpos.Y);
                Size size = new Size(50, 30);

                var advModelDriver = vm.StereotypeDefinitions;

                for (int i = 0; i < advModelDriver.Count; i++)
                {
                    var stdrv = advModelDriver[i];
                    var eleList = vnDs.FindRowsByValue("Stereotype", stdrv.Name);
                    // Width is 50 per value node whose Stereotype equals the definition's name, so
                    // three nodes give a 150 by 30 box and none gives zero width.
                    var asize = new Size(size.Width * eleList.Count, size.Height);
                    AlfaDiagramTextBox drvElem = (AlfaDiagramTextBox)aDiagram.CreateObject("Text Box");
                    drvElem.Text = stdrv.Name;
                    drvElem.SetPosition(new AlfaDRect(offset, asize), false);
                    drvElem.TextAttr.Name = "Tahoma";
                    drvElem.TextAttr.Size = 9;
                    // Boxes start at (5, 5) and each next one sits 50 lower at the same x; offset
                    // is a copy of curpos, so curpos keeps its start value.
                    offset.Y += 50;
                }

                anObject.Diagram = aDiagram;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }
    }
}
