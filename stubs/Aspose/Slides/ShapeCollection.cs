// Stand-in for Aspose.Slides IShapeCollection (paid licence, not to use): the shapes of a slide.
using System.Collections;
using System.Collections.Generic;

namespace Aspose.Slides
{
    public interface IShapeCollection : IEnumerable<IShape>
    {
        int Count { get; }

        IShape this[int index] { get; }

        IAutoShape AddAutoShape(ShapeType shapeType, float x, float y, float width, float height);

        ITable AddTable(float x, float y, double[] columnWidths, double[] rowHeights);

        IPictureFrame AddPictureFrame(ShapeType shapeType, float x, float y, float width, float height, IPPImage image);

        void Remove(IShape shape);

        void RemoveAt(int index);

        /// <summary>Adds a copy of a text shape or picture (of this or another presentation).</summary>
        IShape AddClone(IShape sourceShape);
    }

    public class ShapeCollection : IShapeCollection
    {
        private readonly List<IShape> shapes = new List<IShape>();

        public int Count => shapes.Count;

        public IShape this[int index] => shapes[index];

        public IAutoShape AddAutoShape(ShapeType shapeType, float x, float y, float width, float height) =>
            Add(new AutoShape(shapeType, x, y, width, height));

        public ITable AddTable(float x, float y, double[] columnWidths, double[] rowHeights) =>
            Add(new Table(x, y, columnWidths, rowHeights));

        public IPictureFrame AddPictureFrame(ShapeType shapeType, float x, float y, float width, float height, IPPImage image) =>
            Add(new PictureFrame(x, y, width, height, image));

        public void Remove(IShape shape) => shapes.Remove(shape);

        public void RemoveAt(int index) => shapes.RemoveAt(index);

        public IShape AddClone(IShape sourceShape)
        {
            Shape copy;
            switch (sourceShape)
            {
                case IAutoShape auto:
                    var newAuto = new AutoShape(auto.ShapeType, auto.X, auto.Y, auto.Width, auto.Height);
                    newAuto.FillFormat.FillType = auto.FillFormat.FillType;
                    newAuto.LineFormat.FillFormat.FillType = auto.LineFormat.FillFormat.FillType;
                    if (auto.TextFrame != null)
                    {
                        newAuto.AddTextFrame(auto.TextFrame.Text);
                    }
                    copy = newAuto;
                    break;
                case IPictureFrame picture:
                    copy = new PictureFrame(picture.X, picture.Y, picture.Width, picture.Height, picture.PictureFormat.Picture.Image);
                    break;
                default:
                    throw new System.NotSupportedException("The Aspose.Slides stand-in clones text shapes and pictures only.");
            }
            copy.Name = sourceShape.Name;
            copy.Placeholder = sourceShape.Placeholder;
            copy.HyperlinkClick = sourceShape.HyperlinkClick;
            return Add(copy);
        }

        private T Add<T>(T shape) where T : Shape
        {
            if (string.IsNullOrEmpty(shape.Name))
            {
                shape.Name = shape.GetType().Name + " " + (shapes.Count + 1);
            }
            shapes.Add(shape);
            return shape;
        }

        public IEnumerator<IShape> GetEnumerator() => shapes.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => shapes.GetEnumerator();
    }
}
