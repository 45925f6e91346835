/*
 * Defines the property-grid layout for Gantt report milestones and the descriptor that displays
 * it. Each template field's attribute gives a grid row its caption, getter name and group: Common
 * holds the milestone settings, and Data Columns maps result columns to milestone properties. The
 * descriptor binds a GanttReportMilestone to that template through a type-name string. It shows
 * the Icon Name row only while the milestone's Shape is Icon and refreshes this after each
 * accepted Shape change. It also opens a nested label descriptor for the Label Catalog row.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;
using ZendeLin;

namespace ITPlanSolution
{
    [AlfaClass("AlfaDesignTemplate")]
    public class GanttReportMilestoneTemplate : ReportQueryBaseTemplate
    {
        [AlfaDMember("Background Color", "BackColor", Group ="Common")]public bool BackColor;
        [AlfaDMember("Foreground Color", "ForeColor", Group ="Common")]public bool ForeColor;
        [AlfaDMember("Border Color", "BorderColor", Group ="Common")]public bool TextColor;
        [AlfaDMember("Label", "Label", Group ="Common")]public bool Label;
        [AlfaDMember("Hint", "Hint", Group ="Common")]public bool Hint;
        [AlfaDMember("Group", "Group", Group ="Common")]public AlfaMilestoneGroup Group;
        [AlfaDMember("Shape", "Shape", Group ="Common")]public AlfaMilestoneShape Shape;
        /// <summary>
        /// Not directly editable; the attribute asks for a converter and a drop-down enum editor.
        /// The row is shown only when Shape is Icon, as set by SetMembersVisibility.
        /// </summary>
        [AlfaDMember("Icon Name", "IconName", Group ="Common", IsEditable = false, HasConverter = true, DesignEditorType = AlfaPropGridEditorTypes.EnumEdit, EditStyle = "DropDown")]public int IconName;
        [AlfaDMember("Vertical Alignment", "VAlignment", Group ="Common")]public AlfaMilestoneVAlignment VAlignment;

        [AlfaDMember("Row Object Column", "RowObjectCol", Group ="Data Columns")]public bool RowObjectColumn;
        [AlfaDMember("Date Column", "DateCol", Group ="Data Columns")]public bool DateCol;
        [AlfaDMember("Label Column", "LabelCol", Group ="Data Columns")]public bool LabelCol;
        [AlfaDMember("Legend Column", "LegendCol", Group ="Data Columns")]public bool LegendCol;
        [AlfaDMember("Hint Column", "HintCol", Group ="Data Columns")]public bool HintCol;
        [AlfaDMember("Group Column", "GroupCol", Group ="Data Columns")]public bool GroupCol;
        [AlfaDMember("Shape Column", "ShapeCol", Group ="Data Columns")]public bool ShapeCol;
        [AlfaDMember("Vertical Alignment Column", "VAlignmentCol", Group ="Data Columns")]public bool VAlignmentCol;
        [AlfaDMember("Background Color Column", "BackColorCol", Group ="Data Columns")]public bool BackColorCol;
        [AlfaDMember("Foreground Color Column", "ForeColorCol", Group ="Data Columns")]public bool ForeColorCol;
        [AlfaDMember("Border Color Column", "BorderColorCol", Group ="Data Columns")]public bool TextColorCol;
        [AlfaDMember("Icon Name Column", "IconNameCol", Group ="Data Columns")]public bool IconNameCol;
        /// <summary>
        /// Names another design template through a type-name string; GetNextDescriptor opens it for
        /// the LabelDef getter.
        /// </summary>
        [AlfaDMember("Label Catalog", "LabelDef", Group ="Data Columns", DesignTemplate = "ITPlanSolution.GanttLabelTemplate,PelleTro")] public int LabelDef;
    }

    public class GanttReportMilestoneDescriptor : ReportQueryBaseDescriptor
    {
        public GanttReportMilestoneDescriptor(
            IAlfaPropertyGrid aGrid,
            GanttReportMilestone anObject)
            : base(aGrid, anObject, "Report Milestone Description", "ITPlanSolution.GanttReportMilestoneTemplate,PelleTro")
        {
            // Sets the initial visibility of Icon Name from the milestone's current shape.
            SetMembersVisibility();
        }

        /// <summary>
        /// Visibility is recomputed only when the base accepted the change and the member is Shape;
        /// other edits leave it unchanged.
        /// </summary>
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            bool result = base.ChangeMember(md, aVal);
            if (result && md.Name == "Shape")
            {
                SetMembersVisibility();
            }
            return result;
        }

        private void SetMembersVisibility()
        {
            SetMemberVisible("IconName", (((GanttReportMilestone)baseObject).Shape == AlfaMilestoneShape.Icon));
        }

        /// <summary>
        /// For the LabelDef getter, returns a label descriptor over the milestone's LabelDef,
        /// passing this descriptor along; every other member uses the base behaviour.
        /// </summary>
        public override AlfaObjDescriptor GetNextDescriptor(AlfaDMemberAttribute attr)
        {
            if (attr.Getter == "LabelDef")
            {
                return new GanttReportLabelDescriptor(this.Grid, ((GanttReportMilestone)baseObject).LabelDef, this);
            }
            return base.GetNextDescriptor(attr);
        }


    }
}
