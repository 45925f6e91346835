/*
 * Each test gets its own temporary folder, made in the constructor and removed with all its files
 * in Dispose, since xUnit builds a new instance of the class for every test. Both tests compress a
 * file holding "hello" and decompress it again. One test puts a longer file where the archive is
 * written, the other where the output is written, and each expects exactly "hello" back.
 */
using System;
using System.IO;
using System.Linq;
using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// 036: compressing or decompressing onto an existing, longer file replaces that file instead
/// of leaving its old trailing bytes behind.
/// </summary>
public class ZipUtilsTests : IDisposable
{
    /// <summary>
    /// A random name keeps these files apart from those of other runs and other test classes.
    /// </summary>
    private readonly string dir = Path.Combine(Path.GetTempPath(), "ziputils_" + Path.GetRandomFileName());

    public ZipUtilsTests()
    {
        Directory.CreateDirectory(dir);
    }

    public void Dispose()
    {
        Directory.Delete(dir, true);
    }

    [Fact]
    public void CompressFileOverLargerArchiveGivesAReadableArchive()
    {
        string src = Path.Combine(dir, "a.txt");
        string zip = Path.Combine(dir, "a.zip");
        string back = Path.Combine(dir, "b.txt");
        File.WriteAllText(src, "hello");
        // The old archive is 100000 bytes, far longer than the archive made from five characters,
        // so any old bytes left past its end would be read along with it.
        File.WriteAllBytes(zip, Enumerable.Repeat((byte)'x', 100000).ToArray());

        ZipUtils.CompressFile(src, zip, "");
        ZipUtils.DecompressFile(zip, back, "");

        Assert.Equal("hello", File.ReadAllText(back));
    }

    [Fact]
    public void DecompressFileOverLongerTargetGivesOnlyTheContent()
    {
        string src = Path.Combine(dir, "a.txt");
        string zip = Path.Combine(dir, "a.zip");
        string back = Path.Combine(dir, "b.txt");
        File.WriteAllText(src, "hello");
        // This holds 37 characters against the 5 of "hello", so any old tail left behind would
        // show in the text read back.
        File.WriteAllText(back, "an older and much longer file content");

        ZipUtils.CompressFile(src, zip, "");
        ZipUtils.DecompressFile(zip, back, "");

        Assert.Equal("hello", File.ReadAllText(back));
    }
}
