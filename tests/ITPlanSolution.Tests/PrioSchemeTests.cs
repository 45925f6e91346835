using System.Reflection;
using QuanoLix;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// Two schemes are equal when they have the same reference, so a scheme can be found in a
    /// scheme array.
    /// </summary>
    public class PrioSchemeTests
    {
        private static PrioScheme Scheme(AlfaReference aRef)
        {
            PrioScheme scheme = new PrioScheme(null);
            typeof(PrioScheme).GetField("reference", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(scheme, aRef);
            return scheme;
        }

        [Fact]
        public void SchemesWithTheSameReferenceAreEqualAndFound()
        {
            PrioScheme a = Scheme(new AlfaReference(12, 34, 0));
            PrioScheme b = Scheme(new AlfaReference(12, 34, 0));
            PrioSchemeArray schemes = new PrioSchemeArray();
            schemes.Add(a);

            Assert.True(a.Equals(b));
            Assert.True(schemes.Contains(b));
        }
    }
}
