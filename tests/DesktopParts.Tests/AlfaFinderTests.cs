using BellaTra;
using Xunit;

namespace DesktopParts.Tests
{
    /// <summary>
    /// 067's AlfaFinder: a search that ignores case keeps the regular expression as it was typed,
    /// so an escape such as \d is not upper-cased into \D.
    /// </summary>
    public class AlfaFinderTests
    {
        [Fact]
        public void ARegularExpressionMatchesWhenCaseIsIgnored()
        {
            Assert.True(new OneNodeFinder("123").FindNext(@"^\d+$", false, false));
        }

        /// <summary>A finder over one node.</summary>
        private class OneNodeFinder : AlfaFinder
        {
            private readonly string node;
            private bool given;

            public OneNodeFinder(string node)
            {
                this.node = node;
            }

            protected override void BeginSearch()
            {
                given = false;
            }

            protected override bool GetNextNode(ref string aString)
            {
                if (given)
                    return false;
                given = true;
                aString = node;
                return true;
            }
        }
    }
}
