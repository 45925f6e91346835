using System.Drawing;
using AlfaCore;
using PrideRen;
using QuanoLix;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// The primary diagram report: its designers (094/095) keep the rules of a combo box of the
    /// view as a query group in the control's definition; the view (OnGetQueryGroup) reads them
    /// back and offers them in the combo box, the saved choice preselected.
    /// </summary>
    public class BamPrimaryDiagramReportTests
    {
        [Fact]
        public void TheViewOffersTheRulesTheDesignerSavedInTheComboBox()
        {
            AlfaRunTimeEnv.InitAssemblyManager();
            AlfaModelSource ms = new AlfaModelSource(true);
            AlfaReport report = new AlfaReport("Process health");
            BAM_PrimaryDiagramReportView.CreateView(ms, report);
            AlfaControlDef comboDef = report.ViewDef.FindControl("ComboBox1");

            // as the designers edit and save the group
            QueryRuleGroup.QueryGroupControl group = new QueryRuleGroup.QueryGroupControl(comboDef);
            group.Read();
            QueryRule late = new QueryRule(QueryRuleType.Color) { Name = group.Rules.GetUniqueName("Rule"), Query = "FIND Process WHERE Late = TRUE", Target = "#FF0000;Black" };
            group.Rules.Add(late);
            QueryRule all = new QueryRule(QueryRuleType.Color) { Name = group.Rules.GetUniqueName("Rule"), ClassName = "Process" };
            group.Rules.Add(all);
            comboDef.XmlDef = group.RuleGroup.ToXmlString();

            AlfaView view = new AlfaView(ms, report.ViewDef, "1");
            view.PutCntxValue(comboDef.Name, new AlfaStrValue("Rule_1"));
            AlfaControl combo = new AlfaControl(view, comboDef, "1.1");
            AlfaCodeHandler_AutoMethods handler = new AlfaCodeHandler_AutoMethods("ViewHandler", "OnGetControlData")
            {
                AssemblyName = "ITPlan",
                AssemblyClass = "ITPlanSolution.BAM_PrimaryDiagramReportView"
            };
            handler.InitCodeExecutor(ms.AssemblyManager);
            handler.Execute(ms.Context, "OnGetControlData", new object[] { view, combo });

            AlfaDataSet rules = combo.DataSet;
            Assert.NotNull(rules);
            Assert.Equal(3, rules.Count);
            Assert.Equal("", rules[0].GetString(0, false));
            Assert.Equal("Rule", rules[1].GetString(0, false));
            Assert.True(rules[2].IsSelected);

            // the rules as the view applies them: colours from the target, a class-based rule,
            // and a default colour for the rule without one
            QueryRuleGroup read = new QueryRuleGroup();
            read.ReadXml(comboDef.XmlDef);
            read.SetDefColor();
            Color back = Color.Empty, fore = Color.Empty;
            read.Rules.Find("Rule").GetColors(ref back, ref fore);
            Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), back.ToArgb());
            Assert.Equal(Color.Black.ToArgb(), fore.ToArgb());
            Assert.False(read.Rules.Find("Rule").IsClassBased);
            Assert.True(read.Rules.Find("Rule_1").IsClassBased);
            back = Color.Empty;
            read.Rules.Find("Rule_1").GetColors(ref back, ref fore);
            Assert.NotEqual(Color.Empty, back);
        }
    }
}
