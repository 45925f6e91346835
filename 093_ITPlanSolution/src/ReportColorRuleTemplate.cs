/*
 * Declares the design-time members of a color rule, grouped under Common: three colors stored as
 * integers, a rule type string and a legend row item count, on top of the inherited query members.
 */
using System;
using AlfaCore;
using QuanoLix;

namespace ITPlanSolution
{
	[AlfaClass("AlfaDesignTemplate")]
	public class ReportColorRuleTemplate : ReportQueryBaseTemplate
	{
		[AlfaDMember("Background Color","BackColor", Group="Common")]
		public int BackColor;

		[AlfaDMember("Foreground Color","ForeColor", Group="Common")]
		public int ForeColor;

		[AlfaDMember("Border Color","BorderColor", Group="Common")]
		public int BorderColor;

		[AlfaDMember("Type","Type", Group="Common")]
		public string ruleType;

		[AlfaDMember("Legend Row Item Count","LegendRowItemCount", Group="Common")]
		public int legendRowItemCount = 0;
	}
}
