// Stand-in for Aspose.Slides IShape (paid licence, not to use): a box on a slide, in points.
namespace Aspose.Slides
{
    public interface IShape
    {
        string Name { get; set; }

        float X { get; set; }

        float Y { get; set; }

        float Width { get; set; }

        float Height { get; set; }

        /// <summary>The action on a click on the shape; null for none.</summary>
        IHyperlink HyperlinkClick { get; set; }

        /// <summary>The placeholder of the layout the shape stands for; null for a free shape.</summary>
        IPlaceholder Placeholder { get; }
    }

    public abstract class Shape : IShape
    {
        public string Name { get; set; } = string.Empty;

        public float X { get; set; }

        public float Y { get; set; }

        public virtual float Width { get; set; }

        public virtual float Height { get; set; }

        public IHyperlink HyperlinkClick { get; set; }

        public IPlaceholder Placeholder { get; set; }
    }
}
