/*
 * Switches one diagram object between an old and a new value snapshot. Undo pushes the old value,
 * and Redo the new one, through the converter into the command object, then each calls the base
 * finishing step.
 */
using QuanoLix;

namespace PrideRen.PresentationEventHandlers;

public class AlfaDiagramCommandSet : AlfaDiagramCommandObjectModify
{
    private readonly object ov;
    private readonly object nv;
    private readonly DiagramDesignerObjectConverter dc;

    public AlfaDiagramCommandSet(AlfaDiagram aDiagram, AlfaDiagramObject anObject, object anOldVal, object aNewVal,
        DiagramDesignerObjectConverter aDC)
        : base(aDiagram, anObject, AlfaDiagramCommandType.Modify)
    {
        ov = anOldVal;
        nv = aNewVal;
        dc = aDC;
    }

    public override bool Undo()
    {
        dc.UpdateDiagramObject(commandObject, ov);
        return FinishUndo();
    }

    public override bool Redo()
    {
        dc.UpdateDiagramObject(commandObject, nv);
        return FinishRedo();
    }
}
