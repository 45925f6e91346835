using System;
using System.ComponentModel;
using System.Windows.Forms;
using Xunit;

namespace ITPlanDesign.Tests
{
    /// <summary>
    /// The report designers' InitializeComponent reads its image list through
    /// ComponentResourceManager(typeof(Form)) and names the images by index (SetKeyName 0..n-1).
    /// The forms themselves are not created (no display under Mono).
    /// </summary>
    public class DesignerResourcesTests
    {
        [Theory]
        [InlineData(typeof(NodeArcReportDesigner), "imageList.ImageStream", 9)]
        [InlineData(typeof(BAM_PrimaryDiagramReportDesigner), "imageList.ImageStream", 7)]
        [InlineData(typeof(KanbanReportDesigner), "imageList.ImageStream", 9)]
        [InlineData(typeof(TreeMapReportDesigner), "imageList.ImageStream", 8)]
        [InlineData(typeof(EditableClassView_ReportDesigner), "propsImageList.ImageStream", 4)]
        public void TheDesignersImageListLoadsWithAnImageForEveryKeyItNames(Type form, string key, int used)
        {
            ComponentResourceManager resources = new ComponentResourceManager(form);
            ImageList list = new ImageList();

            list.ImageStream = (ImageListStreamer)resources.GetObject(key);

            Assert.True(list.Images.Count >= used, key + " holds " + list.Images.Count + " images");
            list.Images.SetKeyName(used - 1, "last");
        }

        [Fact]
        public void TheClassViewDesignersToolbarButtonsGetTheirPictures()
        {
            // The buttons show only their picture (DisplayStyle Image).
            ComponentResourceManager resources = new ComponentResourceManager(typeof(EditableClassView_ReportDesigner));

            Assert.IsAssignableFrom<System.Drawing.Image>(resources.GetObject("btnSortPropUp.Image"));
            Assert.IsAssignableFrom<System.Drawing.Image>(resources.GetObject("btnPropAddToSortBy.Image"));
        }
    }
}
