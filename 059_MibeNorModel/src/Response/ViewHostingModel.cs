/*
 * Response part describing where a view is hosted: a location given to the constructor, a hosting
 * element ID, a content area model and a view model.
 */
namespace MibeNor.Model.Response
{
    /// <summary>
    /// Summary description for ViewHostingModel
    /// </summary>
    public class ViewHostingModel : ResponseModelPart
    {
        private ViewHostingLocation location;
        /// <summary>
        /// Starts as an empty string, not null.
        /// </summary>
        private string hostingElementId = string.Empty;
        private ContentAreaModel contentAreaModel;
        private AlfaViewModel viewModel;

        public ViewHostingModel(ViewHostingLocation aLocation)
        {
            location = aLocation;
        }

        public string HostingElementId
        {
            get { return hostingElementId; }
            set { hostingElementId = value; }
        }

        public ViewHostingLocation Location
        {
            set { location = value; }
            get { return location; }
        }

        public ContentAreaModel ContentAreaModel
        {
            set { contentAreaModel = value; }
            get { return contentAreaModel; }
        }

        public AlfaViewModel ViewModel
        {
            set { viewModel = value; }
            get { return viewModel; }
        }

        /// <summary>
        /// True only when both ViewModel and ContentAreaModel are null; setting either one makes it
        /// false, and HostingElementId has no effect on it.
        /// </summary>
        public bool IsEmpty
        {
            get { return ViewModel == null && ContentAreaModel == null; }
        }
    }
}
