using System;
using System.ComponentModel;
using System.Windows.Forms;
using BellaTra;
using Xunit;

namespace DesktopParts.Tests
{
    /// <summary>
    /// 067: every window with a grid builds an AlfaGrid or an AlfaDataSetBrowserGrid, whose
    /// InitializeComponent reads its image lists from the part's resources and names or draws
    /// their images by index.
    /// </summary>
    public class GridResourcesTests
    {
        [Theory]
        [InlineData(typeof(AlfaGrid), "imageList.ImageStream", 10)]
        [InlineData(typeof(AlfaGrid), "sortImageList.ImageStream", 2)]
        [InlineData(typeof(AlfaGrid), "headerImages.ImageStream", 2)]
        [InlineData(typeof(AlfaDataSetBrowserGrid), "imageList.ImageStream", 4)]
        public void TheGridsImageListsLoadWithTheImagesTheGridUses(Type grid, string key, int used)
        {
            ComponentResourceManager resources = new ComponentResourceManager(grid);
            ImageList list = new ImageList();

            list.ImageStream = (ImageListStreamer)resources.GetObject(key);

            Assert.True(list.Images.Count >= used, key + " holds " + list.Images.Count + " images");
            list.Images.SetKeyName(used - 1, "last");
        }

        [Fact]
        public void TheStandardMenuEntriesGetTheirPicturesFromTheToolbarResources()
        {
            // Every designer's context menu adds these (AlfaContextMenu.CreateCutItem ... CreateDeleteItem).
            foreach (AlfaUniEntry entry in new[] { AlfaMenuManager.CreateCutEntry(), AlfaMenuManager.CreateCopyEntry(),
                AlfaMenuManager.CreatePasteEntry(), AlfaMenuManager.CreateDeleteEntry(), AlfaMenuManager.CreateSaveEntry() })
            {
                Assert.NotNull(entry.Image);
            }
        }
    }
}
