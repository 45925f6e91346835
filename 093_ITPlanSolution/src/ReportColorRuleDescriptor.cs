/*
 * Supplies the property-grid descriptor for a ReportColorRule, reusing the query-base descriptor
 * and handing it the rule's own query text.
 */
using System.Drawing;
using System.Linq.Expressions;

using AlfaCore;
using QuanoLix;
using System.Drawing.Design;
using System.ComponentModel;

using PrideRen;
using ZendeLin;
 

namespace ITPlanSolution
{
	// **************************  ReportColorRuleDescriptor  ***************//

	public class ReportColorRuleDescriptor : ReportQueryBaseDescriptor
    {
        public ReportColorRuleDescriptor(IAlfaPropertyGrid aGrid, ReportColorRule anObject) : base(aGrid, anObject, "Color Rule Description", "ITPlanSolution.ReportColorRuleTemplate,ITPlan")
        {
        }

        protected override string GetQueryString()
        {
            // The cast expects BaseObject to be a ReportColorRule; any other type throws
            // InvalidCastException.
            return ((ReportColorRule)BaseObject).Query;
        }
    }
}
