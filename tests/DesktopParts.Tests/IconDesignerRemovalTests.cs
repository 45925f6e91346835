using AlfaCore;
using QuanoLix;
using Xunit;

namespace DesktopParts.Tests
{
    /// <summary>
    /// 045: the icon designer lists (in expand mode) and deletes only the public icons of its
    /// type; its single delete takes the selected icon out of the manager.
    /// </summary>
    public class IconDesignerRemovalTests
    {
        [Fact]
        public void ExpandModeListsAndDeletesOnlyThePublicIcons()
        {
            AlfaIconManager im = new AlfaIconManager(null);
            AlfaIcon own = im.AddIcon("Own", "own.png", new byte[] { 1 }, AlfaIconType.Small, true);
            AlfaIcon shared = im.AddIcon("Shared", "shared.png", new byte[] { 2 }, AlfaIconType.Small, true, AlfaAccessibility.Public);
            AlfaIcon large = im.AddIcon("Large", "large.png", new byte[] { 3 }, AlfaIconType.Large, true, AlfaAccessibility.Public);

            Assert.Equal(new[] { shared }, im.GetPublicIconArray(AlfaIconType.Small).ToArray());

            im.RemoveAllPublicIcons(AlfaIconType.Small);
            Assert.Equal(new[] { own }, im.GetAllIcons(AlfaIconType.Small).ToArray());
            Assert.Same(large, im.GetIcon("Large", AlfaIconType.Large));

            im.RemoveIcon(own, true);
            Assert.Empty(im.GetAllIcons(AlfaIconType.Small));
        }
    }
}
