/*
 * Splits a lane diagram into printable pages and describes, for a property grid, how lane reports,
 * lanes, and sub-lane node and link definitions are edited. The presenter clears its state, fills
 * its maps, cuts the diagram width into horizontal pages and the height into vertical offsets, and
 * reports the page grid as columns by rows. GetPageImage then combines one column's tuple with one
 * row's pair of offsets to render a single page. Each descriptor binds an attribute-only template
 * class to an object type, and for "Lanes" or "ShapeTemplate" it supplies the collection editor or
 * drop-down values.
 */
using ITPlan;
using QuanoLix;
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.ComponentModel.Design;
using PrideRen;
using MibeNor;
using ZendeLin;
using AlfaCore;
using System.Runtime;

namespace ITPlanSolution
{
	public class DiagramLaneReportPresenterBase : DiagramPagePresenterLeafNode 
	{

		/// <summary>
		/// One tuple per horizontal page, holding the start X, the page width, and the objects to
		/// draw on it; CalculatePageLanes here always stores null as the third item.
		/// </summary>
		protected List<Tuple<double, double, AlfaDiagramObjectArray>> horPages = new List<Tuple<double, double, AlfaDiagramObjectArray>>();
		public DiagramLaneReportPresenterBase()
		{
		}
        /// <summary>
        /// Clearing horPages together with the base state keeps repeated Layout calls from
        /// appending duplicate pages.
        /// </summary>
        protected override void Clear()
        {
            base.Clear();
			horPages.Clear();
        }

        /// <summary>
        /// The order matters: state is cleared, the maps are filled, then horizontal pages and
        /// vertical offsets are computed from them. The result is columns by rows, not a pixel
        /// size.
        /// </summary>
        public override Size Layout(Size aLogPageSize)
        {
            int nx = 1, ny = 1;
            Clear();
            FillInitialMaps();
			CalculatePageLanes(aLogPageSize);
            // The height is cut with the same CalculateOffsets helper that CalculatePageLanes uses
            // for the width.
            CalculateOffsets(diagramSize.Height, aLogPageSize.Height, verList, verOffsets, verDict);
			nx = horPages.Count;
			// The offsets list holds both outer edges, so N+1 boundaries give N rows; for example,
			// [0, 500, 900] gives 2 rows.
			ny = verOffsets.Count - 1;

			return new Size(nx, ny);
        }

        /// <summary>
        /// aCol indexes horPages and aRow indexes verOffsets, and aRow + 1 must exist, so both must
        /// stay below the counts returned by Layout. For example, a page tuple (600, 400, …) with
        /// verOffsets [0, 500, 900] and row 1 gives position (600, 500) and size 400 × 400.
        /// </summary>
        public override Image GetPageImage(int aCol, int aRow, ref AlfaDSize aLogSize)
        {
            Tuple<double, double, AlfaDiagramObjectArray> page = horPages[aCol];
            AlfaDPoint pagePos = new AlfaDPoint(page.Item1, verOffsets[aRow]);
            aLogSize = new AlfaDSize(page.Item2,verOffsets[aRow + 1] - pagePos.Y);
			// The page's object set is assigned before rendering, so it must be set on each call;
			// otherwise the previous page's selection would carry over.
			dc.ObjectsToDraw = page.Item3;

			return GetPageImage(pagePos, aLogSize);
        }

        /// <summary>
        /// Overrides must fill horPages with one tuple per column, because Layout counts it and
        /// GetPageImage indexes into it.
        /// </summary>
        protected virtual void CalculatePageLanes(Size aLogPageSize)
        {
			CalculateOffsets(diagramSize.Width, aLogPageSize.Width, horList, horOffsets, horDict);
            // Adjacent offsets become start and width; for example, [0, 800, 1500] yields the
            // pages (0, 800) and (800, 700).
            for (int ix = 0; ix < horOffsets.Count - 1; ix++)
            {
                Tuple<double, double, AlfaDiagramObjectArray> page = 
					new Tuple<double, double, AlfaDiagramObjectArray>(horOffsets[ix], horOffsets[ix + 1] - horOffsets[ix], null);
                horPages.Add(page);
            }

        }

    }

