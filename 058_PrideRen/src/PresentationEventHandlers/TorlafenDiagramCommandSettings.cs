/*
 * Restores whole-diagram settings on undo and redo. Each copies an old or new settings snapshot
 * onto the diagram's attributes and page format, then calls the base finishing step. The emitted
 * command has type "attr" and carries no values.
 */
using System;
using System.Drawing;
using QuanoLix;
using MibeNor.Model.Response.AlfaControlModels.Diagram;

namespace PrideRen.PresentationEventHandlers;

public class AlfaDiagramCommandSettings : AlfaDiagramCommandDiagram
{
    private readonly DiagramSettings ov;
    private readonly DiagramSettings nv;

    public AlfaDiagramCommandSettings(AlfaDiagram aDiagram, DiagramSettings anOldVal, DiagramSettings aNewVal)
        : base(aDiagram, AlfaDiagramCommandType.Diagram)
    {
        ov = anOldVal;
        nv = aNewVal;
    }

    public override bool Undo()
    {
        ApplyDesignerSettingsToDiagram(ov, diagram);
        return FinishUndo();
    }

    public override bool Redo()
    {
        ApplyDesignerSettingsToDiagram(nv, diagram);
        return FinishRedo();
    }

    public override DCommand CreateDCommand()
    {
        DCommand dCmd = new()
        {
            type = "attr"
        };
        return dCmd;
    }

    /// <summary>
    /// Every field falls back to a fixed default when the snapshot leaves it null, so a sparse
    /// snapshot resets unspecified settings instead of keeping the current ones. For example, a
    /// null GridSize sets GridX to 5 and a null SavePeriod sets AutoSavePeriod to 10.
    /// </summary>
    private void ApplyDesignerSettingsToDiagram(DiagramSettings settings, AlfaDiagram aDiagram)
    {
        AlfaDiagramAttributes attributes = aDiagram.Attributes;

        attributes.DrawGrid = settings.DrawGrid ?? false;
        attributes.GridX = settings.GridSize ?? 5;
        attributes.GridMode = settings.GridMode ?? false;
        attributes.StraitConnection = settings.ElbowedConnections ?? false;
        attributes.CenterConnection = settings.CenterConnections ?? false;
        attributes.SmoothingLength = settings.SmoothingLength ?? 0;
        attributes.SaveWorkInProgress = settings.SaveWorkInProgress ?? false;
        attributes.AutoSavePeriod = settings.SavePeriod ?? 10;
        attributes.WarnOnSemanticLayoutChanges = settings.WarnLayoutChanges ?? false;
        attributes.RescanOnLoad = settings.AutomaticallyRescan ?? false;

        string defFormat = AlfaDiagramFormat.DefaultFormatName;
        Size defSize = AlfaDiagramFormat.DefaultFormatSize;

        aDiagram.Format = settings.Format ?? defFormat;
        aDiagram.Landscape = settings.Landscape ?? false;
        // The unit is reset to millimetres first, so a previous unit never survives. It changes
        // only when the snapshot's unit, as a string, parses with Enum.TryParse into an
        // AlfaDiagramFormatSizeUnit.
        aDiagram.FormatSizeUnit = AlfaDiagramFormatSizeUnit.Millimeter;
        if (settings.DiagramSizeUnit != null)
            if (Enum.TryParse(settings.DiagramSizeUnit.ToString(), out AlfaDiagramFormatSizeUnit unit))
                aDiagram.FormatSizeUnit = unit;

        // A missing width or height falls back to the default format size, whatever Format or
        // Landscape were set to above.
        aDiagram.Width = settings.Width ?? defSize.Width;
        aDiagram.Height = settings.Height ?? defSize.Height;
    }
}
