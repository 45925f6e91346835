// Stand-in for Aspose.Slides ISlide, ILayoutSlide and their collections (paid licence, not to use).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Aspose.Slides
{
    public interface IBaseSlide
    {
        string Name { get; set; }

        IShapeCollection Shapes { get; }
    }

    public interface ILayoutSlide : IBaseSlide
    {
    }

    public class LayoutSlide : ILayoutSlide
    {
        public LayoutSlide(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public IShapeCollection Shapes { get; } = new ShapeCollection();
    }

    public interface ISlide : IBaseSlide
    {
        ILayoutSlide LayoutSlide { get; }

        int SlideNumber { get; }
    }

    public class Slide : ISlide
    {
        private readonly SlideCollection owner;

        internal Slide(SlideCollection owner, ILayoutSlide layout)
        {
            this.owner = owner;
            LayoutSlide = layout;
        }

        public string Name { get; set; } = string.Empty;

        public IShapeCollection Shapes { get; } = new ShapeCollection();

        public ILayoutSlide LayoutSlide { get; }

        /// <summary>
        /// SlideNumber here is always the slide's list index plus one, and 0 once the slide has
        /// been removed from its collection. In Aspose.Slides it counts from the presentation's
        /// FirstSlideNumber, which need not be 1.
        /// </summary>
        public int SlideNumber => owner.IndexOf(this) + 1;
    }

    public interface ISlideCollection : IEnumerable<ISlide>
    {
        int Count { get; }

        ISlide this[int index] { get; }

        ISlide AddEmptySlide(ILayoutSlide layout);

        void Remove(ISlide slide);

        void RemoveAt(int index);

        int IndexOf(ISlide slide);
    }

    public class SlideCollection : ISlideCollection
    {
        private readonly List<ISlide> slides = new List<ISlide>();

        public int Count => slides.Count;

        public ISlide this[int index] => slides[index];

        public ISlide AddEmptySlide(ILayoutSlide layout)
        {
            var slide = new Slide(this, layout);
            slides.Add(slide);
            return slide;
        }

        public void Remove(ISlide slide) => slides.Remove(slide);

        public void RemoveAt(int index) => slides.RemoveAt(index);

        public int IndexOf(ISlide slide) => slides.IndexOf(slide);

        public IEnumerator<ISlide> GetEnumerator() => slides.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => slides.GetEnumerator();
    }

    public interface ILayoutSlideCollection : IEnumerable<ILayoutSlide>
    {
        int Count { get; }

        ILayoutSlide this[int index] { get; }

        /// <summary>Adds a copy of a layout (of this or another presentation), its shapes included.</summary>
        ILayoutSlide AddClone(ILayoutSlide sourceLayout);

        void Remove(ILayoutSlide layout);
    }

    public class LayoutSlideCollection : ILayoutSlideCollection
    {
        private readonly List<ILayoutSlide> layouts = new List<ILayoutSlide> { new LayoutSlide("Blank") };

        public int Count => layouts.Count;

        public ILayoutSlide this[int index] => layouts[index];

        public ILayoutSlide AddClone(ILayoutSlide sourceLayout)
        {
            var layout = new LayoutSlide(sourceLayout.Name);
            foreach (IShape shape in sourceLayout.Shapes)
            {
                layout.Shapes.AddClone(shape);
            }
            layouts.Add(layout);
            return layout;
        }

        public void Remove(ILayoutSlide layout) => layouts.Remove(layout);

        internal void Add(ILayoutSlide layout) => layouts.Add(layout);

        internal void Clear() => layouts.Clear();

        public IEnumerator<ILayoutSlide> GetEnumerator() => layouts.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => layouts.GetEnumerator();
    }
}
