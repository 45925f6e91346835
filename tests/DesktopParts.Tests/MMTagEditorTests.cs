using AlfaDesign;
using QuanoLix;
using Xunit;

namespace DesktopParts.Tests
{
    /// <summary>
    /// 045's update-file creator picks the tags that mark objects to remove through MMTagEditor:
    /// the list offers the model's tags and keeps a typed tag no object carries yet, once, sorted.
    /// </summary>
    public class MMTagEditorTests
    {
        [Fact]
        public void TheTagListJoinsTheModelTagsAndTheTypedOnes()
        {
            AlfaStrArray modelTags = new AlfaStrArray("Sales,Finance", ",");
            AlfaStrArray typed = new AlfaStrArray("Obsolete,Sales", ",");

            AlfaStrArray list = MMTagEditor.GetTagList(modelTags, typed);

            Assert.Equal(new[] { "Finance", "Obsolete", "Sales" }, list.ToArray());
        }
    }
}
