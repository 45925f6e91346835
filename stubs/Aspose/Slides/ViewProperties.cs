// Stand-in for Aspose.Slides IViewProperties (paid licence, not to use).
namespace Aspose.Slides
{
    public interface IViewProperties
    {
        ViewType LastView { get; set; }
    }

    public class ViewProperties : IViewProperties
    {
        public ViewType LastView { get; set; } = ViewType.NotDefined;
    }
}
