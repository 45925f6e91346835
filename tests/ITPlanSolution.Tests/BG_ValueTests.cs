using QuanoLix;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// A chart with default sorting sorts its categories, BG_Values in an AlfaObjectArray, on
    /// their raw data; data of different types are an unmatched pair and compare as -1.
    /// </summary>
    public class BG_ValueTests
    {
        [Fact]
        public void CategoriesOfMixedNumericTypesSort()
        {
            BG_Value half = new BG_Value(1.5);
            BG_Value one = new BG_Value(1);
            AlfaObjectArray categories = new AlfaObjectArray { half, one };

            categories.Sort();

            Assert.Equal(2, categories.Count);
            Assert.True(categories.Contains(half) && categories.Contains(one));
            Assert.Equal(-1, half.CompareTo(one));
        }
    }
}
