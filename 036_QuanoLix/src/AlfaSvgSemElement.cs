using System.Drawing;

namespace QuanoLix
{
    /// <summary>
    /// A semantic element of an SVG picture: the "g" group that holds everything drawn for one
    /// diagram object, with the object's reference, its hint (tooltip) and its outline (the
    /// points of the shape that marks it as selected). AlfaSvgGraphics creates them in
    /// StartSemElement and gives each a unique id, written as the group's id attribute.
    /// </summary>
    public class AlfaSvgSemElement : AlfaSvgElement
    {
        private readonly AlfaReference reference;
        private readonly PointF[] shape;
        private readonly string hint;
        private readonly string id;

        public AlfaSvgSemElement(string anId, AlfaReference aRef, PointF[] aShape, string aHint) : base("g")
        {
            id = anId ?? "";
            reference = aRef ?? AlfaReference.Empty;
            shape = aShape ?? new PointF[0];
            hint = aHint ?? "";
            if (id.Length > 0) AddAttribute("id", id);
        }

        public string Id
        {
            get { return id; }
        }

        /// <summary>
        /// The object drawn in this group; AlfaReference.Empty when it stands for no object.
        /// </summary>
        public AlfaReference Reference
        {
            get { return reference; }
        }

        /// <summary>
        /// The outline of the object in device units; empty when it has none.
        /// </summary>
        public PointF[] Shape
        {
            get { return shape; }
        }

        /// <summary>
        /// The tooltip text; "" when none.
        /// </summary>
        public string Hint
        {
            get { return hint; }
        }

        /// <summary>
        /// Adds the element as the last child of the group.
        /// </summary>
        public void AddChild(AlfaSvgElement anElement)
        {
            if (anElement != null) Children.Add(anElement);
        }
    }
}
