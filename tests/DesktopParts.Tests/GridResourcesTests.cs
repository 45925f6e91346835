using System.ComponentModel;
using System.Windows.Forms;
using BellaTra;
using Xunit;

namespace DesktopParts.Tests
{
    /// <summary>
    /// 067: every window with a grid builds an AlfaGrid, whose InitializeComponent reads its three
    /// image lists from the part's resources and names their images by index.
    /// </summary>
    public class GridResourcesTests
    {
        [Theory]
        [InlineData("imageList.ImageStream", 10)]
        [InlineData("sortImageList.ImageStream", 2)]
        [InlineData("headerImages.ImageStream", 2)]
        public void TheGridsImageListsLoadWithTheImagesTheDesignerNames(string key, int named)
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AlfaGrid));
            ImageList list = new ImageList();

            list.ImageStream = (ImageListStreamer)resources.GetObject(key);

            Assert.True(list.Images.Count >= named, key + " holds " + list.Images.Count + " images");
            list.Images.SetKeyName(named - 1, "last");
        }
    }
}
