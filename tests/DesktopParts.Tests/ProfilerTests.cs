using System.IO;
using BellaTra;
using Xunit;

namespace DesktopParts.Tests
{
    /// <summary>
    /// 067's Profiler: a profiler file without whitespace between its elements is read in full,
    /// its first Options included.
    /// </summary>
    public class ProfilerTests
    {
        [Fact]
        public void AFileWithoutWhitespaceReadsEveryOptions()
        {
            string file = Path.Combine(Path.GetTempPath(), "profiler_" + System.Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(file, "<Profiler><Options Name=\"a\"/><Options Name=\"b\"/></Profiler>");
            try
            {
                Profiler profiler = new Profiler();
                profiler.ReadXml(file);

                Assert.Equal(2, profiler.Options.Count);
                Assert.Equal("a", ((Options)profiler.Options[0]).Name);
                Assert.Equal("b", ((Options)profiler.Options[1]).Name);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
