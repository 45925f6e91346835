/*
 * Adapts a NodeArcReportDef for the property grid by supplying drop-down lists, value conversion,
 * nested descriptors and member visibility. The constructor loads three sorted data sets once:
 * layout names, item sizes and diagram formats. GetMemberCollection lists their rows, and
 * ConvertMemberFrom and ConvertMemberTo map between a row's two string forms, so the list and the
 * conversions always agree. The arc line style bypasses the data sets and uses DashStyle enum
 * names. Visibility is set at construction and recomputed by ChangeMember when any of three switch
 * members changes.
 */
using System.Collections;
using System.ComponentModel;
using StandardValuesCollection = System.ComponentModel.TypeConverter.StandardValuesCollection;
using System.Drawing.Drawing2D;
using System.Globalization;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution;

public class NodeArcReportDescriptor : AlfaObjDescriptor
{
    public NodeArcReportDescriptor(IAlfaPropertyGrid aGrid, NodeArcReportDef anObject, bool bSupportsNodesGrouping,
        bool bSupportsBusRouting)
        : base(aGrid, anObject, "Report Description", "ITPlanSolution.NodeArcReportTemplate,ITPlan")
    {
        // Both flags are stored before SetVisibility runs at the end of the constructor, because
        // it reads them to show or hide the grouping and bus routing members.
        _supportsNodesGrouping = bSupportsNodesGrouping;
        _supportsBusRouting = bSupportsBusRouting;
        var context = MS.Context;

        var layoutNameDataSet = MS.Solution.DiagramLayouterManager.CreateLayouterDataSet();
        // The default layout row stores "Condensed" as its value and the default layout caption as
        // its translated datum, so the grid shows the caption while conversion writes back
        // "Condensed".
        var defaultValueRow = layoutNameDataSet.AddRow(string.Empty);
        defaultValueRow[0].Set("Condensed");
        defaultValueRow[0].TranslatedDatum = DiagramUtility.GetDefaultLayoutCaption();
        layoutNameDataSet.AddRow(string.Empty);
        layoutNameDataSet.Sort();
        _layoutNamesDs = layoutNameDataSet;

        var itemSizeNameDataSet = DiagramInformationFlowDef.GetFromDB(context).CreateSizeDefDataSet(context);
        itemSizeNameDataSet.Sort();
        _itemSizesDs = itemSizeNameDataSet;

        var formatNameDataSet = DiagramUtility.GetDiagramFormats(context);
        formatNameDataSet.Sort();
        _formatNamesDs = formatNameDataSet;

        SetDesignMembers();
        SetVisibility();
    }

    public override bool HasMemberCollection(AlfaMemberDescriptor md)
    {
        // The three data-set members and the line style get a drop-down; any other member falls
        // back to the base descriptor.
        if (PropNamesWithCollection.Contains(md.Name))
            return true;
        return base.HasMemberCollection(md);
    }

    public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
    {
        if (PropNamesWithCollection.Contains(md.Name))
            return true;

        return base.IsMemberCollectionExclusive(md);
    }

    public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
    {
        var memberName = md.Name;

        // The line style is checked before the data-set lookup because it has no data set; its
        // list holds the allowed DashStyle values.
        if (memberName.Equals(LineStylePropName))
            return new StandardValuesCollection(NodeArcReportDef.AllowedDashStyles.ToArray());

        var dataSet = GetMemberDataSet(memberName);
        if (dataSet == null)
            return base.GetMemberCollection(md);
        return new StandardValuesCollection(PrepareSelectionList(dataSet));
    }

