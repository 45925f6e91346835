/*
 * Works like the object set command but targets a single port of the object. Undo and Redo hand
 * the old or new port snapshot to the converter's UpdatePort before the base finishing step.
 */
using QuanoLix;
using MibeNor.Model.Response.AlfaControlModels.Diagram;

namespace PrideRen.PresentationEventHandlers;

public class AlfaDiagramCommandSetPort : AlfaDiagramCommandObjectModify
{
    private readonly DPort ov;
    private readonly DPort nv;
    private readonly AlfaDiagramPort port;
    private readonly DiagramDesignerObjectConverter dc;

    public AlfaDiagramCommandSetPort(AlfaDiagram aDiagram, AlfaDiagramObject anObject, AlfaDiagramPort aPort,
        DPort anOldVal, DPort aNewVal,
        DiagramDesignerObjectConverter aDC)
        : base(aDiagram, anObject, AlfaDiagramCommandType.Modify)
    {
        ov = anOldVal;
        nv = aNewVal;
        dc = aDC;
        port = aPort;
    }

    public override bool Undo()
    {
        dc.UpdatePort(port, ov);
        return FinishUndo();
    }

    public override bool Redo()
    {
        dc.UpdatePort(port, nv);
        return FinishRedo();
    }

    public override DCommand CreateDCommand()
    {
        // The outgoing command names the owning object and the port by its unique id string. It
        // leaves ov and nv empty, so it records which port changed but none of its values.
        DCommand dCmd = new()
        {
            pObj = commandObject, obj = port.UniqueIdStr, ov = "", nv = "", type = "set"
        };
        return dCmd;
    }
}
