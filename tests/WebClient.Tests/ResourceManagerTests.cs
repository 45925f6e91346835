using BravoVik.Integrated;
using Xunit;

namespace WebClient.Tests
{
    /// <summary>
    /// 087's resource manager (ResourceManager.IsExtensionAllowed): a picture extension is allowed
    /// whatever its case.
    /// </summary>
    public class ResourceManagerTests
    {
        [Fact]
        public void An_upper_case_picture_extension_is_allowed()
        {
            Assert.True(new ResourceManager().IsExtensionAllowed("images/LargeIcons/a.PNG"));
        }
    }
}
