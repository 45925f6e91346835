/*
 * Records a brush change as a diagram-level command. Undo and redo apply nothing themselves and
 * only call the base finishing steps. The new brush travels solely in the outgoing command, as
 * indented JSON of type "brush_attr".
 */
using QuanoLix;
using MibeNor.Model.Response.AlfaControlModels.Diagram;
using Newtonsoft.Json;

namespace PrideRen.PresentationEventHandlers;

public class AlfaDiagramCommandBrush : AlfaDiagramCommandDiagram
{
    private readonly DBrush nv;

    public AlfaDiagramCommandBrush(AlfaDiagram aDiagram, DBrush aNewVal)
        : base(aDiagram, AlfaDiagramCommandType.Diagram)
    {
        nv = aNewVal;
    }

    public override bool Undo()
    {
        return FinishUndo();
    }

    public override bool Redo()
    {
        return FinishRedo();
    }

    public override DCommand CreateDCommand()
    {
        DCommand dCmd = new()
        {
            type = "brush_attr"
        };
        JsonSerializerSettings jsonSettings = DiagramDesignerObjectConverter.GetJsonSettings();
        // The converter's shared JSON settings keep the brush text in the same form the other
        // diagram commands emit.
        dCmd.nv = JsonConvert.SerializeObject(nv, Formatting.Indented, jsonSettings);
        return dCmd;
    }
}
