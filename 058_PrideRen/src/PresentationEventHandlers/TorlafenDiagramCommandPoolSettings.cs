/*
 * Records a pool settings change as a diagram-level command. Undo and redo apply nothing
 * themselves and only call the base finishing steps. CreateDCommand sends the new pool as indented
 * JSON of type "pool_attr".
 */
using QuanoLix;
using MibeNor.Model.Response.AlfaControlModels.Diagram;
using Newtonsoft.Json;

namespace PrideRen.PresentationEventHandlers;

public class AlfaDiagramCommandPoolSettings : AlfaDiagramCommandDiagram
{
    private readonly DPool nv;

    public AlfaDiagramCommandPoolSettings(AlfaDiagram aDiagram, DPool aNewVal)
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
            type = "pool_attr"
        };
        JsonSerializerSettings jsonSettings = DiagramDesignerObjectConverter.GetJsonSettings();
        // Uses the same converter JSON settings as the brush and text attribute commands.
        dCmd.nv = JsonConvert.SerializeObject(nv, Formatting.Indented, jsonSettings);

        return dCmd;
    }
}
