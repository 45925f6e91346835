// Stand-in for Aspose.Slides IParagraph, IParagraphFormat and the paragraph and portion collections (paid licence, not to use).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Aspose.Slides
{
    public interface IParagraphFormat
    {
        TextAlignment Alignment { get; set; }
    }

    public class ParagraphFormat : IParagraphFormat
    {
        public TextAlignment Alignment { get; set; } = TextAlignment.NotDefined;
    }

    public interface IPortionCollection : IEnumerable<IPortion>
    {
        int Count { get; }

        IPortion this[int index] { get; }

        void Add(IPortion portion);

        void Clear();
    }

    public class PortionCollection : IPortionCollection
    {
        private readonly List<IPortion> items = new List<IPortion>();

        public int Count => items.Count;

        public IPortion this[int index] => items[index];

        public void Add(IPortion portion) => items.Add(portion);

        public void Clear() => items.Clear();

        public IEnumerator<IPortion> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public interface IParagraph
    {
        string Text { get; set; }

        IPortionCollection Portions { get; }

        IParagraphFormat ParagraphFormat { get; }
    }

    public class Paragraph : IParagraph
    {
        public Paragraph()
        {
            Portions.Add(new Portion());
        }

        public string Text
        {
            get => string.Concat(Portions.Select(p => p.Text));
            set
            {
                // the text goes into the first portion, which keeps its format
                var first = Portions.Count > 0 ? Portions[0] : new Portion();
                Portions.Clear();
                first.Text = value ?? string.Empty;
                Portions.Add(first);
            }
        }

        public IPortionCollection Portions { get; } = new PortionCollection();

        public IParagraphFormat ParagraphFormat { get; } = new ParagraphFormat();
    }

    public interface IParagraphCollection : IEnumerable<IParagraph>
    {
        int Count { get; }

        IParagraph this[int index] { get; }

        void Add(IParagraph paragraph);

        void Clear();
    }

    public class ParagraphCollection : IParagraphCollection
    {
        private readonly List<IParagraph> items = new List<IParagraph>();

        public int Count => items.Count;

        public IParagraph this[int index] => items[index];

        public void Add(IParagraph paragraph) => items.Add(paragraph);

        public void Clear() => items.Clear();

        public IEnumerator<IParagraph> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }
}
