/*
 * Builds a sortable three-column data set listing diagrams, each with a caption, a hidden
 * qualified name and a chosen container area. Each added row carries, in its area cell, a
 * single-selection list of the diagram's named rectangle shapes, and diagrams without any are
 * skipped. Callers add rows one at a time and call SortDs to order them by qualified name.
 */
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;

namespace ITPlan.CustomReportHandlers.NodeArcReport;

public class DiagramItemSourceDataSetHelper
{
    /// <summary>
    ///     Constructor.
    /// </summary>
    public DiagramItemSourceDataSetHelper(AlfaModelSource aMs)
    {
        _ms = aMs;

        //creation of bussines class data set.
        AlfaDataSet userGraphDataSet = _ms.Context.CreateDataSet();
        userGraphDataSet.AddColumn(CaptionColName, AlfaValueType.String, false);
        userGraphDataSet.AddColumn(QualifiedNameColName, AlfaValueType.String, false);
        userGraphDataSet.AddColumn(ContainerAreaColName, AlfaValueType.String, false);
        //set ds info
        userGraphDataSet.Info = new AlfaDataSetInfo();

        // The caption column header is the translated column name, with width 30; the qualified
        // name column is hidden but kept to identify the diagram.
        var colInfo = userGraphDataSet.Info.CreateColInfo(Tr.Translate(CaptionColName), userGraphDataSet.GetColIndex(CaptionColName));
        colInfo.Width = 30;

        var qnInfo = userGraphDataSet.Info.CreateColInfo(Tr.Translate("Qualified Name"),
                                                         userGraphDataSet.GetColIndex(QualifiedNameColName));
        qnInfo.IsVisible = false;

        var containerColIndex = userGraphDataSet.GetColIndex(ContainerAreaColName);
        userGraphDataSet.Info.CreateColInfo(Tr.Translate("Container Area"), containerColIndex);

        // Registers the sort key only; rows are ordered when SortDs is called.
        userGraphDataSet.SortColumns.Add(QualifiedNameColName);

        _ds = userGraphDataSet;
        // Column indexes are cached once so AddRow avoids name lookups.
        captionColIndex = userGraphDataSet.GetColIndex(CaptionColName);
        qNameColIndex = userGraphDataSet.GetColIndex(QualifiedNameColName);
        areaColIndex = userGraphDataSet.GetColIndex(ContainerAreaColName);
    }

    #region Properties

    public AlfaDataSet DataSet
    {
        get { return _ds; }
    }

    #endregion

    #region Public Operations

    public void AddRow(string aQualifiedDiagramName, string aSelectedArea)
    {
        // The string is split into diagram group and diagram name; a name that resolves to no
        // diagram adds nothing.
        var (diagramGroup, diagram) = AlfaDiagramSource.ParseItemSourceString(aQualifiedDiagramName);

        AlfaDiagram diagramItem = _ms.DiagramManager.GetDiagram(diagramGroup, diagram);

        if (diagramItem == null)
        {
            return;
        }
        AddRow(diagramItem, aSelectedArea);
    }

    public void AddRow(AlfaDiagram aDiagram, string aSelectedArea)
    {
        // A diagram without named rectangle areas adds no row, so the data set lists only diagrams
        // that have a selectable area.
        AlfaDataSet containerData = CreateDiagramItemAreasDataSet(aDiagram);
        if (AlfaDataSet.IsNullOrEmpty(containerData))
        {
            return;
        }

        var newRow = _ds.AddEmptyRow();
        newRow[captionColIndex].Set(aDiagram.ItemName);
        // The cell keeps the raw item name as its value and shows the translated UI caption.
        newRow[captionColIndex].TranslatedDatum = Tr.TranslateMM(aDiagram.GetUICaption());

        var qualifiedDiagramItemName =
            AlfaDiagramSource.GetSourceString(aDiagram.DiagramGroupName, aDiagram.ItemName);
        newRow[qNameColIndex].Set(qualifiedDiagramItemName);

        // Attaches the area list to the cell as its choices.
        newRow.CreateCellInfo(areaColIndex, containerData);
        // An empty selection falls back to the first area in name order: with areas Left and Right
        // and no selection, Left is used. A non-empty selection is stored as given, without
        // checking it against the list.
        var containerArea = aSelectedArea.HasContent() ? aSelectedArea : containerData.Rows[0].GetString(0, false);
        newRow[areaColIndex].Set(containerArea);
    }

    public void SortDs()
    {
        _ds.Sort();
    }

    /// <summary>
    /// Uses the same filter as CreateDiagramItemAreasDataSet, so it returns true for exactly the
    /// diagrams that AddRow(AlfaDiagram, string) would add.
    /// </summary>
    public static bool HasRectangleAreas(AlfaDiagram aDiagramItem)
    {
        return aDiagramItem.Objects
                           .OfType<AlfaDiagramRectObj>()
                           .Any(item => item.Shape != null && item.DesignName.HasContent());
    }

    #endregion

    #region Non Public Operations

    private AlfaDataSet CreateDiagramItemAreasDataSet(AlfaDiagram aDiagramItem)
    {
        IEnumerable<string> list = from item in aDiagramItem.Objects.OfType<AlfaDiagramRectObj>()
                                   where item.Shape != null && item.DesignName.HasContent()
                                   orderby item.DesignName
                                   select item.DesignName;

        var containerData = _ms.Context.CreateStringDataSet(list, false, false, false);
        containerData.SelectionMode = DataSetSelMode.Single;
        return containerData;
    }

    #endregion

    #region Members

    public const string CaptionColName = "Caption";

    public const string QualifiedNameColName = "QualifiedName";

    public const string ContainerAreaColName = "ContainerArea";

    private readonly AlfaDataSet _ds;

    private readonly AlfaModelSource _ms;
    private readonly int captionColIndex;
    private readonly int qNameColIndex;
    private readonly int areaColIndex;

    #endregion
}
