/*
 * Exposes a TreeDiagramReportDef in a property grid, using the member list declared on
 * BranchingDiagramReportTemplate, whose type name is passed to the base descriptor. The descriptor
 * checks edits to the node size limits. After a change to DrawVertical or RenderType, it
 * recomputes which grid rows are shown and refreshes the grid. The constructor runs the same
 * visibility pass, so the first display already matches the report's settings.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;

using QuanoLix;
using AlfaCore;
using PrideRen;
using ZendeLin;

namespace ITPlanSolution
{
    /// <summary>
    /// Each field's second attribute argument is the string the descriptor compares md.Name with,
    /// as with "NodeMaxHeight", "DrawVertical" and "RenderType", so renaming one means changing
    /// both places.
    /// </summary>
    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class BranchingDiagramReportTemplate
    {
        [AlfaDMemberAttribute("Margin", "Margin", Group = "Common")]
        public int Margin;
        [AlfaDMemberAttribute("Node Radius", "NodeRadius", Group = "Common")]
        public int Radius;
        [AlfaDMemberAttribute("Vertical Space Between Nodes", "NodeSpaceVert", Group = "Common")]
        public int spaceVert;
        [AlfaDMemberAttribute("Horizontal Space Between Nodes", "NodeSpaceHorz", Group = "Common")]
        public int spaceHorz;
        [AlfaDMemberAttribute("Node Background Color", "NodeBackColor", Group = "Common")]
        public Color nodeBackColor;
        [AlfaDMemberAttribute("Node Border Color", "NodeBorderColor", Group = "Common")]
        public Color nodeBorderColor;
        [AlfaDMemberAttribute("Node Text Color", "NodeTextColor", Group = "Common")]
        public Color nodeTextColor;
        [AlfaDMemberAttribute("Link Color", "LinkColor", Group = "Common")]
        public Color linkColor;
        [AlfaDMemberAttribute("Link Text Color", "LinkTextColor", Group = "Common")]
        public Color linkTextColor;
        [AlfaDMemberAttribute("Image Column", "ImageColumn", Group = "Data")]
        public int ImageColumn;
        [AlfaDMemberAttribute("Stereotype Column", "StereotypeColumn", Group = "Data")]
        public int StereotypeColumn;
        [AlfaDMemberAttribute("Link Caption Column", "LinkColumn", Group = "Data")]
        public int LinkColumn;
        [AlfaDMemberAttribute("Node Tooltip Column", "TooltipColumn", Group = "Data")]
        public int TooltipColumn;
        [AlfaDMemberAttribute("View Column", "ViewColumn", Group = "Data")]
        public int ViewColumn;
        [AlfaDMemberAttribute("Legend Caption Column", "LegendColumn", Group = "Data")]
        public int LegendColumn;

        [AlfaDMemberAttribute("Rendering Type", "RenderType", Group = "Common")]
        public string renderType;

        [AlfaDMemberAttribute("Node Border Weight", "NodeBorderWeight", Group = "Common")]
        public int NodeBorderWeight;

        [AlfaDMemberAttribute("Node Border Style", "NodeBorderStyle", Group = "Common")]
        public AlfaGuiScheme.LineStyle NodeBorderStyle;
        [AlfaDMemberAttribute("Node Max Width", "NodeMaxWidth", Group = "Common")]
        public int NodeMaxWidth;
        [AlfaDMemberAttribute("Node Max Height", "NodeMaxHeight", Group = "Common")]
        public int NodeMaxHeight;
       [AlfaDMemberAttribute("Link Weight", "LinkWeight", Group = "Common")]
        public int LinkWeight;
        [AlfaDMemberAttribute("Link Style", "LinkStyle", Group = "Common")]
        public AlfaGuiScheme.LineStyle LinkStyle;


        [AlfaDMemberAttribute("Show Class Icon", "ShowClassIcon", Group = "Common")]
        public bool ShowClassIcon;
        [AlfaDMemberAttribute("Draw Vertical", "DrawVertical", Group = "Common")]
        public bool DrawVertical;
        [AlfaDMemberAttribute("Captions Vertical", "CaptionsVertical", Group = "Common")]
        public bool CaptionsVertical;
    }
    public class BranchingDiagramReportDescriptor : AlfaObjDescriptor
    {
        /// <summary>
        /// The second string names the template type together with its assembly, and the base
        /// descriptor receives it alongside the report object.
        /// </summary>
        public BranchingDiagramReportDescriptor(IAlfaPropertyGrid aGrid, TreeDiagramReportDef anObject): base(aGrid, anObject, "Report Description", "ITPlanSolution.BranchingDiagramReportTemplate,ITPlan")
        {
            ShowHideEnableMembers();
        }
        public override void ValidateMember(AlfaMemberDescriptor md, Object aVal)
        {
            base.ValidateMember(md, aVal);
          if (md.Name == "NodeMaxHeight")
            {
                if ((int)aVal < 50)
                    throw new AlfaSolutionException(SolTr.Translate("Please set 'Node Max Height' value more than 50."));
            }
            else if (md.Name == "NodeMaxWidth")
            {
               if ((int)aVal < 120)
                    throw new AlfaSolutionException(SolTr.Translate("Please set 'Node Max Width' value more than 120."));
            }
          
        }
        /// <summary>
        /// The base result is returned unchanged. Visibility is recomputed only for the two members
        /// that drive it, and only after base.ChangeMember has run, because ShowHideEnableMembers
        /// reads the report object's current DrawVertical and renderType.
        /// </summary>
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            bool res = base.ChangeMember(md, aVal);
            if (md.Name == "DrawVertical" || md.Name == "RenderType")
            {
                ShowHideEnableMembers();
                grid.Refresh();
            }

            return res;
        }
        /// <summary>
        /// The CaptionsVertical row is shown only while DrawVertical is true. The four border rows
        /// (max height, max width, border weight, border style) are shown only for
        /// RenderType.Border and are hidden for any other render type, including the default
        /// SimpleBox.
        /// </summary>
        private void ShowHideEnableMembers()
        {
            TreeDiagramReportDef aData = baseObject as TreeDiagramReportDef;
            (Members.Find("CaptionsVertical", false) as AlfaObjPropDescriptor).Visible = aData.DrawVertical;

            if (aData.renderType == AlfaGuiScheme.RenderType.Border)
            {
                SetMemberVisible("NodeMaxHeight", true);
                SetMemberVisible("NodeMaxWidth", true);
                SetMemberVisible("NodeBorderWeight", true);
                SetMemberVisible("NodeBorderStyle", true);

            }
            else
            {
                SetMemberVisible("NodeMaxHeight", false);
                SetMemberVisible("NodeMaxWidth", false);
                SetMemberVisible("NodeBorderWeight", false);
                SetMemberVisible("NodeBorderStyle", false);
            }
        }
    }
}