    #region Custom Lane Report
    /// <summary>
    /// Fields carry only attributes: the first string is the grid label, the second is the member
    /// name, and Group places the entry.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class CustomLaneReportTemplate
    {
        // Common
        [AlfaDMember("Show Legend", "ShowLegend", Group = "Common")]
        public int ShowLegend;
        [AlfaDMember("Show Caption", "ShowCaption", Group = "Common")]
        public int ShowCaption;
        [AlfaDMember("Show Sub-Caption", "ShowSubCaption", Group = "Common")]
        public int ShowSubCaption;
        [AlfaDMember("Lane Border Color", "LaneBorderColor", Group = "Common")]
        public int LaneBorderColor;
        [AlfaDMember("Caption Background Color", "CaptionBackColor", Group = "Common")]
        public int CaptionBackColor;
        [AlfaDMember("Item Border Width", "ItemBorderWidth", Group = "Common")]
        public int ItemBorderWidth;
        /// <summary>
        /// DesignTemplate names a nested template in "type,assembly" form, so its text attributes
        /// open as a sub-grid.
        /// </summary>
        [AlfaDMember("Caption Text Attributes", "CaptionAttrDesign", DesignTemplate= "ITPlanSolution.DiagramItemTextAttributesTemplate,ITPlan", Group = "Common")]
        public string captionTextAttr;
        [AlfaDMember("Sub-Caption Text Attributes", "SubCaptionAttrDesign", DesignTemplate= "ITPlanSolution.DiagramItemTextAttributesTemplate,ITPlan", Group = "Common")]
        public string subCaptionTextAttr;
        /// <summary>
        /// Edited through a collection editor; CustomLaneReportDescriptor answers for the member
        /// named "Lanes".
        /// </summary>
        [AlfaDMember("Lanes", "Lanes", DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor, Group = "Common", Description = "Define the sequence of lanes that have been configured for the report.")]
        public AlfaStrArray views;

    }

    public class CustomLaneReportDescriptor : AlfaObjDescriptor
    {
        /// <summary>
        /// The template is found by its "type,assembly" string, so renaming
        /// CustomLaneReportTemplate or its namespace requires updating this text.
        /// </summary>
        public CustomLaneReportDescriptor(IAlfaPropertyGrid aGrid, LaneReportDef anObject) : base(aGrid, anObject, "Report Description", "ITPlanSolution.CustomLaneReportTemplate,ITPlan")
        {
        }
        /// <summary>
        /// Passes through to the base; this is the place to intercept a member change.
        /// </summary>
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            return base.ChangeMember(md, aVal);
        }

