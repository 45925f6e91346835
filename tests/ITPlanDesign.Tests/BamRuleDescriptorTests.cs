using System.Collections;
using System.Linq;
using AlfaCore;
using ITPlanSolution;
using PrideRen;
using QuanoLix;
using Xunit;

namespace ITPlanDesign.Tests
{
    /// <summary>
    /// The primary diagram report designers (094's BAM_PrimaryDiagramReportDesigner, 095's web
    /// designer) show a rule in the property grid through QueryRuleDescriptor, with the indicator
    /// types they read ("EvaluationType/IndicatorType" by reference): an indicator rule picks its
    /// target from them, the form the view looks the indicator type up by.
    /// </summary>
    public class BamRuleDescriptorTests
    {
        [Fact]
        public void AnIndicatorRulePicksItsTargetFromTheIndicatorTypes()
        {
            AlfaRunTimeEnv.InitAssemblyManager();
            AlfaModelSource ms = new AlfaModelSource(true);
            Hashtable indTypeHash = new Hashtable();
            indTypeHash[new AlfaReference(901, 1)] = "Health/Delay";
            indTypeHash[new AlfaReference(901, 2)] = "Cost/Overrun";
            QueryRule rule = new QueryRule(QueryRuleType.Indicator) { Name = "Rule" };

            QueryRuleDescriptor d = new QueryRuleDescriptor(new AlfaPresentationPropertyGrid(ms, null), rule, indTypeHash);
            AlfaMemberDescriptor target = d.FindMember("Target");

            Assert.True(d.HasMemberCollection(target));
            Assert.Equal(new[] { "Cost/Overrun", "Health/Delay" }, d.GetMemberCollection(target).Cast<string>().ToArray());
            Assert.True(d.ChangeMember(target, "Health/Delay"));
            Assert.Equal("Health/Delay", rule.Target);
            // a colour rule's target is typed ("BackColor;ForeColor"), not picked
            rule.Type = QueryRuleType.Color;
            Assert.False(d.HasMemberCollection(target));
        }
    }
}
