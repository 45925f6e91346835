using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// A selector rule set lists its property rules as PropertyDef elements, self-closed or written
    /// with an end tag.
    /// </summary>
    public class StandardSelectorFilterManagerTests
    {
        [Fact]
        public void APropertyRuleWithAnEndTagKeepsTheRulesAfterIt()
        {
            BaseClassDef def = new BaseClassDef();
            def.ReadXml("<BaseClassDef ClassNames=\"Application\">" +
                "<PropertyDef PropName=\"Status\" AllowedValues=\"Active\"></PropertyDef>" +
                "<PropertyDef PropName=\"Stereotype\" ForbiddenValues=\"Retired\"/>" +
                "</BaseClassDef>");

            Assert.Equal(2, def.Properties.Count);
            Assert.Equal("Stereotype", ((PropertyDef)def.Properties[1]).PropName);
        }
    }
}