        /// <summary>
        /// For "Lanes" the editor receives the report's own Lanes list rather than a copy made
        /// here. Any other property gets a new empty array.
        /// </summary>
        public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
        {
            if (pd.Name == "Lanes")
            {
                return ((LaneReportDef)BaseObject).Lanes;
            }
            return new AlfaStrArray(); ;
        }
        /// <summary>
        /// Copies the edited items, in editor order, into a new NameableObjectArray for "Lanes";
        /// for any other property it returns null.
        /// </summary>
        public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
        {
            if (pd.Name == "Lanes")
            {
                NameableObjectArray res = new NameableObjectArray();
                for (int i = 0; i < resArray.Count; i++)
                {
                    res.Add(resArray[i]);
                }
                return res;
            }
            return null;
        }
    }
    #endregion
    #region LaneDef
    /// <summary>
    /// Same attribute-only pattern, used by LaneDefDescriptor for a single lane.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class LaneDefTemplate
    {
        [AlfaDMember("Name", "Name", Group = "Common")]
        public bool Name;
        [AlfaDMember("Caption", "Caption", Group = "Common")]
        public int Caption;
        [AlfaDMember("Has Link Lane", "HasLinkLane", Group = "Common")]
        public int HasLinkLane;

    }

    public class LaneDefDescriptor : AlfaObjDescriptor
    {
        /// <summary>
        /// Uses the same "Report Description" caption as the report descriptor, with the lane
        /// template bound by its string name.
        /// </summary>
        public LaneDefDescriptor(IAlfaPropertyGrid aGrid, LaneDef anObject) : base(aGrid, anObject, "Report Description", "ITPlanSolution.LaneDefTemplate,ITPlan")
        {
        }
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            return base.ChangeMember(md, aVal);
        }
    }
    
    #endregion
    #region SubLaneNodeDef
    /// <summary>
    /// Grid layout for a sub-lane of nodes, covering item colours, icon, text attributes, padding,
    /// indicators and the shape template.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class SubLaneNodeDefTemplate
    {
        [AlfaDMember("Caption", "Caption", Group = "Common")]
        public int Caption;
        [AlfaDMember("Width", "Width", Group = "Common")]
        public int Width;
        [AlfaDMember("Background Color", "BackColor", Group = "Common")]
        public int BackColor;
        [AlfaDMember("Item Background Color", "ItemBackColor", Group = "Common")]
        public int ItemBackColor;
        [AlfaDMember("Item Foreground Color", "ItemForeColor", Group = "Common")]
        public int ItemForeColor;
        [AlfaDMember("Item Border Color", "ItemBorderColor", Group = "Common")]
        public int ItemBorderColor;
        /// <summary>
        /// The drop-down lists named icons that can also be typed in; the description gives 22x22
        /// as the icon size.
        /// </summary>
        [AlfaDMember("Icon", "ItemPicture", Group = "Common", Description = "Defines the name of the icon (22x22).", HasPicture = true, EditStyle = "DropDown", IsEditable = true, DesignEditorType = AlfaPropGridEditorTypes.etDropDownList)]
        public string Picture;
        [AlfaDMember("Format", "Format", Group = "Common")]
        public int Format;
        [AlfaDMember("Text Attributes", "ItemTextAttrDesign", DesignTemplate = "ITPlanSolution.DiagramItemTextAttributesTemplate,ITPlan", Group = "Common")]
        public string textAttr;
        [AlfaDMember("Alignment", "Alignment", Group = "Common")]
        public bool Alignment;
        [AlfaDMember("Item Spacing", "ItemSpacing", Group = "Common")]
        public bool ItemSpacing;
        [AlfaDMember("Item Padding", "ItemPaddingDesign", DesignTemplate = "ZendeLin.MarginsDesignTemplate,ZendeLin", Group = "Common")]
        public string ItemPadding;
        [AlfaDMember("Item Height", "ItemHeight", Group = "Common")]
        public bool ItemHeight;
        [AlfaDMember("Show Class Icon", "ShowClassIcon", Group = "Common")]
        public bool ShowClassIcon;
        [AlfaDMember("Show Indicator", "ShowIndicator", Group = "Common")]
        public bool ShowIndicatorIcon;
        [AlfaDMember("Show Multiple Indicators", "ShowMultipleIndicators", Group = "Common")]
        public bool ShowMultipleIndicators;
        [AlfaDMember("Indicator Fill Policy", "FillPolicy", Group = "Common")]
        public IndicatorFillPolicy FillPolicy;
        /// <summary>
        /// HasConverter with no Group; SubLaneNodeDefDescriptor supplies the values for this
        /// member.
        /// </summary>
        [AlfaDMember("Diagram Item Template", "ShapeTemplate", HasConverter = true)]
        public string ShapeTemplate;
    }
    public class SubLaneNodeDefDescriptor : AlfaObjDescriptor
    {
        public SubLaneNodeDefDescriptor(IAlfaPropertyGrid aGrid, SubLaneNodeDef anObject) : base(aGrid, anObject, "Report Description", "ITPlanSolution.SubLaneNodeDefTemplate,ITPlan")
        {
        }
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            return base.ChangeMember(md, aVal);
        }
        /// <summary>
        /// "ShapeTemplate" is the only member flagged here as having a value list; every other
        /// member falls back to the base answer.
        /// </summary>
        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "ShapeTemplate")
                return true;
            return base.HasMemberCollection(md);
        }

        /// <summary>
        /// Is the collection exclusive, ie not editable
        /// </summary>
        /// <param name="md">member descriptor</param>
        /// <returns>exclusive state</returns>
        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            // Making the list exclusive limits the entry to the offered shape templates instead of
            // free text.
            if (md.Name == "ShapeTemplate")
                return true;
            return base.IsMemberCollectionExclusive(md);
        }
        /// <summary>
        /// The shape-template list is fetched from AlfaDMDesigner on each call and wrapped as
        /// standard values for the grid's drop-down. The node variant passes the flags true, false,
        /// true.
        /// </summary>
        public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            AlfaModelSource m = AlfaRunTimeEnv.ModelSource;
            if (md.Name == "ShapeTemplate")
            {
                AlfaStrArray shapes = new AlfaStrArray();
                shapes.Set(AlfaDMDesigner.GetAvailableShapeTemplates(ms.Context, true, false, true));

                return new TypeConverter.StandardValuesCollection(shapes);
            }
            return base.GetMemberCollection(md);
        }
    }

    #endregion
    #region SubLaneLinkDef
    /// <summary>
    /// Grid layout for a sub-lane of links, adding from and to columns, a label and reverse
    /// options.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class SubLaneLinkDefTemplate
    {
        [AlfaDMember("Caption", "Caption", Group = "Common")]
        public int Caption;
        [AlfaDMember("Width", "Width", Group = "Common")]
        public int Width;
        [AlfaDMember("Background Color", "BackColor", Group = "Common")]
        public int BackColor;
        [AlfaDMember("Item Background Color", "ItemBackColor", Group = "Common")]
        public int ItemBackColor;
        [AlfaDMember("Item Foreground Color", "ItemForeColor", Group = "Common")]
        public int ItemForeColor;
        [AlfaDMember("Format", "Format", Group = "Common")]
        public int Format;
        [AlfaDMember("Text Attributes", "ItemTextAttrDesign", DesignTemplate = "ITPlanSolution.DiagramItemTextAttributesTemplate,ITPlan", Group = "Common")]
        public string textAttr;
        [AlfaDMember("From Column", "FromColumn", Group = "Common")]
        public bool FromColumn;
        [AlfaDMember("To Column", "ToColumn", Group = "Common")]
        public bool ToColumn;
        [AlfaDMember("Show Label", "ShowLabel", Group = "Common")]
        public bool ShowLabel;
        [AlfaDMember("Reverse", "Reverse", Group = "Common")]
        public bool Reverse;
        /// <summary>
        /// The link variant of the shape-template member, also filled by its descriptor.
        /// </summary>
        [AlfaDMember("Diagram Item Template", "ShapeTemplate", HasConverter = true)]
        public string ShapeTemplate;
    }
    
    /// <summary>
    /// Mirrors SubLaneNodeDefDescriptor but is bound to SubLaneLinkDef and its template.
    /// </summary>
    public class SubLaneLinkDefDescriptor : AlfaObjDescriptor
    {
        public SubLaneLinkDefDescriptor(IAlfaPropertyGrid aGrid, SubLaneLinkDef anObject) : base(aGrid, anObject, "Report Description", "ITPlanSolution.SubLaneLinkDefTemplate,ITPlan")
        {
        }
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            return base.ChangeMember(md, aVal);
        }
        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "ShapeTemplate")
                return true;
            return base.HasMemberCollection(md);
        }

        /// <summary>
        /// Is the collection exclusive, ie not editable
        /// </summary>
        /// <param name="md">member descriptor</param>
        /// <returns>exclusive state</returns>
        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            // As in the node descriptor, this restricts ShapeTemplate to the listed values.
            if (md.Name == "ShapeTemplate")
                return true;
            return base.IsMemberCollectionExclusive(md);
        }
        /// <summary>
        /// This differs from the node version only in the flags passed to
        /// GetAvailableShapeTemplates: false, true, true.
        /// </summary>
        public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            AlfaModelSource m = AlfaRunTimeEnv.ModelSource;
            if (md.Name == "ShapeTemplate")
            {
                AlfaStrArray shapes = new AlfaStrArray();
                shapes.Set(AlfaDMDesigner.GetAvailableShapeTemplates(ms.Context, false, true, true));

                return new TypeConverter.StandardValuesCollection(shapes);
            }
            return base.GetMemberCollection(md);
        }

    }

    #endregion
}
