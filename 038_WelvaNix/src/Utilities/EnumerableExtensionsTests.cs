/*
 * Tests two extension methods: GetQuotedStringsContents, which extracts the contents of quoted
 * substrings for a given quote character, and DoForEach.
 */
using System;
using System.Linq;
using QuanoLix;
using QuanoLix.Utilities;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace WelvaNix.Utilities
{
  [TestClass]
  public class EnumerableExtensionsTests
  {
    /// <summary>
    /// Each sample pairs a source with its expected contents. A doubled quote inside a quoted
    /// string yields one quote, text between quoted strings is skipped, and '' yields one empty
    /// string.
    /// </summary>
    private static readonly Tuple<string, string[]>[] _quotedStringsSamples = new[]
    {
        Tuple.Create<string, string[]>(@"'one','two'", new[] {"one", "two"}),
        Tuple.Create<string, string[]>(@"'one'", new[] {"one"}),
        Tuple.Create<string, string[]>(@"'one' 'two' 'three'", new[] {"one", "two", "three"}),
        Tuple.Create<string, string[]>(@"'''quote','quo''te','two''''quotes'", new[] {"'quote", "quo'te", "two''quotes"}),
        Tuple.Create<string, string[]>(@"''", new[] {""}),
        Tuple.Create<string, string[]>(@"++'one'+++'two'++++", new[] {"one", "two"}),
    };

    [TestMethod]
    public void CanParseQuotedStrings()
    {
      foreach (var tuple in _quotedStringsSamples)
      {
        var source = tuple.Item1;
        var expected = tuple.Item2;

        var actual = source.GetQuotedStringsContents('\'').ToArray();

        // SequenceEqual also checks order, so the contents must come back in source order.
        Assert.IsTrue(expected.SequenceEqual(actual));
      }
    }

    [TestMethod]
    public void CanDoForEach()
    {
      var strings = new[] { "1", "2", "3" };
      int count = 0;

      strings.DoForEach((s)=> ++count);
      
      // The count equals the length only if the action ran once per element.
      Assert.AreEqual(strings.Length, count);

    }
  }
}
