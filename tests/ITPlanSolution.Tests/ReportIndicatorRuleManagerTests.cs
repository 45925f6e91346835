using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// Indicator rules are sorted by IndicatorIndex before they are applied, and rules that share
    /// an index are spread apart, as the manager's own worked example says: 1,1,1,3 gives 1,2,3,3.
    /// </summary>
    public class ReportIndicatorRuleManagerTests
    {
        private static List<ReportIndicatorRule> SortNormalizeRules(ArrayList rules)
        {
            MethodInfo m = typeof(ReportIndicatorRuleManager).GetMethod("SortNormalizeRules", BindingFlags.NonPublic | BindingFlags.Static);
            return (List<ReportIndicatorRule>)m.Invoke(null, new object[] { rules });
        }

        [Fact]
        public void ThreeRulesWithTheSameIndexGetConsecutiveIndexes()
        {
            ArrayList rules = new ArrayList();
            foreach (int index in new[] { 1, 1, 1, 3 })
            {
                rules.Add(new ReportIndicatorRule { IndicatorIndex = index });
            }

            List<ReportIndicatorRule> sorted = SortNormalizeRules(rules);

            Assert.Equal(new[] { 1, 2, 3, 3 }, sorted.Select(r => r.IndicatorIndex).ToArray());
        }
    }
}
