using System.Drawing;
using System.Collections;

namespace QuanoLix
{
    /// <summary>
    /// A table variant of the aggregate. Its shape is always an AlfaDiagramTableAggregateShape,
    /// created by CreateShape.
    /// </summary>
    public class AlfaDiagramTableAggregate : AlfaDiagramAggregate
    {
        /// <summary>
        /// Creation action.
        /// </summary>
        public static new AlfaDiagramObjectCreateAction CreateAction
        {
            get
            {
                return new AlfaDiagramObjectCreateAction(
                    "Resources.TableAggregate.bmp",
                    "Resources.TableAggregate.cur", "Table Aggregate");
            }
        }

        /// <summary>
        /// This hides Name but not ShortName, so ObjectNameShort still returns the inherited "AG".
        /// </summary>
        public static new string Name { get { return "Table Aggregate"; } }

        /// <summary>
        /// Empty constructor.
        /// </summary>
        public AlfaDiagramTableAggregate()
            : base()
        {
        }

        /// <summary>
        /// The name of type of the diagram element.
        /// </summary>
        public override string ObjectName { get { return Name; } }

        /// <summary>
        /// Background color for the table header.
        /// </summary>
        public Color HeaderColor
        {
            set { TableShape.HeaderColor = value; }
            get { return TableShape.HeaderColor; }
        }

        /// <summary>
        /// Access to the text attributes of the header.
        /// </summary>
        public TextAttributes HeaderAttr { get { return TableShape.HeaderAttr; } }

        /// <summary>
        /// Height of the table header.
        /// </summary>
        public int HeaderHeight
        {
            get { return TableShape.HeaderHeight; }
            set { TableShape.HeaderHeight = value; }
        }

        /// <summary>
        /// Width of the column borders.
        /// </summary>
        public int GridPenWidth
        {
            get { return TableShape.GridPenWidth; }
            set { TableShape.GridPenWidth = value; }
        }

        /// <summary>
        /// Style of the column borders.
        /// </summary>
        public System.Drawing.Drawing2D.DashStyle GridPenStyle
        {
            get { return TableShape.GridPenStyle; }
            set { TableShape.GridPenStyle = value; }
        }

        /// <summary>
        /// Columns with properties.
        /// </summary>
        public ArrayList Columns
        {
            get { return TableShape.Columns; }
        }

        /// <summary>
        /// Name prefix for designer objects.
        /// </summary>
        /// <returns>Prefix for designer objects.</returns>
        public override string GetDesignNamePrefix()
        {
            return "TableAggregate";
        }

        /// <summary>
        /// The runtime and designer descriptors use the same type string.
        /// </summary>
        public override string GetObjectDescriptor()
        {
            return GetDescriptorTypeString("AlfaDiagramTableAggregateDescriptor");
        }

        /// <summary>
        /// The descriptor of the element for Designer.
        /// </summary>
        /// <returns>Descriptor.</returns>
        public override string GetDesignObjectDescriptor()
        {
            return GetDescriptorTypeString("AlfaDiagramTableAggregateDescriptor");
        }

        protected AlfaDiagramTableAggregateShape TableShape
        {
            // The cast only holds for the shape made by CreateShape. Any other shape type throws
            // InvalidCastException.
            get { return (AlfaDiagramTableAggregateShape)shape; }
        }

        protected override AlfaDiagramObjectShape CreateShape()
        {
            return new AlfaDiagramTableAggregateShape();
        }
    }
}
