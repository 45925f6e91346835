// Stand-in for Aspose.Zip.Saving entry settings (paid licence, not to use): compression and encryption choices of an entry.
namespace Aspose.Zip.Saving
{
    public enum EncryptionMethod
    {
        AES128 = 0,
        AES192 = 1,
        AES256 = 2
    }

    public abstract class CompressionSettings
    {
    }

    public class DeflateCompressionSettings : CompressionSettings
    {
    }

    public abstract class EncryptionSettings
    {
        protected EncryptionSettings(string password)
        {
            Password = password;
        }

        public string Password { get; }
    }

    public class AesEcryptionSettings : EncryptionSettings
    {
        public AesEcryptionSettings(string password, EncryptionMethod method) : base(password)
        {
            Method = method;
        }

        public EncryptionMethod Method { get; }
    }

    public class ArchiveEntrySettings
    {
        public ArchiveEntrySettings(CompressionSettings compressionSettings = null, EncryptionSettings encryptionSettings = null)
        {
            CompressionSettings = compressionSettings ?? new DeflateCompressionSettings();
            EncryptionSettings = encryptionSettings;
        }

        public CompressionSettings CompressionSettings { get; }

        public EncryptionSettings EncryptionSettings { get; }
    }
}
