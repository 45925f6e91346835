using System;
using System.IO;
using BravoVik.Integrated;
using Microsoft.Extensions.FileProviders;
using QuanoLix;
using Xunit;

namespace WebClient.Tests
{
    /// <summary>
    /// 087's resource providers: icons are looked up under images/&lt;folder of the icon type&gt;,
    /// and only picture extensions are resources.
    /// </summary>
    public class ResourceProviderTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "webclient-icons-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_root))
                Directory.Delete(_root, true);
        }

        [Fact]
        public void Icons_are_read_from_the_folder_of_their_type()
        {
            Directory.CreateDirectory(Path.Combine(_root, "images", "LargeIcons"));
            File.WriteAllBytes(Path.Combine(_root, "images", "LargeIcons", "a.png"), new byte[] { 1, 2, 3 });
            using var fileProvider = new PhysicalFileProvider(_root);
            var icons = new AlfaResourceIcon(fileProvider);

            using (var stream = icons.GetIcon("a.png", AlfaIconType.Large))
            {
                Assert.NotNull(stream);
                Assert.Equal(3, stream.Length);
            }
            // The same name under another type's folder is not there.
            Assert.Null(icons.GetIcon("a.png", AlfaIconType.Small));

            var resources = new ResourceManager();
            Assert.True(resources.IsExtensionAllowed("images/LargeIcons/a.png"));
            Assert.False(resources.IsExtensionAllowed("web.config"));
        }
    }
}
