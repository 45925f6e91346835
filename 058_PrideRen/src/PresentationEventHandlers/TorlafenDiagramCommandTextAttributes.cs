/*
 * Records a text-attribute change as a diagram-level command built from the new value alone. Undo
 * and redo just call the base finishing steps. CreateDCommand emits type "text_attr" with that
 * value serialized.
 */
using QuanoLix;
using MibeNor.Model.Response.AlfaControlModels.Diagram;
using Newtonsoft.Json;

namespace PrideRen.PresentationEventHandlers;

public class AlfaDiagramCommandTextAttributes : AlfaDiagramCommandDiagram
{
    private readonly DTextAttributes ov;
    private readonly DTextAttributes nv;

    public AlfaDiagramCommandTextAttributes(AlfaDiagram aDiagram, DTextAttributes aNewVal)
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
            type = "text_attr"
        };
        JsonSerializerSettings jsonSettings = DiagramDesignerObjectConverter.GetJsonSettings();
        // Serialized with the converter's shared JSON settings and indented formatting, like the
        // brush and pool commands.
        dCmd.nv = JsonConvert.SerializeObject(nv, Formatting.Indented, jsonSettings);
        return dCmd;
    }
}
