// Stand-in for Aspose.Slides IAutoShape (paid licence, not to use): a rectangle-like shape with text; with autofit "Shape" its size follows the text, measured with System.Drawing.
using System;

namespace Aspose.Slides
{
    public interface IAutoShape : IShape
    {
        ShapeType ShapeType { get; }

        ITextFrame TextFrame { get; }

        IFillFormat FillFormat { get; }

        ILineFormat LineFormat { get; }

        ITextFrame AddTextFrame(string text);
    }

    public class AutoShape : Shape, IAutoShape
    {
        private float width;
        private float height;

        public AutoShape(ShapeType shapeType, float x, float y, float width, float height)
        {
            ShapeType = shapeType;
            X = x;
            Y = y;
            this.width = width;
            this.height = height;
        }

        public ShapeType ShapeType { get; }

        public ITextFrame TextFrame { get; private set; }

        public IFillFormat FillFormat { get; } = new FillFormat();

        public ILineFormat LineFormat { get; } = new LineFormat();

        public ITextFrame AddTextFrame(string text)
        {
            TextFrame = new TextFrame(text);
            return TextFrame;
        }

        public override float Width
        {
            get => Fitted().Width;
            set => width = value;
        }

        public override float Height
        {
            get => Fitted().Height;
            set => height = value;
        }

        /// <summary>The size after autofit: without wrapping the shape takes the text's extent, with wrapping only its height.</summary>
        private System.Drawing.SizeF Fitted()
        {
            var tf = TextFrame;
            if (tf == null || tf.TextFrameFormat.AutofitType != TextAutofitType.Shape)
            {
                return new System.Drawing.SizeF(width, height);
            }
            var f = tf.TextFrameFormat;
            bool vertical = f.TextVerticalType == TextVerticalType.Vertical || f.TextVerticalType == TextVerticalType.Vertical270
                || f.TextVerticalType == TextVerticalType.EastAsianVertical;
            bool wrap = f.WrapText != NullableBool.False;
            float hMargins = (float)(f.MarginLeft + f.MarginRight), vMargins = (float)(f.MarginTop + f.MarginBottom);
            if (!vertical)
            {
                var s = TextMeasure.Measure(tf, wrap ? Math.Max(1, width - hMargins) : (float?)null);
                return new System.Drawing.SizeF(wrap ? width : s.Width + hMargins, s.Height + vMargins);
            }
            var v = TextMeasure.Measure(tf, wrap ? Math.Max(1, height - vMargins) : (float?)null);
            return new System.Drawing.SizeF(v.Height + hMargins, wrap ? height : v.Width + vMargins);
        }
    }
}
