using System.Globalization;
using System.Linq;
using AlfaCore;
using QuanoLix;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// The suggestion list is sorted by culture and matched without case, so its early stop must
    /// also compare without case: a lowercase entry sorted before the typed uppercase text must
    /// not end the scan.
    /// </summary>
    public class SPL_IF_SourceTargetListTests
    {
        [Fact]
        public void UppercaseTextAfterALowercaseEntryStillFindsItsMatches()
        {
            CultureInfo saved = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
                SPL_IF_SourceTargetList list = new SPL_IF_SourceTargetList(null);
                list.Images.Add(new AlfaRefImage(new AlfaReference(5, 1), "Abd"));
                list.Images.Add(new AlfaRefImage(new AlfaReference(5, 2), "abc"));
                list.Sort();

                list.CreateNewContent("Ab");

                string[] found = list.Select(o => o.ToString()).ToArray();
                Assert.Contains("Abd", found);
                Assert.Contains("abc", found);
            }
            finally
            {
                CultureInfo.CurrentCulture = saved;
            }
        }
    }
}
