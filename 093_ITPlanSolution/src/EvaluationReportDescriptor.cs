/*
 * Declares which evaluation-report settings a property grid shows and binds an EvaluationReportDef
 * to that grid. Each template attribute pairs a caption and the "Common" group with the name of a
 * property on EvaluationReportDef. The descriptor locates the template through the type string
 * passed to its base constructor. All of its overrides return the base behavior unchanged.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("AlfaDesignTemplate")]
    public class EvaluationReportTemplate
    {
        [AlfaDMemberAttribute("Read-Only", "ReadOnly", Group = "Common")]
        public int ReadOnly;
        [AlfaDMemberAttribute("Show Value", "ShowValue", Group = "Common")]
        public int ShowValue;
        [AlfaDMemberAttribute("Show Update Time", "ShowUpdateTime", Group = "Common")]
        public int ShowUpdateTime;
        [AlfaDMemberAttribute("Show Icon", "ShowIcon", Group = "Common")]
        public int ShowIcon;
        [AlfaDMemberAttribute("Show Comments", "ShowComments", Group = "Common")]
        public bool ShowComments;
        [AlfaDMemberAttribute("Compute Indicators", "ComputeIndicators", Group = "Common")]
        public bool bCompute;
        [AlfaDMemberAttribute("Compute All Indicators", "ComputeAllIndicators", Group = "Common")]
        public bool bComputeAllIndicators;
        /// <summary>
        /// Both limit entries point to the string Design properties, not the int limits. The grid
        /// therefore edits text, and clearing it resets the limit to -1.
        /// </summary>
        [AlfaDMemberAttribute("Input Controls Limit", "InputCellsLimitDesign", Group = "Common")]
        public bool InputCellsLimit;
        [AlfaDMemberAttribute("Report Rows Limit", "RowsLimitDesign", Group = "Common")]
        public bool RowsLimit;
    }

    public class EvaluationReportDescriptor : AlfaObjDescriptor
    {
        /// <summary>
        /// The template string must match this namespace, the template class name and the "ITPlan"
        /// assembly, or the grid cannot find the member definitions.
        /// </summary>
        public EvaluationReportDescriptor(
          IAlfaPropertyGrid aGrid,
          EvaluationReportDef anObject)
          : base(aGrid, (object)anObject, "Report Description", "ITPlanSolution.EvaluationReportTemplate,ITPlan")
        {
        }

        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            return base.ChangeMember(md, aVal);
        }

        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            return base.HasMemberCollection(md);
        }

        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            return base.IsMemberCollectionExclusive(md);
        }

        public override System.ComponentModel.TypeConverter.StandardValuesCollection GetMemberCollection(
          AlfaMemberDescriptor md)
        {
            // The model source is read and discarded; the returned collection comes entirely from
            // the base class.
            _ = AlfaRunTimeEnv.ModelSource;
            return base.GetMemberCollection(md);
        }
    }
}