    public override AlfaObjDescriptor GetNextDescriptor(AlfaDMemberAttribute attr)
    {
        var baseObject = (NodeArcReportDef)BaseObject;

        // attr.Getter names the member being expanded. Both arrow definitions share one descriptor
        // type, and every nested descriptor gets this one as its parent.
        switch (attr.Getter)
        {
            case nameof(NodeArcReportDef.StartArrowDef):
                return new NodeArcArrowDefDescriptor(Grid, baseObject.StartArrowDef, this);
            case nameof(NodeArcReportDef.EndArrowDef):
                return new NodeArcArrowDefDescriptor(Grid, baseObject.EndArrowDef, this);
            case nameof(NodeArcReportDef.GroupingDef):
                return new NodeArcReportNodeGroupingDefDescriptor(Grid, baseObject.GroupingDef, this);
            default:
                return base.GetNextDescriptor(attr);
        }
    }

    public override object ConvertMemberFrom(AlfaMemberDescriptor md, CultureInfo ci, object val)
    {
        var memberName = md.Name;

        // This branch must come before the collection check because the line style is also in
        // PropNamesWithCollection but has no data set. Enum.Parse turns a name such as "Dash" into
        // DashStyle.Dash and throws on an unknown name.
        if (memberName.Equals(LineStylePropName))
        {
            return Enum.Parse(typeof(DashStyle), (string)val);
        }

        if (!PropNamesWithCollection.Contains(memberName))
            return base.ConvertMemberFrom(md, ci, val);

        return GetNativeValue(GetMemberDataSet(memberName), (string)val);
    }

    /// <summary>
    /// Finds the first row whose column 0, read with the true flag, equals the shown text, and
    /// returns that row read with the false flag; for example, the default layout caption maps back
    /// to "Condensed". No match gives an empty string, and a null data set or null value gives
    /// null.
    /// </summary>
    private string GetNativeValue(AlfaDataSet aDs, string aValue)
    {
        return aDs != null && aValue != null
            ? aDs.Rows.Enumerate().Where(r => aValue.Equals(r.GetString(0, true))).Select(r => r.GetString(0, false))
                .FirstOrDefault() ?? string.Empty
            : null;
    }

    public override object? ConvertMemberTo(AlfaMemberDescriptor md, CultureInfo ci, object? val, Type aType)
    {
        var memberName = md.Name;

        if (memberName.Equals(LineStylePropName))
        {
            // Enum.GetName gives the member name, which is the same text ConvertMemberFrom parses
            // back.
            return Enum.GetName(typeof(DashStyle), val);
        }

        if (!PropNamesWithCollection.Contains(memberName))
            return base.ConvertMemberTo(md, ci, val, aType);

        // This is the reverse of GetNativeValue: it matches on the false-flag form and returns the
        // true-flag form, so "Condensed" is shown as the default layout caption.
        return GetTranslatedValue(GetMemberDataSet(memberName), (string)val);
    }

    /// <summary>
    /// Returns null for any other name, including the line style, and GetMemberCollection then
    /// falls back to the base.
    /// </summary>
    private AlfaDataSet? GetMemberDataSet(string memberName)
    {
        AlfaDataSet? dataSet = null;
        switch (memberName)
        {
            case LayoutNamePropName:
                dataSet = _layoutNamesDs;
                break;
            case ItemSizeNamePropName:
                dataSet = _itemSizesDs;
                break;
            case FormatNamePropName:
                dataSet = _formatNamesDs;
                break;
        }

        return dataSet;
    }

    private ArrayList PrepareSelectionList(AlfaDataSet aDataSet)
    {
        return new ArrayList(aDataSet.Rows.Enumerate().Select(r => r.GetString(0)).ToArray());
    }

    private string GetTranslatedValue(AlfaDataSet aDs, string aValue)
    {
        return aDs != null && aValue != null
            ? aDs.Rows.Enumerate().Where(r => aValue.Equals(r.GetString(0, false))).Select(r => r.GetString(0, true))
                .FirstOrDefault() ?? string.Empty
            : null;
    }

