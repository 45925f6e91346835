// Stand-in for Aspose.Html.Dom.Traversal.Filters.NodeFilter (paid licence, not to use): the DOM node filter constants and the accept hook.
namespace Aspose.Html.Dom.Traversal.Filters
{
    public abstract class NodeFilter
    {
        public const short FILTER_ACCEPT = 1;
        public const short FILTER_REJECT = 2;
        public const short FILTER_SKIP = 3;
        public const long SHOW_ALL = 0xFFFFFFFF;
        public const long SHOW_ELEMENT = 0x1;
        public const long SHOW_TEXT = 0x4;

        public abstract short AcceptNode(Node n);
    }
}
