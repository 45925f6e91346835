/*
 * Controls how tree map reports and their class entries appear in the property grid. Two template
 * classes declare the editable members by caption, member name and group, and each descriptor ties
 * its object to a template by type name. TreeMapReportDescriptor shows or hides members according
 * to the report's layout. It does this once on construction and again after every edit of Layout.
 * ReportClassEntryDescriptor supplies drop-down value lists for the class name and the diagram
 * item template, both taken from the run-time model source.
 */
using System.ComponentModel;
using AlfaCore;
using QuanoLix;
using MibeNor;
using PrideRen;
using ITPlanSolution;

namespace ITPlanSolution
{
    /// <summary>
    /// The second argument of each AlfaDMember is the member name that FindMember and ChangeMember
    /// look up, such as "Layout" or "ReportWidth". The first argument is the caption, and Group
    /// places the member under "Common" or "Data".
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class TreeMapReportTemplate
    {
        /// <summary>
        /// AreaBackColor, Layout, UseMandates, ShowLegend, Margin, Space and ItemBorderWidth are
        /// not named in CheckVisibility. Their visibility does not change with the layout.
        /// </summary>
        [AlfaDMember("Area Background Color", "AreaBackColor", Group = "Common")]
        public int AreaBackColor;

        [AlfaDMember("Layout", "Layout", Group = "Common")]
        public int Layout;

        [AlfaDMember("Use Mandates", "UseMandates", Group = "Common")]
        public int UseMandates;

        [AlfaDMember("Show Legend", "ShowLegend", Group = "Common")]
        public int ShowLegend;

        [AlfaDMember("Margin", "Margin", Group = "Common")]
        public bool Margin;

        [AlfaDMember("Space", "Space", Group = "Common")]
        public bool Space;

        /// <summary>
        /// ItemWidth and the three height members below are the only members shown when the tree
        /// map is not rectangular. They are hidden when it is rectangular.
        /// </summary>
        [AlfaDMember("Item Width", "ItemWidth", Group = "Common")]
        public bool ItemWidth;

        [AlfaDMember("Small Height", "SmallHeight", Group = "Common")]
        public bool SmallHeight;

        [AlfaDMember("Medium Height", "MediumHeight", Group = "Common")]
        public bool MediumHeight;

        [AlfaDMember("Large Height", "LargeHeight", Group = "Common")]
        public bool LargeHeight;

        [AlfaDMember("Item Border Width", "ItemBorderWidth", Group = "Common")]
        public int ItemBorderWidth;

        /// <summary>
        /// ClusterPadding is the one member that needs both a rectangular tree map and the
        /// ClusteredRectangularTreeMap layout.
        /// </summary>
        [AlfaDMember("Cluster Padding", "ClusterPadding", Group = "Common")]
        public int ClusterPadding;

        [AlfaDMember("Report Width", "ReportWidth", Group = "Common")]
        public int ReportWidth;

        [AlfaDMember("Report Height", "ReportHeight", Group = "Common")]
        public int ReportHeight;

        [AlfaDMember("Aggregated Value", "AggregatedValue", Group = "Common")]
        public bool AggregatedValue;

        /// <summary>
        /// The Data columns from here on, except PictureColumn, are shown only for rectangular tree
        /// maps.
        /// </summary>
        [AlfaDMember("Image Column", "ImageColumn", Group = "Data")]
        public int ImageColumn;

        [AlfaDMember("Tooltip Column", "TooltipColumn", Group = "Data")]
        public int TooltipColumn;

        [AlfaDMember("Value Column", "ValueColumn", Group = "Data")]
        public int ValueColumn;

        [AlfaDMember("Background Color Column", "BackColorColumn", Group = "Data")]
        public int BackColorColumn;

        [AlfaDMember("Foreground Color Column", "ForeColorColumn", Group = "Data")]
        public int ForeColorColumn;

        [AlfaDMember("Border Color Column", "BorderColorColumn", Group = "Data")]
        public int BorderColorColumn;

        [AlfaDMember("Color Legend Column", "ColorLegendColumn", Group = "Data")]
        public int ColorLegendColumn;

        /// <summary>
        /// PictureColumn is not named in CheckVisibility, so it keeps the same visibility in every
        /// layout.
        /// </summary>
        [AlfaDMember("Picture Column", "PictureColumn", Group = "Data")]
        public int PictureColumn;

        [AlfaDMember("View Column", "ViewColumn", Group = "Data")]
        public int ViewColumn;

        [AlfaDMember("Show Class Icon", "ShowClassIcon", Group = "Common")]
        public bool ShowClassIcon;

        [AlfaDMember("Show Indicator", "ShowIndicator", Group = "Common")]
        public bool ShowIndicatorIcon;

        [AlfaDMember("Show Multiple Indicators", "ShowMultipleIndicators", Group = "Common")]
        public bool ShowMultipleIndicators;

        [AlfaDMember("Indicator Fill Policy", "FillPolicy", Group = "Common")]
        public IndicatorFillPolicy FillPolicy;

        [AlfaDMember("Size Legend Text", "SizeLegendText", Group = "Common")]
        public string SizeLegendText;

        /// <summary>
        /// This member and ScreenSizeDependentWidth depend only on whether Layout is LayerDiagram.
        /// IsRectangularTreeMap has no effect on them.
        /// </summary>
        [AlfaDMember("Sort Layer Lexicoraphically", "SortLayerLexicoraphically", Group = "Common")]
        public string SortLayerLexicoraphically;

        [AlfaDMember("Screen Size Dependent Width", "ScreenSizeDependentWidth", Group = "Common")]
        public string ScreenSizeDependentWidth;
    }

