/*
 * Shows a size rule in the property grid. The template lists its editable members: size, type and
 * legend row item count. The descriptor ties a ReportSizeRule to that template by type name and
 * supplies the rule's query text.
 */
using AlfaCore;
using QuanoLix;
using PrideRen;
using ITPlanSolution;

namespace ITPlanSolution
{

    [AlfaClass("AlfaDesignTemplate")]
    public class ReportSizeRuleTemplate : ReportQueryBaseTemplate
    {
        [AlfaDMember("Size", "Size", Group = "Common")]
        public int Size;

        [AlfaDMember("Type", "Type", Group = "Common")]
        public string ruleType;

        [AlfaDMember("Legend Row Item Count", "LegendRowItemCount", Group = "Common")]
        public int legendRowItemCount;
    }

    public class ReportSizeRuleDescriptor : ReportQueryBaseDescriptor
    {
        public ReportSizeRuleDescriptor(IAlfaPropertyGrid aGrid, ReportSizeRule anObject)
            : base(aGrid, anObject, "Size Rule Description", "ITPlanSolution.ReportSizeRuleTemplate,ITPlan")
        { }

        protected override string GetQueryString()
        {
            // Reads Query from the ReportSizeRule that the constructor passed to the base as the
            // described object.
            return ((ReportSizeRule)BaseObject).Query;
        }
    }
}