    private void SetDesignMembers()
    {
        // Pairs DefaultNodeShapeSource with a display caption. The caption is the toolbox item's
        // UI caption when an item is found for that source; otherwise the raw source string serves
        // as both value and caption.
        var arcReportDef = BaseObject as NodeArcReportDef;

        var defaultNodeShapeSourceUiCaption = arcReportDef.DefaultNodeShapeSource;

        var item = ms.DiagramManager.GetToolboxItem(arcReportDef.DefaultNodeShapeSource);
        if (item != null)
            defaultNodeShapeSourceUiCaption = item.GetUICaption().TranslateMM();

        var design = new StringImageObject(arcReportDef.DefaultNodeShapeSource, defaultNodeShapeSourceUiCaption);
        arcReportDef.DefaultNodeShapeSourceDesign = design;
    }

    public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
    {
        // The base change is applied first so that SetVisibility reads the new value. Only the
        // three members that drive visibility trigger a refresh.
        var result = base.ChangeMember(md, aVal);
        if (md.Name == nameof(NodeArcReportDef.EnableConnectionsHighlighting)
            || md.Name == nameof(NodeArcReportDef.ConnectorsBusRouting)
            || md.Name == nameof(NodeArcReportDef.EnableInNodeRendering))
        {
            SetVisibility();
        }
        return result;
    }

    private void SetVisibility()
    {
        var arcReportDef = BaseObject as NodeArcReportDef;

        SetMemberVisible(_highlightingDependentMemberNames, arcReportDef.EnableConnectionsHighlighting);

        var supportsGrouping = _supportsNodesGrouping;
        // MinNodeDistance depends only on the constructor flag, while GroupingDef follows
        // EnableInNodeRendering.
        SetMemberVisible(nameof(arcReportDef.MinNodeDistance), supportsGrouping);
        SetMemberVisible(nameof(arcReportDef.GroupingDef), arcReportDef.EnableInNodeRendering);

        // Without bus routing support, all three bus members are hidden whatever their values.
        // With support, the routing switch is shown and the orientation and bus count follow it.
        if (_supportsBusRouting)
        {
            SetMemberVisible(nameof(NodeArcReportDef.ConnectorsBusRouting), true);

            var isBusOrientationVisible = arcReportDef.ConnectorsBusRouting;
            SetMemberVisible(nameof(NodeArcReportDef.ConnectorsBusOrientation), isBusOrientationVisible);
            SetMemberVisible(nameof(NodeArcReportDef.PreferredConnectorsBusesNumber), isBusOrientationVisible);
        }
        else
        {
            SetMemberVisible(nameof(NodeArcReportDef.ConnectorsBusRouting), false);
            SetMemberVisible(nameof(NodeArcReportDef.ConnectorsBusOrientation), false);
            SetMemberVisible(nameof(NodeArcReportDef.PreferredConnectorsBusesNumber), false);
        }
    }

    private readonly string[] _highlightingDependentMemberNames =
    {
        nameof(NodeArcReportDef.HighlightingColorOpaque), nameof(NodeArcReportDef.HighlightingOpacity)
    };

    private const string LayoutNamePropName = nameof(NodeArcReportDef.LayoutName);
    private const string ItemSizeNamePropName = nameof(NodeArcReportDef.ItemSizeName);
    private const string FormatNamePropName = nameof(NodeArcReportDef.FormatName);
    private const string LineStylePropName = nameof(NodeArcReportDef.DefaultArcLineStyle);

    private readonly AlfaDataSet _layoutNamesDs;
    private readonly AlfaDataSet _itemSizesDs;
    private readonly AlfaDataSet _formatNamesDs;
    private readonly bool _supportsNodesGrouping;
    private readonly bool _supportsBusRouting;

    /// <summary>
    /// Members whose values come from a fixed list. The line style is listed here too, so the
    /// methods that consult this array test for it first.
    /// </summary>
    private static readonly string[] PropNamesWithCollection =
        { LayoutNamePropName, ItemSizeNamePropName, FormatNamePropName, LineStylePropName };
}
