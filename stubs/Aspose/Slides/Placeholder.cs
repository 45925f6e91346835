// Stand-in for Aspose.Slides IPlaceholder (paid licence, not to use): the placeholder a layout or slide shape stands for.
namespace Aspose.Slides
{
    public interface IPlaceholder
    {
        PlaceholderType Type { get; }

        uint Index { get; }
    }

    public class Placeholder : IPlaceholder
    {
        public Placeholder(PlaceholderType type, uint index)
        {
            Type = type;
            Index = index;
        }

        public PlaceholderType Type { get; }

        public uint Index { get; }
    }
}