    public class TreeMapReportDescriptor : AlfaObjDescriptor
    {
        public TreeMapReportDescriptor(IAlfaPropertyGrid aGrid, TreeMapReportDef anObject)
            : base(aGrid, anObject, "Report Description", "ITPlanSolution.TreeMapReportTemplate,ITPlan")
        {
            // Sets the initial visibility from the stored layout, so the grid matches the object
            // before any edit is made.
            CheckVisibility();
        }

        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            // CheckVisibility runs after the base call, so it sees the object as the base change
            // left it. The base result is returned unchanged.
            bool res = base.ChangeMember(md, aVal);
            // Only an edit of Layout refreshes visibility. Edits to other members leave the
            // current flags as they are.
            if (md.Name == "Layout")
                CheckVisibility();
            return res;
        }

        /// <summary>
        /// Looks up each member by name and sets its Visible flag. The null checks skip any name
        /// that FindMember does not return.
        /// </summary>
        private void CheckVisibility()
        {
            TreeMapReportDef baseObj = (TreeMapReportDef)baseObject;
            // Read once and used for every flag below. If it is true, the size, aggregation, data
            // column and size legend members are shown and the four item size members are hidden.
            // If it is false, the reverse holds.
            bool isRectangular = baseObj.IsRectangularTreeMap;

            AlfaObjPropDescriptor propDesc = (AlfaObjPropDescriptor)FindMember("ReportWidth");
            if (propDesc != null)
                propDesc.Visible = isRectangular;

            propDesc = (AlfaObjPropDescriptor)FindMember("ReportHeight");
            if (propDesc != null)
                propDesc.Visible = isRectangular;

            propDesc = (AlfaObjPropDescriptor)FindMember("AggregatedValue");
            if (propDesc != null)
                propDesc.Visible = isRectangular;

            propDesc = (AlfaObjPropDescriptor)FindMember("ImageColumn");
            if (propDesc != null)
                propDesc.Visible = isRectangular;
            
            propDesc = (AlfaObjPropDescriptor)FindMember("TooltipColumn");
            if (propDesc != null)
                propDesc.Visible = isRectangular;

            propDesc = (AlfaObjPropDescriptor)FindMember("ValueColumn");
            if (propDesc != null)
                propDesc.Visible = isRectangular;

            propDesc = (AlfaObjPropDescriptor)FindMember("BackColorColumn");
            if (propDesc != null)
                propDesc.Visible = isRectangular;

            propDesc = (AlfaObjPropDescriptor)FindMember("ForeColorColumn");
            if (propDesc != null)
                propDesc.Visible = isRectangular;

            propDesc = (AlfaObjPropDescriptor)FindMember("BorderColorColumn");
            if (propDesc != null)
                propDesc.Visible = isRectangular;

            propDesc = (AlfaObjPropDescriptor)FindMember("ColorLegendColumn");
            if (propDesc != null)
                propDesc.Visible = isRectangular;

            propDesc = (AlfaObjPropDescriptor)FindMember("ViewColumn");
            if (propDesc != null)
                propDesc.Visible = isRectangular;

            propDesc = (AlfaObjPropDescriptor)FindMember("ItemWidth");
            if (propDesc != null)
                propDesc.Visible = !isRectangular;

            propDesc = (AlfaObjPropDescriptor)FindMember("SmallHeight");
            if (propDesc != null)
                propDesc.Visible = !isRectangular;

            propDesc = (AlfaObjPropDescriptor)FindMember("MediumHeight");
            if (propDesc != null)
                propDesc.Visible = !isRectangular;

            propDesc = (AlfaObjPropDescriptor)FindMember("LargeHeight");
            if (propDesc != null)
                propDesc.Visible = !isRectangular;

            propDesc = (AlfaObjPropDescriptor)FindMember("SizeLegendText");
            if (propDesc != null)
                propDesc.Visible = isRectangular;

            propDesc = (AlfaObjPropDescriptor)FindMember("ClusterPadding");
            // Example: ClusteredRectangularTreeMap with isRectangular true shows the padding. Any
            // other layout, even a rectangular one, hides it.
            if (propDesc != null)
                propDesc.Visible = isRectangular && baseObj.Layout == TreeMapLayout.ClusteredRectangularTreeMap;

            propDesc = (AlfaObjPropDescriptor)FindMember("SortLayerLexicoraphically");
            // Shown for LayerDiagram, hidden for every other layout.
            if (propDesc != null)
                propDesc.Visible = baseObj.Layout == TreeMapLayout.LayerDiagram;

            propDesc = (AlfaObjPropDescriptor)FindMember("ScreenSizeDependentWidth");
            if (propDesc != null)
                propDesc.Visible = baseObj.Layout == TreeMapLayout.LayerDiagram;
        }
    }

    /// <summary>
    /// Template for one class entry of a report. ClassName and ShapeTemplate have converters, and
    /// their values come from GetMemberCollection.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class ReportClassEntryTemplate
    {
        [AlfaDMember("Class Name", "ClassName", Group = "Common", HasConverter = true)]
        public bool ClassName;

        [AlfaDMember("Icon", "Picture", Group = "Common", IsEditable = true, HasPicture = true,
                                       EditStyle = "DropDown",
                                       Description = "Defines the name of the icon (22x22).", 
                                       DesignEditorType = AlfaPropGridEditorTypes.IconSelector)]
        public string Picture;

        [AlfaDMember("Parameter Name", "ParamName", Group = "Common")]
        public int ParamName;

        [AlfaDMember("Diagram Item Template", "ShapeTemplate", HasConverter = true)]
        public string ShapeTemplate;
    }

    public class ReportClassEntryDescriptor : AlfaObjDescriptor
    {
        public ReportClassEntryDescriptor(IAlfaPropertyGrid aGrid, ReportClassEntry anObject)
            : base(aGrid, anObject, "Report Description", "ITPlanSolution.ReportClassEntryTemplate,ITPlan")
        { }

        /// <summary>
        /// Adds no behaviour of its own and simply returns the base result.
        /// </summary>
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            return base.ChangeMember(md, aVal);
        }

        /// <summary>
        /// Reports a value list for ClassName and ShapeTemplate. Every other member is answered by
        /// the base.
        /// </summary>
        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "ClassName")
                return true;
            if (md.Name == "ShapeTemplate")
                return true;

            return base.HasMemberCollection(md);
        }

        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            // The same two members report their value lists as exclusive. Other members fall back
            // to the base answer.
            if (md.Name == "ClassName")
                return true;
            if (md.Name == "ShapeTemplate")
                return true;

            return base.IsMemberCollectionExclusive(md);
        }

        public override System.ComponentModel.TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            // The model source is read once and serves both branches: its descriptor classes for
            // ClassName and its Context for the shape templates.
            AlfaModelSource modelSource = AlfaRunTimeEnv.ModelSource;
            if (md.Name == "ClassName")
            {
                AlfaStrArray tmp = GridReport.GetDescriptorClasses(modelSource);
                // If no descriptor classes are found, control falls through to the base list
                // instead of returning an empty collection.
                if (tmp.Count > 0)
                    return new TypeConverter.StandardValuesCollection(tmp);
            }
            else if (md.Name == "ShapeTemplate")
            {
                // Unlike ClassName, the shape template list is returned even when it holds no
                // entries.
                AlfaStrArray collection = new AlfaStrArray();
                collection.Set(
                    ZendeLin.AlfaDMDesigner.GetAvailableShapeTemplates(modelSource.Context, true, false, true));

                return new TypeConverter.StandardValuesCollection(collection);
            }
            // Reached for members other than the two listed ones, and for ClassName when no
            // classes exist.
            return base.GetMemberCollection(md);
        }
    }
}
