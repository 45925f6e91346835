/*
 * Converts the legend carried by a legend control definition into a generic list model with no
 * column headers and no search. It has one row for every item across all legend groups, and each
 * row has a shape cell and a text cell. Create builds the list, and GetShape maps an item's type
 * and milestone shape to the client shape. ToHtml turns colours into HTML colour strings.
 */
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels.LegendControl;
using System.Drawing;

namespace PrideRen.Model
{
    internal class LegendControlModelFactory : AlfaControlModelFactoryBase
    {
        public LegendControlModelFactory(Infrastructure.IAlfaPresentationManagerAccessor aPmAccessor) : base(aPmAccessor)
        {
        }

        /// <summary>
        /// Renders the AlfaPOLegend carried by a LegendControlDef as a generic list: one row per legend item,
        /// a shape cell (colours and shape) and a text cell (inferred from LegendControlModel.LegendGenericListCtrl
        /// and GenericListRowModel's Shape cell type).
        /// </summary>
        public override ResponseModelPart Create(AlfaControl aControl)
        {
            var model = new LegendControlModel();
            SetBaseControlProps(model, aControl);
            var list = new GenericListModel();
            // The list id is derived from the control id, and the row ids below are derived from
            // the list id, so row ids stay unique per control.
            list.Id = model.Id + "_list";
            list.ShowColHeaders = false;
            list.EnableSearch = false;
            model.LegendGenericListCtrl = list;

            // When the definition is not a LegendControlDef, or it carries no legend, the control
            // still gets the empty, configured list model.
            AlfaPOLegend legend = (aControl.ControlDef as LegendControlDef)?.Legend;
            if (legend == null)
                return model;

            // The row counter is not reset per group, so rows are numbered across the whole
            // legend. For example, two groups of two items each give ids ending in _0, _1, _2 and
            // _3.
            int rowIndex = 0;
            foreach (AlfaPOLegendGroup group in legend.Groups)
            {
                foreach (AlfaPOLegendItem item in group.Items)
                {
                    GenericListRowModel row = list.AddEmptyRow();
                    row.Id = list.Id + "_" + rowIndex++;
                    row.SearchString = item.Text;

                    // The cast assumes that AddEmptyCell returns a LegendShapeControlModel for the
                    // Shape cell type; the text cell below assumes a CompositeTextModel in the
                    // same way.
                    var shape = (LegendShapeControlModel)row.AddEmptyCell(GenericListModel.CellTypes.Shape);
                    shape.Shape = GetShape(item);
                    shape.ShapeFillColor = ToHtml(item.BackgroundColor);
                    // The border colour is sent only when the item draws a border; otherwise
                    // ShapeBackground is empty.
                    shape.ShapeBackground = item.DrawBorder ? ToHtml(item.BorderColor) : string.Empty;
                    // Only ShapeWithCaption items show their caption on the shape; items of every
                    // other type show their UnicodeChar.
                    shape.TextToShow = item.Type == AlfaPOLegendItemType.ShapeWithCaption ? item.Caption : item.UnicodeChar;
                    shape.Tooltip = item.Hint;

                    var text = (CompositeTextModel)row.AddEmptyCell(GenericListModel.CellTypes.Text);
                    text.AddItem(item.Text, CompositeTextModel.TextStyle.MainText);
                }
            }
            return model;
        }

        /// <summary>
        /// Shape-type items keep their milestone shape, and any milestone shape not listed becomes
        /// a rectangle. Icon, image and object items are shown as an icon, and any other item type
        /// gets no shape.
        /// </summary>
        private static LegendShapeControlModel.LegendShapes GetShape(AlfaPOLegendItem anItem)
        {
            switch (anItem.Type)
            {
                case AlfaPOLegendItemType.Shape:
                case AlfaPOLegendItemType.ShapeWithCaption:
                    switch (anItem.Shape)
                    {
                        case AlfaMilestoneShape.Triangle: return LegendShapeControlModel.LegendShapes.Triangle;
                        case AlfaMilestoneShape.Circle: return LegendShapeControlModel.LegendShapes.Circle;
                        case AlfaMilestoneShape.Diamond: return LegendShapeControlModel.LegendShapes.Diamond;
                        case AlfaMilestoneShape.FlippedTriangle: return LegendShapeControlModel.LegendShapes.FlippedTriangle;
                        case AlfaMilestoneShape.Icon: return LegendShapeControlModel.LegendShapes.Icon;
                        default: return LegendShapeControlModel.LegendShapes.Rectangle;
                    }
                case AlfaPOLegendItemType.Icon:
                case AlfaPOLegendItemType.POImage:
                case AlfaPOLegendItemType.PObject:
                    return LegendShapeControlModel.LegendShapes.Icon;
                default:
                    return LegendShapeControlModel.LegendShapes.None;
            }
        }

        /// <summary>
        /// An empty Color yields an empty string, so the client gets no colour instead of a
        /// translated value.
        /// </summary>
        private static string ToHtml(Color aColor)
        {
            return aColor.IsEmpty ? string.Empty : ColorTranslator.ToHtml(aColor);
        }
    }
}
