// Stand-in for the Quanenia framework's OutliningNodeDefinition (not served by NuGet): how nodes of one
// kind fold; collapsed nodes show "..." unless a derived definition says otherwise.
namespace QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.Outlining.Implementation
{
    public class OutliningNodeDefinition
    {
        public OutliningNodeDefinition()
        {
            this.IsImplementation = true;
            this.DefaultCollapsedContent = "...";
        }

        public string Key { get; set; }

        public bool IsImplementation { get; set; }

        public object DefaultCollapsedContent { get; set; }

        public virtual object GetCollapsedContent(IOutliningNode node)
        {
            return this.DefaultCollapsedContent;
        }
    }
}
