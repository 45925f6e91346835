// Stand-in for Aspose.Zip.ArchiveLoadOptions (paid licence, not to use).
namespace Aspose.Zip
{
    public class ArchiveLoadOptions
    {
        public string DecryptionPassword { get; set; }
    }
}
