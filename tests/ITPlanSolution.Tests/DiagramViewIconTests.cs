using AlfaCore;
using QuanoLix;
using PrideRen;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// A diagram view shows an item's class icon by the value of the icon property
    /// (DiagramViewManager: the view item's icon definition reads the values that the user item
    /// element fetched from the items' data set).
    /// </summary>
    public class DiagramViewIconTests
    {
        [Fact]
        public void TheViewPicksTheIconOfTheItemsPropertyValue()
        {
            AlfaRunTimeEnv.InitAssemblyManager();
            AlfaModelSource ms = new AlfaModelSource(true);
            AlfaDataSet items = ms.Context.CreateDataSet();
            items.AddColumn("Risk", AlfaValueType.String, false);
            items.AddEmptyRow();
            items.SetValue(0, "Risk", "Critical");
            items.AddEmptyRow();
            DiagramViewIconPropDef iconDef = new DiagramViewIconPropDef { ObjectProperty = "Risk", IconGroup = "RiskIcons" };
            iconDef.ValueIcons.Add(new PropertyValueIcon("RedFlag", "Low"));
            iconDef.ValueIcons.Add(new PropertyValueIcon("Alarm", "Critical"));
            UserItemPropDef element = new UserItemPropDef(null, null, iconDef.ObjectProperty);

            Assert.Equal("Alarm", iconDef.GetIconName(element.GetImageValues(items, 0)));
            Assert.Equal("", iconDef.GetIconName(element.GetImageValues(items, 1)));
        }
    }
}
